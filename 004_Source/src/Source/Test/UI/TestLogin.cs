/*
 * Optionally opens the SBIDUpsell menu through the injected OtherMenuSystem when Start runs;
 * Dispose drops the reference.
 */
using System;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Game.UI.Login;
using Source.Game.UI.OtherMenus;
using UnityEngine;

namespace Source.Test.UI
{
    public sealed class TestLogin : SYBEVANBehaviour, IDisposable
    {
        // Properties
        [SerializeField] private bool _startLogin;
        
        // Systems
        private OtherMenuSystem _otherMenuSystem;

        [Inject]
        private OtherMenuSystem OtherMenuSystem
        {
            set => _otherMenuSystem = value;
        }

        public void Start()
        {
            // Skips silently when injection has not supplied the menu system or when the inspector
            // flag is off.
            if (_otherMenuSystem != null && _startLogin)
            {
                _otherMenuSystem.Open<SBIDUpsell>();
            }
        }
        
        public void Dispose()
        {
            _otherMenuSystem = null;
        }
    }
}
