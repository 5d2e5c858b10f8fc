/*
 * Dims or hides the three graphics of a drop counter: glow, background and text.
 * SetWeaponOwnedState rewrites only alpha and leaves RGB intact, while SetEnabled only toggles the
 * components, so the two calls do not overwrite each other's state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public sealed class DropCounter : MonoBehaviour
    {
        private const float LockedAlpha = 0.31f;
        private const float DesaturationStrength = 0.2f;

        [SerializeField] 
        private Image _glow;
        [SerializeField] 
        private Image _background;
        [SerializeField] 
        private TextMeshProUGUI _text;

        /// <summary>
        /// Sets the UI element values based on weapon ownership
        /// </summary>
        /// <param name="owned">Was the weapon owned</param>
        public void SetWeaponOwnedState(bool owned)
        {
            // An owned weapon gives full alpha. An unowned one gives the glow and background 0.2
            // but the text 0.31, so the text stays a little more opaque.
            float alphaMultiplier = owned ? 1 : DesaturationStrength;

            if(_glow != null)
            {
                // Color is a struct, so it must be copied, changed and assigned back for the
                // change to take effect.
                Color color = _glow.color;
                color.a = alphaMultiplier;
                _glow.color = color;
            }

            if (_background != null)
            {
                Color color = _background.color;
                color.a = alphaMultiplier;
                _background.color = color;
            }

            if(_text != null)
            {
                Color color = _text.color;
                color.a = owned ? 1 : LockedAlpha;
                _text.color = color;
            }
        }

        /// <summary>
        /// Enables or disables the sprite renders.
        /// </summary>
        /// <param name="enabled">is showing</param>
        public void SetEnabled(bool enabled)
        {
            if(_glow != null)
            {
                _glow.enabled = enabled;
            }

            if (_background != null)
            {
                _background.enabled = enabled;
            }

            if (_text != null)
            {
                _text.enabled = enabled;
            }
        }
    }
}
