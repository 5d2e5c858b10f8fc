/*
 * A Button that reports its interactions through C# events. ButtonType decides when a press fires
 * PointerDown and ButtonPressed: on pointer down (MultiTap every time, Single only the first time)
 * or on click release (OnRelease). IgnorePointer suppresses pointer down, click and enter
 * handling, including Unity's own visual handling, but not exit or submit. Submit and deselect
 * notifications are raised regardless of type.
 */
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
	public class PressedButton : Button
	{
		public delegate void PointerDownHandler();
		public delegate void PointerDownDetailHandler( PressedButton button );

		public event PointerDownHandler PointerDown;
		public event PointerDownDetailHandler ButtonPressed;
		public event PointerDownHandler Deselected;
		public event PointerDownHandler PointerEnter;
		public event PointerDownHandler PointerExit;

		/// <summary>
		/// MultiTap by default, so an unconfigured button fires on every pointer down.
		/// </summary>
		[ SerializeField ] private ButtonType _buttonType = ButtonType.MultiTap;

	    /// <summary>
	    /// Incremented on each interactable pointer down whatever the type, and never reset.
	    /// </summary>
	    private int _currentTapCount;

	    public bool IgnorePointer { get; set; }

		/// <summary>
		/// PointerDown is always raised before ButtonPressed.
		/// </summary>
		private void InvokeEvents()
		{
			if ( PointerDown != null )
			{
				PointerDown();
			}

			if ( ButtonPressed != null )
			{
				ButtonPressed( this );
			}
		}

		public override void OnPointerDown( PointerEventData eventData )
		{
		    if ( !IgnorePointer )
		    {
		        base.OnPointerDown( eventData );

		        if ( interactable )
		        {
		            // Single fires only on the first press, because _currentTapCount is never
		            // reset. MultiTap fires on every press. The count rises for every type.
		            if ( ( _currentTapCount++ == 0 && _buttonType == ButtonType.Single ) ||
		                 ( _buttonType == ButtonType.MultiTap ) )
		            {
		                InvokeEvents();
		            }
		        }
		    }
		}

		public override void OnPointerClick( PointerEventData eventData )
		{
		    if ( !IgnorePointer )
		    {
		        base.OnPointerClick( eventData );

		        if ( interactable && _buttonType == ButtonType.OnRelease )
		        {
		            InvokeEvents();
		        }
		    }
		}

		/// <summary>
		/// Keyboard or controller submit raises both press events for every ButtonType, without
		/// checking IgnorePointer or interactable here.
		/// </summary>
		public override void OnSubmit( BaseEventData eventData )
		{
			base.OnSubmit( eventData );

			InvokeEvents();
		}

		public override void OnDeselect( BaseEventData eventData )
		{
			base.OnDeselect( eventData );

			if ( Deselected != null )
			{
				Deselected();
			}
		}

		public override void OnPointerEnter( PointerEventData eventData )
		{
            if (!IgnorePointer)
            {
		        base.OnPointerEnter( eventData );

		        if ( PointerEnter != null )
		        {
			        PointerEnter();
		        }
            }
		}

		/// <summary>
		/// Unlike enter, exit is not gated by IgnorePointer, so a hover can still end after the
		/// pointer starts being ignored.
		/// </summary>
		public override void OnPointerExit( PointerEventData eventData )
		{
            base.OnPointerExit( eventData );

            if ( PointerExit != null )
            {
                PointerExit();
            }
		}

		public void Display( bool show = true )
		{
			gameObject.SetActive( show );
		}

		/// <summary>
		/// Exposes Selectable's protected InstantClearState, which snaps the button back to its
		/// normal visual state with no transition.
		/// </summary>
		public void ClearState()
		{
			InstantClearState();
		}
	}
}
