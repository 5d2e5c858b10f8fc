/*
 * Backs one perk entry made of name text, an image and a button: Awake checks that each reference
 * is set and subscribes to the button, and each pointer-down on it is raised again as
 * PerkSelected, with no arguments. OnDestroy removes the button subscription.
 */
using SYBEVAN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Loadout
{
    public sealed class LoadoutPerk : SYBEVANBehaviour
    {
        [SerializeField] private TextMeshProUGUI _perkName;
        [SerializeField] private Image _perkImage;
        [SerializeField] private PressedButton _perkButton;

        public event UIPressedButtonHandler PerkSelected;

        protected override void Awake()
        {
            base.Awake();

            if (_perkName == null)
            {
                LogError("Perk name reference not set! GameObject: {0}", name);
            }

            if (_perkImage == null)
            {
                LogError("Perk image reference not set! GameObject: {0}", name);
            }

            if (_perkButton != null)
            {
                _perkButton.PointerDown += OnPerkButtonPressed;
            }
            else
            {
                LogError("Perk button reference not set! GameObject: {0}", name);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_perkButton != null)
            {
                _perkButton.PointerDown -= OnPerkButtonPressed;
            }
        }

        private void OnPerkButtonPressed()
        {
            PerkSelected?.Invoke();
        }
    }
}
