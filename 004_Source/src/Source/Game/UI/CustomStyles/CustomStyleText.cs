/*
 * Tags a TextMeshProUGUI object with a style type, exposed read-only; this component applies
 * nothing itself.
 */
using SYBEVAN;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.CustomStyles
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public sealed class CustomStyleText : SYBEVANBehaviour
    {
        [SerializeField]
        private CustomStyleType _styleType;

        public CustomStyleType StyleType { get { return _styleType; } }
    }
}
