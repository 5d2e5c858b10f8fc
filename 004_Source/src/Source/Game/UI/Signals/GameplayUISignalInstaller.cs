/*
 * Registers the gameplay UI signal types, the UI state service and the scene's loadout view in the
 * dependency container. Each signal is bound to its own type, so components such as GameEnd can
 * inject it by that type. GameplayUIStateService and LoadoutView are bound as single instances and
 * marked NonLazy. Start then calls DelayInject for the UI state change signal and the debugging
 * overlay.
 */
using UnityEngine;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.DependencyInjection.Containers;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Gameplay.DamageNumbers;
using Source.Game.Objects;
using Source.Game.UI.Gameplay.CountdownTimers;
using Source.Core.Debugging;
using Source.Game.Objects.Pawns.View;
using Source.Game.UI.Gameplay.Loadout;

namespace Source.Game.UI.Signals
{
    public sealed class GameplayUISignalInstaller : DelayInstaller
    {
        [SerializeField] private LoadoutView _loadoutView = null;

        public override void InstallBindings(IContainer container)
        {
            // Gameplay
            container.BindSelf<GameplayInputSignal>();
            container.BindSelf<SetModeDetailsSignal>();
            container.BindSelf<SetRoundClockSignal>();
            container.BindSelf<SetScoreDisplaySignal>();

            // Kill Card
            container.BindSelf<ShowPlayerCardSignal>();
            container.BindSelf<HidePlayerCardSignal>();
            container.BindSelf<ShowPlayerIndicatorArrowSignal>();
            container.BindSelf<ShowAliasSignal>();
            container.BindSelf<ShowGoreSignal>();

            // HUD
            container.BindSelf<SetPerkIconSignal>();
            container.BindSelf<ResetHealthHUDSignal>();
            container.BindSelf<SetWeaponSelectionSignal>();
            container.BindSelf<WeaponChargeChangedSignal>();
            container.BindSelf<AutoAimTargetUpdatedSignal>();
            container.BindSelf<WeaponCooldownChangedSignal>();
            container.BindSelf<UpdateHealthHUDSignal>();
            container.BindSelf<UpdatePerkFillSignal>();
            container.BindSelf<UpdateWeaponFillSignal>();
            container.BindSelf<UpdateWeaponImageSignal>();
            container.BindSelf<PlayerHealthChangedSignal>();
            container.BindSelf<UpdatePerkDataSignal>();
            container.BindSelf<ShowDamageNumberSignal>();
            container.BindSelf<ShowHUDSignal>();
            container.BindSelf<ShowHealthBarsSignal>();

            // Gameplay UI State
            container.BindSelf<GameplayUIStateChangeSignal>();
            container.BindSelf<UpdateSpawnStateViewSignal>();
            container.BindSelf<GameplayShowLoadoutSignal>();
            // The service is bound as one shared instance and marked NonLazy, unlike the signals
            // above.
            container.Bind<GameplayUIStateService>().AsSingle<GameplayUIStateService>().NonLazy();

            // Loadout
            container.Bind<LoadoutView>().AsSingle(_loadoutView).NonLazy();

            // GameEnd injects this signal to report completion, and checks it for null before
            // firing it.
            container.BindSelf<Source.Game.UI.Gameplay.GameEndCompletedSignal>();
        }

        public void Start()
        {
            // Uses Unity's Start callback to call DelayInject with the UI state change signal and
            // the debugging Overlay type.
            DelayInject<GameplayUIStateChangeSignal, Source.Core.Debugging.Overlay>();
        }
    }
}
