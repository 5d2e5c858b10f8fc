/*
 * Gives a spinner a place to appear and hides chosen objects while it spins. SpinnerLocator falls
 * back to this object's own transform when no locator is set. SetSpinner(true) deactivates every
 * object in _objectsToHide, and SetSpinner(false) activates them again.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	public class SpinnerTarget : SYBEVANBehaviour
	{

		[SerializeField] private GameObject[] _objectsToHide;
		[SerializeField] private Transform _spinnerLocator;

		public Transform SpinnerLocator => _spinnerLocator != null ? _spinnerLocator : transform;

		protected override void Awake()
		{
			base.Awake();

			if ( _spinnerLocator == null )
			{
				_spinnerLocator = _transform;
			}
		}

		public void SetSpinner( bool newIsSpinning )
		{
			for ( int i = 0; i < _objectsToHide.Length; i++ )
			{
				_objectsToHide[ i ].SetActive( !newIsSpinning );
			}
		}
	}
}
