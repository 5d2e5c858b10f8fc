// Stand-in for Unity's Rigidbody (the engine is not served by any registry): holds its velocities and kinematic state; forces change the velocity, nothing integrates it.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		private Vector3 _velocity;

		public bool isKinematic { get; set; }

		public bool useGravity { get; set; } = true;

		public Vector3 angularVelocity { get; set; }

		public void Sleep()
		{
			_velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
		}

		/// <summary>
		/// The body has unit mass.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode)
		{
			_velocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? force : force * Time.fixedDeltaTime;
		}
	}
}
