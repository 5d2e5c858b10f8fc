/*
 * Gives an animation event a method on this object that forwards completion to the linked popup.
 */
using UnityEngine;

public class TextPopupAnimationEvent : MonoBehaviour
{
  [SerializeField] private TextPopup _popup = null;

  public void PopupAnimationComplete()
  {
    if (_popup != null)
    {
      _popup.EndPopupAnimation();
    }
  }
}
