// Stand-in for Unity's FixedJoint (the engine is not served by any registry): holds where it joins the connected body.
namespace UnityEngine
{
	public class FixedJoint : Component
	{
		public Rigidbody connectedBody { get; set; }

		public bool autoConfigureConnectedAnchor { get; set; } = true;

		public Vector3 connectedAnchor { get; set; }
	}
}
