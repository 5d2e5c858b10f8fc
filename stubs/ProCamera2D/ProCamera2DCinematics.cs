// Stand-in for the ProCamera2D camera asset (not served by any registry): plays its targets in order: the camera eases from where it is to each target, sized to the target's zoom, and stays there for its hold time; while it plays it overrides the camera's position.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ProCamera2DCinematics : BasePC2D, IPostMover
	{
		public List<CinematicTarget> CinematicTargets = new List<CinematicTarget>();

		private int _index;
		private float _time;
		private Vector2 _from;

		public bool IsPlaying { get; private set; }

		public int PMOrder { get; set; } = 3500;

		protected override void Awake()
		{
			base.Awake();
			ProCamera2D?.AddPostMover(this);
		}

		protected override void OnDestroy()
		{
			ProCamera2D?.RemovePostMover(this);
		}

		public void AddCinematicTarget(Transform targetTransform, float easeInDuration = 1f, float holdDuration = 1f, float zoom = 1f, EaseType easeType = EaseType.EaseOutQuint, string sendMessageName = "", string sendMessageParam = "")
		{
			CinematicTargets.Add(new CinematicTarget
			{
				TargetTransform = targetTransform,
				EaseInDuration = easeInDuration,
				HoldDuration = holdDuration,
				Zoom = zoom,
				EaseType = easeType,
				SendMessageName = sendMessageName,
				SendMessageParam = sendMessageParam,
			});
		}

		public void Play()
		{
			if (CinematicTargets.Count == 0 || ProCamera2D == null)
			{
				return;
			}
			IsPlaying = true;
			StartTarget(0);
		}

		public void Stop()
		{
			IsPlaying = false;
		}

		/// <summary>
		/// SendMessageName and SendMessageParam are stored but never sent in this stub;
		/// ProCamera2D's cinematics send that message to the target when the camera reaches it.
		/// </summary>
		public void PostMove(float deltaTime)
		{
			if (!IsPlaying)
			{
				return;
			}

			CinematicTarget target = CinematicTargets[_index];
			_time += deltaTime;
			if (target.TargetTransform != null)
			{
				Vector3 to = target.TargetTransform.position;
				float t = target.EaseInDuration > 0f ? _time / target.EaseInDuration : 1f;
				Vector3 position = ProCamera2D._framePosition;
				position.x = Utils.Ease(_from.x, to.x, t, target.EaseType);
				position.y = Utils.Ease(_from.y, to.y, t, target.EaseType);
				ProCamera2D._framePosition = position;
			}

			if (_time >= target.EaseInDuration + target.HoldDuration)
			{
				if (_index + 1 < CinematicTargets.Count)
				{
					StartTarget(_index + 1);
				}
				else
				{
					IsPlaying = false;
					ProCamera2D.MoveCameraInstantlyToPosition(ProCamera2D._framePosition);
				}
			}
		}

		private void StartTarget(int index)
		{
			_index = index;
			_time = 0f;
			_from = ProCamera2D.transform.localPosition;
			ProCamera2D.UpdateScreenSize(CinematicTargets[index].Zoom, CinematicTargets[index].EaseInDuration, CinematicTargets[index].EaseType);
		}
	}
}
