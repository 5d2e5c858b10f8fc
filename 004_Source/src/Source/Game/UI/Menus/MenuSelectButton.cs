using Source.Core.Util;
using UnityEngine;

namespace Source.Game.UI.Menus
{
    /// <summary>
    /// A labeled menu button that takes its normal look from a custom colour button state.
    /// </summary>
    public class MenuSelectButton : LabeledButton
    {
        [SerializeField]
        protected CustomColors _customColors;

        /// <summary>
        /// Makes the button interactable and colours its background and label from the state.
        /// </summary>
        public void SetNormalState(ButtonState state)
        {
            interactable = true;

            if (state == null)
            {
                return;
            }

            if (image != null)
            {
                image.color = state.Background;
            }

            if (_text != null)
            {
                _text.color = state.Text;
            }
        }
    }
}
