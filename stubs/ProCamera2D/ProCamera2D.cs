// Stand-in for the ProCamera2D camera asset (not served by any registry): each late update it eases the camera toward the weighted middle of its targets, adds the influences, lets the post-movers (boundaries, shake) move it and the size-delta changers size it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ProCamera2D : MonoBehaviour
	{
		public static ProCamera2D Instance { get; private set; }

		public event Action OnReset;

		[SerializeField] private Camera _gameCamera;
		[SerializeField] private float _followSmoothness = 0.15f;

		private readonly List<CameraTarget> _targets = new List<CameraTarget>();
		private readonly List<IPostMover> _postMovers = new List<IPostMover>();
		private readonly List<ISizeDeltaChanger> _sizeDeltaChangers = new List<ISizeDeltaChanger>();
		private Vector2 _influences;
		private Vector2 _followPosition;
		private Vector2 _followVelocity;
		private float _startSize;
		private float _sizeFrom, _sizeTo, _sizeTime, _sizeDuration;
		private EaseType _sizeEase;

		/// <summary>
		/// Where the camera is this frame while the post-movers run.
		/// </summary>
		internal Vector3 _framePosition;

		public Camera GameCamera => _gameCamera;

		public Vector3 LocalPosition => transform.localPosition;

		public Vector3 InfluencesSum { get; private set; }

		/// <summary>
		/// Width and height of the world the camera shows on the plane z = 0.
		/// </summary>
		public Vector2 ScreenSizeInWorldCoordinates => _gameCamera != null
			? Utils.GetScreenSizeInWorldCoords(_gameCamera, Mathf.Abs(transform.localPosition.z))
			: Vector2.zero;

		private void Awake()
		{
			Instance = this;
			if (_gameCamera == null)
			{
				_gameCamera = GetComponent<Camera>();
			}
			_followPosition = transform.localPosition;
			_startSize = ScreenSizeInWorldCoordinates.y * 0.5f;
			_sizeTo = _startSize;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f)
		{
			CameraTarget target = new CameraTarget { TargetTransform = targetTransform, TargetInfluenceH = duration > 0f ? 0f : targetInfluenceH, TargetInfluenceV = duration > 0f ? 0f : targetInfluenceV };
			target.TweenTo(targetInfluenceH, targetInfluenceV, duration, false);
			_targets.Add(target);
			return target;
		}

		public void AdjustCameraTargetInfluence(CameraTarget cameraTarget, float targetInfluenceH, float targetInfluenceV, float duration = 0f)
		{
			cameraTarget?.TweenTo(targetInfluenceH, targetInfluenceV, duration, false);
		}

		public void AdjustCameraTargetInfluence(Transform cameraTargetTransform, float targetInfluenceH, float targetInfluenceV, float duration = 0f)
		{
			AdjustCameraTargetInfluence(_targets.Find(t => t.TargetTransform == cameraTargetTransform), targetInfluenceH, targetInfluenceV, duration);
		}

		public void RemoveCameraTarget(Transform targetTransform, float duration = 0f)
		{
			foreach (CameraTarget target in _targets.FindAll(t => t.TargetTransform == targetTransform))
			{
				target.TweenTo(0f, 0f, duration, true);
			}
			_targets.RemoveAll(t => t._removeWhenDone && t._duration <= 0f);
		}

		public void RemoveAllCameraTargets(float duration = 0f)
		{
			foreach (CameraTarget target in _targets)
			{
				target.TweenTo(0f, 0f, duration, true);
			}
			_targets.RemoveAll(t => t._removeWhenDone && t._duration <= 0f);
		}

		public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
		{
			_followPosition = cameraPos;
			_followVelocity = Vector2.zero;
			transform.localPosition = new Vector3(cameraPos.x, cameraPos.y, transform.localPosition.z);
		}

		/// <summary>
		/// newSize is half the height of the screen in world units.
		/// </summary>
		public void UpdateScreenSize(float newSize, float duration = 0f, EaseType easeType = EaseType.EaseInOut)
		{
			_sizeFrom = ScreenSizeInWorldCoordinates.y * 0.5f;
			_sizeTo = newSize;
			_sizeTime = 0f;
			_sizeDuration = duration;
			_sizeEase = easeType;
			if (duration <= 0f)
			{
				SetSize(newSize);
			}
		}

		public void Reset(bool centerOnTargets = true, bool resetSize = true, bool resetExtensions = true)
		{
			if (centerOnTargets)
			{
				MoveCameraInstantlyToPosition(TargetsMidPoint());
			}
			if (resetSize)
			{
				UpdateScreenSize(_startSize);
			}
			if (resetExtensions)
			{
				OnReset?.Invoke();
			}
		}

		public void ApplyInfluence(Vector2 influence)
		{
			_influences += influence;
		}

		public void AddPostMover(IPostMover postMover)
		{
			if (!_postMovers.Contains(postMover))
			{
				_postMovers.Add(postMover);
				_postMovers.Sort((a, b) => a.PMOrder.CompareTo(b.PMOrder));
			}
		}

		public void RemovePostMover(IPostMover postMover) => _postMovers.Remove(postMover);

		public void AddSizeDeltaChanger(ISizeDeltaChanger changer)
		{
			if (!_sizeDeltaChangers.Contains(changer))
			{
				_sizeDeltaChangers.Add(changer);
				_sizeDeltaChangers.Sort((a, b) => a.SDCOrder.CompareTo(b.SDCOrder));
			}
		}

		public void RemoveSizeDeltaChanger(ISizeDeltaChanger changer) => _sizeDeltaChangers.Remove(changer);

		private void LateUpdate()
		{
			float deltaTime = Time.deltaTime;

			_targets.RemoveAll(t => t.Step(deltaTime) || t.TargetTransform == null);
			_followPosition = Vector2.SmoothDamp(_followPosition, TargetsMidPoint(), ref _followVelocity, _followSmoothness, float.PositiveInfinity, deltaTime);

			InfluencesSum = _influences;
			_influences = Vector2.zero;
			_framePosition = new Vector3(_followPosition.x + InfluencesSum.x, _followPosition.y + InfluencesSum.y, transform.localPosition.z);

			foreach (IPostMover postMover in _postMovers.ToArray())
			{
				postMover.PostMove(deltaTime);
			}
			transform.localPosition = _framePosition;

			if (_sizeDuration > 0f && _sizeTime < _sizeDuration)
			{
				_sizeTime += deltaTime;
				SetSize(Utils.Ease(_sizeFrom, _sizeTo, _sizeTime / _sizeDuration, _sizeEase));
			}

			float sizeDelta = 0f;
			foreach (ISizeDeltaChanger changer in _sizeDeltaChangers.ToArray())
			{
				sizeDelta = changer.AdjustSize(deltaTime, sizeDelta);
			}
			if (sizeDelta != 0f)
			{
				SetSize((ScreenSizeInWorldCoordinates.y + sizeDelta) * 0.5f);
			}
		}

		/// <summary>
		/// Weighted middle of the targets; where their influences add up to less than one, the
		/// camera's own position makes up the rest.
		/// </summary>
		private Vector2 TargetsMidPoint()
		{
			float sumH = 0f, sumV = 0f, x = 0f, y = 0f;
			foreach (CameraTarget target in _targets)
			{
				if (target.TargetTransform == null)
				{
					continue;
				}
				Vector3 position = target.TargetTransform.position;
				x += position.x * target.TargetInfluenceH;
				y += position.y * target.TargetInfluenceV;
				sumH += target.TargetInfluenceH;
				sumV += target.TargetInfluenceV;
			}
			x = sumH >= 1f ? x / sumH : x + _followPosition.x * (1f - sumH);
			y = sumV >= 1f ? y / sumV : y + _followPosition.y * (1f - sumV);
			return new Vector2(x, y);
		}

		/// <summary>
		/// An orthographic camera takes the size; a perspective one moves away from the plane z = 0
		/// until it shows that height.
		/// </summary>
		private void SetSize(float halfHeight)
		{
			if (_gameCamera == null)
			{
				return;
			}
			if (_gameCamera.orthographic)
			{
				_gameCamera.orthographicSize = halfHeight;
			}
			else
			{
				Vector3 position = transform.localPosition;
				position.z = -halfHeight / Mathf.Tan(_gameCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
				transform.localPosition = position;
			}
		}
	}
}
