using SYBEVAN;
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
	/// <summary>
	/// Used to grab direct references to transforms
	/// E.g. hip bone, used for applying aim
	/// If a transform is used more than once, here could be a good location to store it
	/// </summary>
	public sealed class PawnBones : SYBEVANBehaviour, IPawnBones
	{

		#region Serialized Members
		[SerializeField]
		private Transform _hips;

		[SerializeField]
		private Transform _prop1;

		[SerializeField]
		private Transform _prop2;
		
		[SerializeField]
		private Transform _backpack;
		#endregion

		#region Read Write Members
        /// <summary>
        /// Bone references are assigned in the inspector and read only through these properties.
        /// </summary>
        public Transform Hips { get { return _hips; } }

		public Transform Prop1 { get { return _prop1; } }

		public Transform Prop2 { get { return _prop2; } }

        public Transform Backpack { get { return _backpack; } }

        #endregion

        #region MonoBehaviour
        /// <summary>
        /// Sanity checks
        /// </summary>
        protected override void Awake()
		{
			base.Awake();

			if(_hips == null)
			{
				LogError("Hip reference not set! GameObject: {0}", name);
			}

			if (_prop1 == null)
			{
				LogError("Prop 1 reference not set! GameObject: {0}", name);
			}

			if (_prop2 == null)
			{
				LogError("Prop 2 reference not set! GameObject: {0}", name);
			}
			
			if (_backpack == null)
			{
				LogError("Backpack reference not set! GameObject: {0}", name);
			}
        }
		#endregion
	}
}
