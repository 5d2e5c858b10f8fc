namespace NorviRio.Core
{
	/// <summary>
	/// Projectile events the server sends to clients, on the wire codes of ArmajetNetworkMessages.
	/// </summary>
	public enum SybevanMessageType : ushort
	{
		DetonateProximityProjectile = ArmajetNetworkMessages.MsgDestroyProjectile,
	}
}
