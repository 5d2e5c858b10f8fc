/*
 * Holds inspector-tuned camera values: player-follow offset and zoom, four CameraInfluenceData
 * blocks for movement, aim, gunfire and enemy scanning, killer-follow timing, shake scaling and a
 * per-map list of zoom values. The outer struct's fields are private serialized values read
 * through get-only properties, so runtime code cannot change them through this API. Its one method
 * looks up a map's value in that list by name.
 */
using System;
using System.Collections.Generic;
using Source.Core.AssetBundleServices;
using Source.Core.Audio;
using Source.Game.Cameras;
using UnityEngine;
using UnityEngine.Serialization;

namespace Source.Game.Settings
{
	/// <summary>
	/// As a struct, this is copied on assignment and when passed by value, so each holder reads its
	/// own copy.
	/// </summary>
	[Serializable]
	public struct CameraSettings
	{
		[Header("Player Follow Settings")]
		[Tooltip("Adjusts how quickly the camera reaches the desired offset")]
		[SerializeField]
		private float _offsetMovementSpeed;

		[Tooltip("Adjusts how much the camera is offset by the local player's velocity")]
		[SerializeField]
		private float _playerVelocityOffsetStrength;

		[Tooltip("Zoom level for when camera is focused on the local player")]
		[SerializeField]
		private float _playerZoomCameraSize;

		[Tooltip("Zoom level for when camera is zoomed out as far as possible")]
		[SerializeField]
		private float _playerMaxZoomCameraSize;

		[SerializeField]
		private float _playerZoomTransitionTime;

		[SerializeField]
		private CameraInfluenceData _playerMovementInfluence;

		[SerializeField]
		private CameraInfluenceData _playerAimInfluence;

		[SerializeField]
		private CameraInfluenceData _playerGunfireInfluence;
		
		[SerializeField]
		private CameraInfluenceData _enemyScanInfluence;

		[SerializeField]
		private float _maxEnemyScanDistance;

		[SerializeField]
		private float _playerSmoothnessZoomOut;

		[SerializeField]
		private float _playerSmoothnessZoomIn;

		[Tooltip("If the screen is not 16:9 (our target aspect ratio), this formula is used to zoom closer to the player:\n\nzoomLevel = zoomLevel + Abs(TargetAspectRatio - CurrentAspectRatio) * AspectRatioZoomModifier")]
		[SerializeField]
		private float _aspectRatioZoomModifier;

		[Header("Killer Follow Settings")]
		[Tooltip("How many seconds we stay focused on the player's body before transitioning to the killer")]
		[SerializeField]
		private float _killerFollowDelay;

		[Tooltip("How many seconds the transition lasts when moving from focusing on the player to focusing on the killer")]
		[SerializeField]
		private float _killerFocusTime;

		[Header("Camera Shake Settings")]
		[Tooltip("How much to multiply a weapon's damage radius when determining how far from an explosion you feel its shake")]
		[SerializeField]
		private float _shakeFeltDistanceModifier;

		[Tooltip("Shake intensity")]
		[SerializeField]
		private float _shakeIntensity;

		/// <summary>
		/// Per-map entries searched by GetArenaSpecateSoundSetting, each pairing a map name with
		/// its zoom value.
		/// </summary>
		[SerializeField]
		private List<ArenaSettings> _ratioToSpectateAudioSettings;

		// Camera follow settings
		public float OffsetMovementSpeed => _offsetMovementSpeed;
		public float PlayerVelocityOffsetStrength => _playerVelocityOffsetStrength;
		public float PlayerZoomCameraSize => _playerZoomCameraSize;
		public float PlayerMaxZoomCameraSize => _playerMaxZoomCameraSize;
		public float PlayerZoomTransitionTime => _playerZoomTransitionTime;
		public CameraInfluenceData PlayerMovementInfluence => _playerMovementInfluence;
		public CameraInfluenceData PlayerAimInfluence      => _playerAimInfluence;
		public CameraInfluenceData PlayerGunfireInfluence  => _playerGunfireInfluence;
		public CameraInfluenceData EnemyScanInfluence      => _enemyScanInfluence;
		public float MaxEnemyScanDistance                  => _maxEnemyScanDistance;
		public float PlayerSmoothnessZoomIn                => _playerSmoothnessZoomIn;
		public float PlayerSmoothnessZoomOut               => _playerSmoothnessZoomOut;

		// Killer follow settings
		public float KillerFollowDelay => _killerFollowDelay;
		public float KillerFocusTime => _killerFocusTime;

		public float AspectRatioZoomModifier => _aspectRatioZoomModifier;

		// Shake settings
		public float ShakeFeltDistanceModifier => _shakeFeltDistanceModifier;
		public float ShakeIntensity => _shakeIntensity;

		/// <summary>
		/// One list entry; its fields are public, so the lookup reads them directly.
		/// </summary>
		[Serializable]
		public struct ArenaSettings
		{
			public string _mapName;
			public float _cameraZoomSetting;
		}

		/// <summary>
		/// Returns the custom camera zoom setting for the specified arena
		/// </summary>
		public float GetArenaSpecateSoundSetting(string id)
		{
			// Walks the list in order and keeps the _cameraZoomSetting of the first entry whose
			// _mapName equals id, so with duplicate names the earliest entry wins. With no match
			// or an empty list, aspectRatio stays 0.
			float aspectRatio = 0f;

			for(int i = 0; i < _ratioToSpectateAudioSettings.Count; i++)
			{
				ArenaSettings settings = _ratioToSpectateAudioSettings[i];

				// String == is an ordinal, case-sensitive comparison, so names must match exactly,
				// including letter case.
				if(settings._mapName == id)
				{
					aspectRatio = settings._cameraZoomSetting;
					break;
				}
			}

			// Zero doubles as the not-found marker, so an entry that matches but stores 0 also
			// logs this warning; either way the caller receives 0.
			if(aspectRatio == 0f)
			{
				Debug.LogWarningFormat("No valid ratio to spectate sound setting was found for map {0}", id);
			}

			return aspectRatio;
		}
	}
}
