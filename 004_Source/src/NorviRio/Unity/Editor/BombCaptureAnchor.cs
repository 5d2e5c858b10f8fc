/*
 * Marks a bomb capture point in the scene: exported through the generic base as a core
 * BombCaptureAnchor and drawn as a translucent yellow unit cube.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor
{
	public class BombCaptureAnchor : SceneAnchorBase<NorviRio.Core.BombCaptureAnchor>
	{
		void OnDrawGizmos()
		{
			Color color = Color.yellow;
			color.a = 0.5f;
			Gizmos.color = color;
			Gizmos.DrawCube(transform.position, Vector3.one);
		}
	}
}
