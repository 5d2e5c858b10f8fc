/*
 * Holds camera bounds and a camera spawn transform; when the object is selected, the bounds are
 * drawn as a wire box mapped through this object's transform.
 */
using UnityEngine;
using NorviRio.Core;

namespace NorviRio.Unity.Editor
{
	public class SceneVisualBounds : MonoBehaviour
	{
		public Bounds CameraBounds;
		public Transform CameraSpawnPosition;

		private void OnDrawGizmosSelected()
		{
			Gizmos.DrawWireCube(
				transform.TransformPoint(CameraBounds.center),
				transform.TransformVector(CameraBounds.size)
			);
		}
	}
}
