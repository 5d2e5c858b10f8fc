/*
 * Bundles seven gameplay and HUD signals into one object handed out by the container, so a
 * consumer can take a single dependency and reach each signal through a property. The container
 * supplies every signal to the constructor; the fields are set there and cleared in Dispose.
 * Nothing here registers a listener or raises a signal.
 */
using System;
using Source.Core.ArmajetClientService;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.HUD;

namespace Source.Game.InputDevices
{
    public sealed class InputDeviceSignals : IDisposable
    {
        private GameplayInputSignal _gameplayInputSignal;
        private LocalPawnCreatedSignal _localPlayerCreatedSignal;
        private SetWeaponSelectionSignal _setWeaponSelectionSignal;
        private UpdateWeaponFillSignal _updateSecondaryFillSignal;
        private WeaponChargeChangedSignal _weaponChargeChangedSignal;
        private WeaponCooldownChangedSignal _weaponCooldownChangedSignal;
        private GameplayUIStateChangeSignal _gameplayStateChangedSignal;
        
        /// <summary>
        /// Parameter names don't all match their fields: setPrimarySelectedSignal is stored in
        /// _setWeaponSelectionSignal, and updateWeaponFillSignal is stored in
        /// _updateSecondaryFillSignal.
        /// </summary>
        public InputDeviceSignals(GameplayInputSignal gameplayInputSignal, LocalPawnCreatedSignal localPlayerCreatedSignal, SetWeaponSelectionSignal setPrimarySelectedSignal, UpdateWeaponFillSignal updateWeaponFillSignal, WeaponChargeChangedSignal weaponChargeChangedSignal, WeaponCooldownChangedSignal weaponCooldownChangedSignal, GameplayUIStateChangeSignal gameplayUIStateChange)
        {
            _gameplayInputSignal = gameplayInputSignal;
            _localPlayerCreatedSignal = localPlayerCreatedSignal;
            _setWeaponSelectionSignal = setPrimarySelectedSignal;
            _updateSecondaryFillSignal = updateWeaponFillSignal;
            _weaponChargeChangedSignal = weaponChargeChangedSignal;
            _weaponCooldownChangedSignal = weaponCooldownChangedSignal;
            _gameplayStateChangedSignal = gameplayUIStateChange;
        }
        
        public GameplayInputSignal GameplayInputSignal => _gameplayInputSignal;
        public LocalPawnCreatedSignal LocalPlayerCreatedSignal => _localPlayerCreatedSignal;
        public SetWeaponSelectionSignal SetWeaponSelectionSignal => _setWeaponSelectionSignal;
        public UpdateWeaponFillSignal UpdateWeaponFillSignal => _updateSecondaryFillSignal;
        public WeaponChargeChangedSignal WeaponChargeChangedSignal => _weaponChargeChangedSignal;
        public WeaponCooldownChangedSignal WeaponCooldownChangedSignal => _weaponCooldownChangedSignal;
        /// <summary>
        /// Despite its Get prefix, this is a property that returns the gameplay UI state signal.
        /// </summary>
        public GameplayUIStateChangeSignal GetGameplayUIStateChange => _gameplayStateChangedSignal;

        /// <summary>
        /// Only drops the references. After Dispose every property returns null, and no listener is
        /// removed from the signals themselves.
        /// </summary>
        public void Dispose()
        {
            _gameplayInputSignal = null;
            _localPlayerCreatedSignal = null;
            _setWeaponSelectionSignal = null;
            _updateSecondaryFillSignal = null;
            _weaponChargeChangedSignal = null;
            _weaponCooldownChangedSignal = null;
            _gameplayStateChangedSignal = null;
        } 
    }
}
