/*
 * Marks a pickup spawn point. It copies its item type and timing fields into a core
 * ItemSpawnAnchor and colours its gizmo sphere by item type.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor
{
	public class ItemSpawnAnchor : SceneAnchorBase<NorviRio.Core.ItemSpawnAnchor>
	{
		public SpawnItemType ItemType;
		/// <summary>
		/// Both initial-spawn bounds default to 10, so an untouched anchor has equal Min and Max.
		/// All three times are copied unchanged into the core anchor.
		/// </summary>
		public float MinInitialSpawnTime = 10f;
		public float MaxInitialSpawnTime = 10f;
		public float RespawnTime = 10f;

		public override NorviRio.Core.ItemSpawnAnchor CreateSceneAnchor()
		{
			NorviRio.Core.ItemSpawnAnchor itemSpawnAnchor = base.CreateSceneAnchor();
			itemSpawnAnchor.ItemType = ItemType;
			itemSpawnAnchor.MinInitialSpawnTime = MinInitialSpawnTime;
			itemSpawnAnchor.MaxInitialSpawnTime = MaxInitialSpawnTime;
			itemSpawnAnchor.RespawnTime = RespawnTime;
			return itemSpawnAnchor;
		}
		public void OnDrawGizmos()
		{
			Color color = Color.white;
			// Any item type not tested below keeps the white default.
			if (ItemType == SpawnItemType.Ammo)
			{
				color = Color.red;
			}
			else if (ItemType == SpawnItemType.Shields)
			{
				color = Color.blue;
			}
			else if (ItemType == SpawnItemType.DoubleDamage)
			{
				color = new Color(1.0f, 0.5f, 0);
			}
			else if (ItemType == SpawnItemType.Invisibility)
			{
				color = Color.magenta;
			}
			// The fill uses 0.75 alpha and the outline 0.5, both with radius 0.5.
			color.a = 0.75f;
			Gizmos.color = color;
			Gizmos.DrawSphere(transform.position, 0.5f);
			color.a = 0.5f;
			Gizmos.color = color;
			Gizmos.DrawWireSphere(transform.position, 0.5f);
		}
	}
}
