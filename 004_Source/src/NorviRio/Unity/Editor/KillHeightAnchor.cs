/*
 * Marks a kill height: exports a core KillHeightAnchor and draws a red line at its Y, from X −1000
 * to 1000.
 */
using UnityEngine;

namespace NorviRio.Unity.Editor
{
	public sealed class KillHeightAnchor : SceneAnchorBase<NorviRio.Core.KillHeightAnchor>
	{
		public void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(new Vector3(-1000, transform.position.y, 0), new Vector3(1000, transform.position.y, 0));
		}
	}
}
