// Stand-in for the ProCamera2D camera asset (not served by any registry): a followed transform and how strongly it pulls the camera on each axis.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class CameraTarget
	{
		public Transform TargetTransform;
		public float TargetInfluenceH = 1f;
		public float TargetInfluenceV = 1f;

		internal float _fromH, _fromV, _toH, _toV, _time, _duration;
		internal bool _removeWhenDone;

		internal void TweenTo(float influenceH, float influenceV, float duration, bool remove)
		{
			_fromH = TargetInfluenceH;
			_fromV = TargetInfluenceV;
			_toH = influenceH;
			_toV = influenceV;
			_time = 0f;
			_duration = duration;
			_removeWhenDone = remove;
			if (duration <= 0f)
			{
				TargetInfluenceH = influenceH;
				TargetInfluenceV = influenceV;
			}
		}

		/// <summary>
		/// Moves the influences on by the time; true once a removal has finished.
		/// </summary>
		internal bool Step(float deltaTime)
		{
			if (_duration > 0f && _time < _duration)
			{
				_time = Mathf.Min(_duration, _time + deltaTime);
				float t = _time / _duration;
				TargetInfluenceH = Mathf.Lerp(_fromH, _toH, t);
				TargetInfluenceV = Mathf.Lerp(_fromV, _toV, t);
			}
			return _removeWhenDone && (_duration <= 0f || _time >= _duration);
		}
	}
}
