/*
 * Hides this settings option at startup unless its inspector-chosen platform flags include
 * Android; the check runs once in Awake, after the base Awake.
 */
using Source.Core.Attributes;
using Source.Game;
using Source.Game.UI;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Settings
{
    internal sealed class UIDisplayOption : SYBEVAN.SYBEVANBehaviour
    {
        [EnumFlag]
        [SerializeField]
        private SupportedPlatform _platform;
        
        protected override void Awake()
        {
            base.Awake();

            if (!_platform.HasFlag(SupportedPlatform.Android))
                gameObject.SetActive(false);
        }
    }
}
