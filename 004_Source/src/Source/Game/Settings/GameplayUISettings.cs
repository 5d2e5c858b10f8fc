/*
 * Holds one serialized UI duration in seconds, defaulting to 2, exposed read-only.
 */
using System;
using UnityEngine;

namespace Source.Game.Settings
{
	[Serializable]
	public class GameplayUISettings
	{
		[SerializeField]
		[Tooltip("How long in seconds to show the \"Tap to Respawn\" text")]
		private float _tapToRespawnDuration = 2f;

		public float TapToRespawnDuration => _tapToRespawnDuration;
	}
}
