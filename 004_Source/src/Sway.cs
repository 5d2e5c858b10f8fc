/*
 * Rocks an object back and forth around an axis between minus and plus a range, easing each swing.
 * OnEnable resets the endpoints and can pick a random phase and direction. Update advances a timer
 * and swaps the endpoints whenever a swing completes.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

using Source.Core.Tweens;

public class Sway : MonoBehaviour {
	[SerializeField] private EasingTypes _easingType;
	[SerializeField, Header("The axis this rotation will be around")] private Vector3 _rotationAxis = Vector3.up;
	[SerializeField, Header("The range of the rotation in each direction")] private float _rotationRange = 15f;
	[SerializeField, Header("The time it takes for the object to rotate from one end to the other")] private float _swayDuration = 1f;
	[SerializeField, Header("Whether the rotation should start/resume with a random point and direction")] 
	private bool _startRandom;

	private Easing.EaseMethod _easeMethod;
	private bool _isSwayingInPositiveDirection;
	private float _swayTimer;
	private float _startRot;
	private float _endRot;
	

	private void Awake() {
		// AngleAxis needs a unit axis, so the configured axis is normalized once.
		_rotationAxis = _rotationAxis.normalized;
		_easeMethod = Easing.GetMethod(_easingType);
	}

	private void OnEnable() {
		_startRot = -_rotationRange;
		_endRot = _rotationRange;
		
		if (_startRandom) {
			_swayTimer = Random.value * _swayDuration;
			if (Random.value < 0.5f) {
				_startRot = _rotationRange;
				_endRot = -_rotationRange;
			}
		}
	}
	
	private void Update() {
		_swayTimer += Time.deltaTime;
		// Example: range 15 and duration 1 swing from -15 to 15 over one second, then from 15 back
		// to -15.
		if (_swayTimer >= _swayDuration) {
			_swayTimer = 0;
			float oldStart = _endRot;
			_endRot = _startRot;
			_startRot = oldStart;
		}

		// Arguments are time, start, change and duration, e.g. start -15 with change 30.
		float rot = _easeMethod(_swayTimer, _startRot, _endRot - _startRot, _swayDuration);
		transform.localRotation = Quaternion.AngleAxis(rot, _rotationAxis);
	}
}
