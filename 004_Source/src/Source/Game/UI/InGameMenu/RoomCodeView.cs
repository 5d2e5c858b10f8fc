/*
 * Writes the current room code into a text label. Initialize subscribes to the post-join signal
 * and, if the client service is present, writes the code at once; each later join writes it again.
 * Both dependencies arrive through set-only injected properties, and Dispose unregisters the
 * signal.
 */
using SYBEVAN.DependencyInjection;
using SYBEVAN;
using System;
using Source.Core.ArmajetClientService;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.InGameMenu
{
    public sealed class RoomCodeView : SYBEVANBehaviour, IInitialize, IDisposable
    {
        private PostJoinRoomSignal _postJoinRoomSignal;
        [Inject]
        private PostJoinRoomSignal PostJoinRoomSignal
        {
            set { _postJoinRoomSignal = value; }
        }
        
        private IArmajetClientService _clientService;
        [Inject]
        private IArmajetClientService ClientService
        {
            set { _clientService = value; }
        }

        [SerializeField] private TMP_Text _text;
        
        
        /// <summary>
        /// Only logs a missing label; OnPostJoinRoom would still write to it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (_text == null)
            {
                LogError($"{nameof(_text)} is null! GameObject: {name}");
            }
        }

        public void Initialize()
        {
            if(_postJoinRoomSignal != null)
            {
                _postJoinRoomSignal.Register(OnPostJoinRoom);
            }
            else
            {
                LogError("_spectateListChangedSignal is null!");
            }

            if (_clientService != null)
            {
                OnPostJoinRoom();
            }
            else
            {
                LogError("_clientService is null!");
            }
        }
        
        public void Dispose()
        {
            if (_postJoinRoomSignal != null)
            {
                _postJoinRoomSignal.UnRegister(OnPostJoinRoom);
            }
            _postJoinRoomSignal = null;
        }
        
        /// <summary>
        /// Formats the label as "KEY CODE: #" followed by the client service's room code; the label
        /// must be assigned.
        /// </summary>
        private void OnPostJoinRoom()
        {
            _text.text = $"KEY CODE: #{_clientService.RoomCode}";
        }
    }
}
