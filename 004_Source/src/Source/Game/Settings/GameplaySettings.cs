/*
 * Inspector-tuned gameplay values in a serializable struct: a joystick-areas toggle, a gib spread
 * range, velocity multipliers for gibs and ragdolls, and three integer damage thresholds used for
 * audio. Every field is private and read through a get-only property, so code holding a copy
 * cannot edit it through this API.
 */
using System;
using Source.Core.Audio;
using UnityEngine;

using Source.Game.Cameras;

namespace Source.Game.Settings
{
	[Serializable]
	public struct GameplaySettings
	{
		[SerializeField]
		private bool _enableJoystickAreas;

		[SerializeField] private float _gibMinSpreadAmount;
		[SerializeField] private float _gibMaxSpreadAmount;
		[SerializeField] private float _gibVelocityMultiplier;
		[SerializeField] private float _ragdollVelocityMultiplier;

		[SerializeField] private int _lowDamageAudioThreshhold;
		[SerializeField] private int _mediumDamageAudioThreshhold;
		[SerializeField] private int _highDamageAudioThreshhold;

		public bool EnableJoystickAreas => _enableJoystickAreas;

		public float GibMinSpreadAmount => _gibMinSpreadAmount;
		public float GibMaxSpreadAmount => _gibMaxSpreadAmount;
		public float GibVelocityMultiplier => _gibVelocityMultiplier;
		public float RagdollVelocityMultiplier => _ragdollVelocityMultiplier;

		public int LowDamageAudioThreshhold => _lowDamageAudioThreshhold;
	    public int MediumDamageAudioThreshhold => _mediumDamageAudioThreshhold;
	    public int HighDamageAudioThreshhold => _highDamageAudioThreshhold;
  }
}
