/*
 * Switches a visor animator between on and off triggers at random intervals. Off spells last
 * between the off min and max, and on spells between the on min and max.
 */
using UnityEngine;

public class ToggleAvatarVisor : MonoBehaviour {

	[SerializeField] Animator _animator;
	[SerializeField] float _minOffDuration;
	[SerializeField] float _maxOffDuration;
	[SerializeField] float _minOnDuration;
	[SerializeField] float _maxOnDuration;
	[SerializeField] string _onTrigger;
	[SerializeField] string _offTrigger;

	bool _on;
	float _nextChangeTime;

	// Use this for initialization
	void Start () {
		_on = false;
		// It starts off, so the first on trigger comes after a random off duration.
		_nextChangeTime = Time.time + Random.Range(_minOffDuration, _maxOffDuration);
	}

	// Update is called once per frame
	void Update () {
		// Each switch picks the next duration for the new state.
		if(Time.time >= _nextChangeTime) {
			if(_on) {
				_on = false;
                _nextChangeTime = Time.time + Random.Range(_minOffDuration, _maxOffDuration);
				_animator.SetTrigger(_offTrigger);
			} else {
				_on = true;
                _nextChangeTime = Time.time + Random.Range(_minOnDuration, _maxOnDuration);
                _animator.SetTrigger(_onTrigger);
			}
		}
	}
}
