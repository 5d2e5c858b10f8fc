/*
 * UI header piece that shows an optional icon and a "min / max" count text. Each setter does
 * nothing if its serialized reference is unassigned.
 */
using SYBEVAN;
using SYBEVAN.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    [System.Serializable]
    public class ModHeaderCounter : SYBEVANBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _modCounter;

        public void SetIcon(Sprite icon)
        {
            if (_icon != null)
            {
                _icon.sprite = icon;
                // A null sprite hides the image rather than drawing an empty one.
                _icon.enabled = icon != null;
            }
        }
        
        public void SetCounter(int min, int max)
        {
            if (_modCounter != null)
            {
                // The two numbers are joined with " / " between them, in the order min then max.
                _modCounter.text = LUTUtility.GetIntStringFromLUT(min) + " / " + LUTUtility.GetIntStringFromLUT(max);
            }
        }
    }
}
