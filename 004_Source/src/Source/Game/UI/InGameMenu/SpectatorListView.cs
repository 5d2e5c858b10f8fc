/*
 * Keeps a label listing spectator names. Initialize subscribes to the list-changed signal and
 * renders the client service's current names right away; each later signal replaces the text.
 * Dependencies come through set-only injected properties, and Dispose unregisters the handler.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.ArmajetClientService;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.InGameMenu
{
    public sealed class SpectatorListView : SYBEVANBehaviour, IInitialize, IDisposable
    {
        [SerializeField] private TMP_Text _text;

        private SpectateListChangedSignal _spectateListChangedSignal;
        [Inject]
        private SpectateListChangedSignal SpectateListChangedSignal
        {
            set { _spectateListChangedSignal = value; }
        }

        private IArmajetClientService _clientService;
        [Inject]
        private IArmajetClientService ClientService
        {
            set { _clientService = value; }
        }

        public void Initialize()
        {
            if(_spectateListChangedSignal != null)
            {
                _spectateListChangedSignal.Register(OnSpectateListChanged);
            }
            else
            {
                LogError("_spectateListChangedSignal is null!");
            }

            if (_clientService != null)
            {
                OnSpectateListChanged(_clientService.SpectatorNames);
            }
            else
            {
                LogError("_clientService is null!");
            }
        }

        public void Dispose()
        {
            if (_spectateListChangedSignal != null)
            {
                _spectateListChangedSignal.UnRegister(OnSpectateListChanged);
            }
            _spectateListChangedSignal = null;
        }

        /// <summary>
        /// Rebuilds the whole text on every change. For example, ["A", "B"] gives "Spectators: A,
        /// B", and a null or empty list gives an empty string, which clears the label.
        /// </summary>
        private void OnSpectateListChanged(List<string> spectators)
        {
            string result = string.Empty;
            if (spectators != null && spectators.Count > 0)
            {
                result += "Spectators: ";
                for (int i = 0; i < spectators.Count; i++)
                {
                    result += spectators[i];
                    // The separator is added only between names, so the last name has no trailing
                    // comma.
                    if (i < spectators.Count - 1)
                    {
                        result += ", ";
                    }
                }
            }

            _text.text = result;
        }
    }
}
