// Stand-in for Unity's Animator (the engine is not served by any registry): holds its parameters, the state last played and its IK targets; animates nothing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
		private AnimatorStateInfo _state;

		public float speed { get; set; } = 1f;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public AnimatorUpdateMode updateMode { get; set; }

		public bool isInitialized => runtimeAnimatorController != null && isActiveAndEnabled;

		/// <summary>
		/// The engine's hash of a state or parameter name: the CRC-32 of its text.
		/// </summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}

		public void SetBool(string name, bool value) => _parameters[StringToHash(name)] = value;
		public void SetBool(int id, bool value) => _parameters[id] = value;
		public bool GetBool(int id) => _parameters.TryGetValue(id, out object v) && v is bool b && b;

		public void SetFloat(string name, float value) => _parameters[StringToHash(name)] = value;
		public void SetFloat(int id, float value) => _parameters[id] = value;

		public void SetInteger(int id, int value) => _parameters[id] = value;

		/// <summary>
		/// A trigger is a bool that stays set until reset.
		/// </summary>
		public void SetTrigger(string name) => SetBool(name, true);
		public void SetTrigger(int id) => SetBool(id, true);
		public void ResetTrigger(string name) => SetBool(name, false);
		public void ResetTrigger(int id) => SetBool(id, false);

		public void Play(string stateName) => Play(StringToHash(stateName));
		public void Play(int stateNameHash)
		{
			_state = new AnimatorStateInfo { fullPathHash = stateNameHash };
		}

		public void StopPlayback()
		{
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => _state;

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
		{
		}

		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation)
		{
		}

		public void SetIKPositionWeight(AvatarIKGoal goal, float value)
		{
		}

		public void SetIKRotationWeight(AvatarIKGoal goal, float value)
		{
		}

		public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition)
		{
		}

		public void SetIKHintPositionWeight(AvatarIKHint hint, float value)
		{
		}

		public void SetLookAtWeight(float weight)
		{
		}
	}
}
