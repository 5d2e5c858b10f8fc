/*
 * Button that, after the pointer leaves or is released, instantly sets its visual state back to
 * Normal, so it does not stay highlighted or pressed.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public class PlayButton : Button
    {
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            DoStateTransition(SelectionState.Normal, true);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            DoStateTransition(SelectionState.Normal, true);
        }
    }
}
