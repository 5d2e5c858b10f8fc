/*
 * Value type bundling a pickup-despawn notification: the player controller, item type, whether
 * that player is local, position and a duration. The constructor copies each argument into its
 * matching field.
 */
using NorviRio.Core;
using UnityEngine;

namespace Source.Core.ArmajetClientService
{
	public struct PickupDespawnInfo
	{
		public BasePlayerController _basePlayerController;
		public SpawnItemType _spawnItemType;
		public bool _isLocalPlayer;
		public Vector2 _position;
		/// <summary>
		/// Stored as a short, so the value cannot exceed 32767.
		/// </summary>
		public short _duration;

		public PickupDespawnInfo(BasePlayerController controller, SpawnItemType spawnItemType, bool isLocalPlayer, Vector2 position, short duration)
		{
			_basePlayerController = controller;
			_spawnItemType = spawnItemType;
			_isLocalPlayer = isLocalPlayer;
			_position = position;
			_duration = duration;
		}
	}
}
