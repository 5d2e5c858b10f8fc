/*
 * Shows one player in a lobby slot. Display stores the player, the menu avatar and its avatar and
 * skin visual data, writes the player's name in a colour that depends on ownership, moves the
 * avatar sideways to the centre of the rendered name, and sets up the context menu. ClearPlayer
 * and Dispose give the skin and avatar data back to the injected visual data service before
 * dropping their references. ClearPlayer also blanks the texts and forgets the visual data so the
 * slot can be filled again. Both release calls read _menuAvatarView, so Display must have set it
 * first.
 */
using Neon.Core;
using Source.Core;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Game.Data;
using SYBEVAN.DependencyInjection;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NorviRio.Core;

namespace Source.Game.UI.Menus.Lobby
{
    public sealed class LobbyPlayer : SYBEVAN.SYBEVANBehaviour, IInitialize, IDisposable
    {
        [SerializeField]
        private TextMeshProUGUI _aliasName;
        [SerializeField]
        private TextMeshProUGUI _playerTitle;
        [SerializeField]
        private Transform _avatarLocation;
        [SerializeField]
        private LobbyPlayerContextMenu _lobbyPlayerContextMenu;
        private Vector3 _avatarPosition;
        private MenuAvatar _menuAvatarView;
        private AvatarVisualData _avatarVisualData;
        private AvatarSkinVisualData _avatarSkinVisualData;
       

        [Inject] private IResourceService ResourcesService { get; set; }
        [Inject] private CustomColors CustomColors { get; set; }
        [Inject] private IVisualDataService VisualDataService { get; set; }
        public BasePlayerController Player { get; private set; }
        /// <summary>
        /// Reads through _menuAvatarView, so it throws a NullReferenceException before Display or
        /// after ClearPlayer or Dispose.
        /// </summary>
        public GameObject Avatar => _menuAvatarView.gameObject;

        public Transform Position => _avatarLocation;

        public LobbyPlayerContextMenu PlayerContextMenu => _lobbyPlayerContextMenu;
        protected override void Awake()
        {
            base.Awake();
        }
        
        public void Initialize()
        {

        }
        public void Dispose()
        {
            if (_avatarSkinVisualData != null)
            {
                // The skin is released together with the material loaded on the current view, so
                // the view reference is only cleared after both release calls.
                VisualDataService.ReleaseMenuAvatarSkin(_avatarSkinVisualData, _menuAvatarView.LoadedMaterial);
            }

            if (_avatarVisualData != null)
            {
                VisualDataService.ReleaseMenuAvatar(_avatarVisualData,_menuAvatarView);
            }
          
            // Clearing the player, the view and the injected services leaves this component with
            // no hold on them once it is disposed.
            Player = null;
            _menuAvatarView = null;
            ResourcesService = null;
            CustomColors = null;
        }
        public void Display(BasePlayerController player, MenuAvatar avatar,AvatarVisualData avatarVisualData,AvatarSkinVisualData avatarSkinVisualData)
        {
            Player = player;
            _menuAvatarView = avatar;
            _avatarVisualData = avatarVisualData;
            _avatarSkinVisualData = avatarSkinVisualData;
            Vector3 namePosition;
            // Name
            if (_aliasName != null)
            {
                _aliasName.enabled = true;
                _aliasName.text = Player.Name;
                // Rebuilding the mesh now makes textBounds match the new name instead of the
                // previous layout.
                _aliasName.ForceMeshUpdate(true);
                Bounds mTextBounds = _aliasName.textBounds;
                // textBounds is in the label's local space; TransformPoint turns its centre into a
                // world position that can be compared with the avatar's.
                namePosition = _aliasName.transform.TransformPoint(mTextBounds.center);
                // Owners are drawn in the custom yellow colour and all other players in white.
                _aliasName.color = Player.IsOwner == true ? CustomColors.Yellow : CustomColors.White;
            }
            else
            {
                // With no name label, the position falls back to the origin, so the avatar's x
                // becomes 0.
                namePosition = new Vector3();
            }

            // Only x changes, and y and z keep their values. For example, a name centred at x =
            // 2.5 moves an avatar at (0, 1, 3) to (2.5, 1, 3).
            if (avatar != null)
                avatar.transform.position = new Vector3(namePosition.x, avatar.transform.position.y, avatar.transform.position.z);
            // Player Title
            if (_playerTitle != null)
            {
                _playerTitle.enabled = true;
                _playerTitle.text = string.Empty;
            }

             if (_lobbyPlayerContextMenu != null && player is BasePlayerController)
            {
                _lobbyPlayerContextMenu.Init(player.UserID, player.LevelID, player.IsHuman);
                // Only human players who are not the owner get an interactive context menu.
                _lobbyPlayerContextMenu.ToggleContextMenuInteractibility(player.IsHuman && !player.IsOwner);


            }

        }

        internal void ClearPlayer()
        {
            if (_avatarSkinVisualData != null)
            {
                VisualDataService.ReleaseMenuAvatarSkin(_avatarSkinVisualData, _menuAvatarView.LoadedMaterial);
            }

            if (_avatarVisualData != null)
            {
                VisualDataService.ReleaseMenuAvatar(_avatarVisualData, _menuAvatarView);
            }
          
            Player = null;
            _menuAvatarView = null;
            // Unlike Display, this writes to both labels without a null check, so both must be
            // assigned.
            _aliasName.text = string.Empty;
            _playerTitle.text = string.Empty;
            // Nulling the stored data keeps a later ClearPlayer or Dispose from releasing the same
            // data again.
            _avatarSkinVisualData = null;
            _avatarVisualData = null;
        }
    }
}
