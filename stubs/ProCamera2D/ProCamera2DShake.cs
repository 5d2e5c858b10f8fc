// Stand-in for the ProCamera2D camera asset (not served by any registry): shakes the camera: an offset along the shake's direction, swinging vibrato times and fading out over the duration.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ProCamera2DShake : BasePC2D, IPostMover
	{
		public List<ShakePreset> ShakePresets = new List<ShakePreset>();

		private float _duration;
		private float _time;
		private Vector2 _strength;
		private int _vibrato;
		private float _angle;
		private bool _ignoreTimeScale;

		public int PMOrder { get; set; } = 5000;

		protected override void Awake()
		{
			base.Awake();
			ProCamera2D?.AddPostMover(this);
		}

		protected override void OnDestroy()
		{
			ProCamera2D?.RemovePostMover(this);
		}

		/// <summary>
		/// Rotation and smoothness are ignored in this stub; ProCamera2D's shake also rotates the
		/// camera and smooths the motion by them.
		/// </summary>
		public void Shake(float duration, Vector2 strength, int vibrato, float randomness, float initialAngle, Vector3 rotation, float smoothness, bool ignoreTimeScale)
		{
			_duration = duration;
			_time = 0f;
			_strength = strength;
			_vibrato = Mathf.Max(1, vibrato);
			_angle = (initialAngle < 0f ? Random.Range(0f, 360f) : initialAngle) + Random.Range(-randomness, randomness) * 180f;
			_ignoreTimeScale = ignoreTimeScale;
		}

		public void PostMove(float deltaTime)
		{
			if (!enabled || ProCamera2D == null || _time >= _duration)
			{
				return;
			}

			_time += _ignoreTimeScale ? Time.unscaledDeltaTime : deltaTime;
			float t = Mathf.Clamp01(_time / _duration);
			float swing = Mathf.Sin(t * _vibrato * Mathf.PI * 2f) * (1f - t);
			float radians = _angle * Mathf.Deg2Rad;
			ProCamera2D._framePosition += new Vector3(Mathf.Cos(radians) * _strength.x, Mathf.Sin(radians) * _strength.y, 0f) * swing;
		}
	}
}
