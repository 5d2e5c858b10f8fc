// Stand-in for Unity's Rigidbody (the engine is not served by any registry): holds its velocities and kinematic state; forces change the velocity by the mass, nothing integrates it.

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public float mass { get; set; } = 1f;

		public bool isKinematic { get; set; }

		public bool useGravity { get; set; } = true;

		public Vector3 velocity { get; set; }

		public Vector3 angularVelocity { get; set; }

		public void Sleep()
		{
			velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
		}

		public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Impulse:
					velocity += force / mass;
					break;
				case ForceMode.VelocityChange:
					velocity += force;
					break;
				case ForceMode.Acceleration:
					velocity += force * Time.fixedDeltaTime;
					break;
				default:
					velocity += force * Time.fixedDeltaTime / mass;
					break;
			}
		}
	}
}
