/*
 * Marks a fuel spawn point: exports a plain SceneAnchor whose Tag is always replaced with
 * "FuelSpawn", and draws a translucent green unit cube.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor
{
	public class FuelSpawnerAnchor : SceneAnchorBase<SceneAnchor>
	{
		public override SceneAnchor CreateSceneAnchor()
		{
			SceneAnchor sceneAnchor = base.CreateSceneAnchor();
			sceneAnchor.Tag = "FuelSpawn";
			return sceneAnchor;
		}
		void OnDrawGizmos()
		{
			Color color = Color.green;
			color.a = 0.5f;
			Gizmos.color = color;
			Gizmos.DrawCube(transform.position, Vector3.one);
		}
	}
}
