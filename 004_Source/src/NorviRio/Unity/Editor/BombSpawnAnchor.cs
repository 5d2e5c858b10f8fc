/*
 * Marks a bomb spawn point: exports a plain SceneAnchor and draws a white sphere with a fainter
 * outline at the same radius.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor
{
	public class BombSpawnAnchor : SceneAnchorBase<SceneAnchor>
	{
		public override SceneAnchor CreateSceneAnchor()
		{
			// The base copies the inspector Tag, which is then always replaced with "BombSpawn".
			SceneAnchor sceneAnchor = base.CreateSceneAnchor();
			sceneAnchor.Tag = "BombSpawn";
			return sceneAnchor;
		}
		void OnDrawGizmos()
		{
			Color color = Color.white;
			color.a = 0.75f;
			Gizmos.color = color;
			Gizmos.DrawSphere(transform.position, 0.5f);
			color.a = 0.5f;
			Gizmos.color = color;
			Gizmos.DrawWireSphere(transform.position, 0.5f);
		}
	}
}
