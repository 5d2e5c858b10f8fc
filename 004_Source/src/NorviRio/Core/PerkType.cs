namespace NorviRio.Core
{
	/// <summary>
	/// The perks a character can activate; each value is the ID of the perk in the static data.
	/// </summary>
	public enum PerkType
	{
		None = 0,
		SuperSpeed = 1,
		SuperShield = 2,
		SelfHeal = 3,
		TriggerHappy = 4,
		SentryMachinegun = 5,
		SentryRailgun = 6,
		SentryRocket = 7,
		DroneMachinegun = 8,
		DroneLightning = 9,
		DroneRocket = 10,
		DroneFlame = 11,
		AirstrikeRocket = 12,
		AirstrikeNapalm = 13,
	}
}
