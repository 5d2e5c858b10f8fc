// Stand-in for Unity's Joint (the engine is not served by any registry): holds the body it connects to.

namespace UnityEngine
{
	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }

		public bool autoConfigureConnectedAnchor { get; set; } = true;

		public Vector3 connectedAnchor { get; set; }
	}
}
