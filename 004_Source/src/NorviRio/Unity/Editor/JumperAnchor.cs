/*
 * Marks a jump pad: exports its Z rotation as Angle and its Force into a core JumpAnchor, and
 * draws an arrow whose length scales with Force.
 */
using UnityEngine;
using NorviRio.Core;

namespace NorviRio.Unity.Editor
{
	public class JumperAnchor : SceneAnchorBase<JumpAnchor>
	{
		public float Force = 10f;

		public override JumpAnchor CreateSceneAnchor()
		{
			JumpAnchor jumpAnchor = base.CreateSceneAnchor();
			// Only the Z Euler angle is exported, in degrees in the 0–360 range Unity reports, so
			// any X or Y tilt is dropped.
			jumpAnchor.Angle = transform.eulerAngles.z;
			jumpAnchor.Force = Force;
			return jumpAnchor;
		}

		public void OnDrawGizmos()
		{
			Gizmos.color = Color.gray;
			Gizmos.DrawWireSphere(transform.position, 0.5f);

			float force = Force;

			// The shaft points along local up and the barbs sit at ±0.1 across and 0.9 up. With
			// Force 10 the shaft is 10 units long and each barb ends 1 unit short of the tip, 2
			// units apart.
			Vector3 forward = transform.rotation * Vector3.up;
			Vector3 arrowTip1 = transform.rotation * new Vector3(-0.1f, 0.9f, 0);
			Vector3 arrowTip2 = transform.rotation * new Vector3(0.1f, 0.9f, 0);

			forward *= force;
			arrowTip1 *= force;
			arrowTip2 *= force;

			Gizmos.DrawLine(transform.position, transform.position + forward);
			Gizmos.DrawLine(transform.position + forward, transform.position + arrowTip1);
			Gizmos.DrawLine(transform.position + forward, transform.position + arrowTip2);
			// This sphere is fully transparent, but as a gizmo drawn in OnDrawGizmos it still lets
			// the anchor be clicked in the scene view.
			Gizmos.color = Color.clear;
			Gizmos.DrawSphere(transform.position, 0.5f);
		}
	}
}
