using SYBEVAN.DependencyInjection.Containers;
using Source.Core.WebServices.Data;

namespace Source.Game.Objects.Pawns.Client
{
	/// <summary>
	/// Player facade installer, binds signals required for <see cref="PawnFacade"/>
	/// Child entities relay messages to the <see cref="PawnFacade"/> via signals
	/// </summary>
	public sealed class PawnFacadeInstaller : ActorFacadeInstaller
	{
		/// <summary>
		/// Runs on the pawn's own container, so each signal bound here is one instance shared by
		/// the facade and its child entities on that pawn.
		/// </summary>
		public override void InstallBindings(IContainer container)
		{
			// The base bindings go first so the actor-level signals exist alongside the
			// pawn-specific ones below.
			base.InstallBindings(container);

			// Binds Signal
			container.BindSelf<PawnFlagChangedSignal>();

			// Binds Signal
			container.BindSelf<PawnWeaponChangedSignal>();

			// Binds Signal
			container.BindSelf<Source.Core.ArmajetClientService.PawnAmmoChangedSignal>();

			// Binds Signal
			container.BindSelf<PawnShieldChangedSignal>();

            // Binds Signal
            container.BindSelf<PawnSuperShieldChangedSignal>();

            // Binds Signal
            container.BindSelf<PawnKillStreakChangedSignal>();

            // Binds Signal
            container.BindSelf<PawnFuelCellsChangedSignal>();

            // Binds Signal
            container.BindSelf<PawnAnimatorEnabledSignal>();
        }
	}

	/// <summary>
	/// Player facade movement flag changed signal
	/// </summary>
	public sealed class PawnFlagChangedSignal : SYBEVAN.DependencyInjection.Signals.Signal<PawnFlag, bool> { }

	/// <summary>
	/// Player facade weapon changed signal
	/// </summary>
	public sealed class PawnWeaponChangedSignal : SYBEVAN.DependencyInjection.Signals.Signal<bool, Weapon, Data.WeaponVisualData> { }

    /// <summary>
    /// Player facade shield changed signal
    /// </summary>
    public sealed class PawnShieldChangedSignal : SYBEVAN.DependencyInjection.Signals.Signal<float> { }

    /// <summary>
    /// Player facade supershield changed signal
    /// </summary>
    public sealed class PawnSuperShieldChangedSignal : SYBEVAN.DependencyInjection.Signals.Signal<float> { }

    /// <summary>
    /// Player facade killstreak changed signal
    /// </summary>
    public sealed class PawnKillStreakChangedSignal : SYBEVAN.DependencyInjection.Signals.Signal<int> { }

    /// <summary>
    /// Player facade fuel cells changed signal
    /// </summary>
    public sealed class PawnFuelCellsChangedSignal : SYBEVAN.DependencyInjection.Signals.Signal<int> { }
}
