// Stand-in for the ProCamera2D camera asset (not served by any registry): a point a cinematic moves the camera to, how long it takes, how long it stays and the size it zooms to.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class CinematicTarget
	{
		public Transform TargetTransform;
		public float EaseInDuration;
		public float HoldDuration;
		public float Zoom;
		public EaseType EaseType;
		public string SendMessageName;
		public string SendMessageParam;
	}
}
