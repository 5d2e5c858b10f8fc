/*
 * Forwards animation events to one of several animators chosen by intParameter, setting or
 * clearing a trigger or a bool named by stringParameter.
 */
using UnityEngine;

public class AE_PlayAnimation : MonoBehaviour
{
	[SerializeField]
	private Animator[] _animator;

	public Animator[] Animator
	{
		get { return _animator; }
	}

	public void SetTrigger(AnimationEvent args)
	{
		// Out-of-range indices and empty slots are ignored.
		if (args.intParameter < _animator.Length && _animator[args.intParameter])
		{
			_animator[args.intParameter].SetTrigger(args.stringParameter);
		}
	}

	/// <summary>
	/// A floatParameter of 0 sets the bool to false and any other value sets it to true; either way
	/// the animator must be active and enabled.
	/// </summary>
	public void SetBool(AnimationEvent args)
	{
		if (args.intParameter < _animator.Length && _animator[args.intParameter])
		{
			if (args.floatParameter == 0)
			{
				//"_animator.isActiveAndEnabled" Has to be checked because Unity will not allow dynamically disabled animators to set properties.
				if (_animator[args.intParameter].isActiveAndEnabled)
					_animator[args.intParameter].SetBool(args.stringParameter, false);
			}
			else
			{
				if (_animator[args.intParameter].isActiveAndEnabled)
					_animator[args.intParameter].SetBool(args.stringParameter, true);
			}
		}
	}

	public void ClearTrigger(AnimationEvent args)
	{
		if (args.intParameter < _animator.Length && _animator[args.intParameter].isActiveAndEnabled)
		{
			_animator[args.intParameter].ResetTrigger(args.stringParameter);
		}
	}
}
