using NorviRio.Core;

namespace NorviRio.Core
{
	/// <summary>
	/// Represents something that can be damaged in the game
	/// </summary>
	public interface IDamageable : IMessageHandler<DamageMessage>
	{
		/// <summary>
		/// True when this damageable can be damaged
		/// </summary>
		bool CanTakeDamage { get; }

		/// <summary>
		/// True when this damageable is still alive
		/// </summary>
		bool IsAlive { get; }

		/// <summary>
		/// The team of the damageable
		/// </summary>
		GameTeam Team { get; }

		/// <summary>
		/// The time that this damageable died (0 when alive)
		/// </summary>
		double TimeDied { get; }

		/// <summary>
		/// True when health is full
		/// </summary>
		bool IsFullHealth { get; }

		/// <summary>
		/// Health percent: 0-100
		/// </summary>
		float HealthPercent { get; }

		/// <summary>
		/// Occurs when this damagable takes damage
		/// </summary>
		event TookDamageHandler OnTookDamage;
	}
}
