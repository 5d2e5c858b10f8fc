/*
 * Switches an equip button among Equip, Equipped, Collect and a level-locked display. The label
 * inherited from LabeledButton and _levelLayout take turns: the level-locked state hides the label
 * and shows the layout with "LEVEL n", while the other states show the label and can hide the
 * layout. Each state method except SetEquipButtonText also sets interactable. Awake records the
 * label's starting font size.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory {
    public sealed class CraftingEquipButton : LabeledButton {
        private static readonly string EquipText = "Equip";
        private static readonly string EquippedText = "Equipped";
        private static readonly string CollectText = "Collect";

        /// <summary>
        /// Holds the label's font size captured in Awake, and stays 0 if the label is unassigned.
        /// </summary>
        private float _originalFontSize = 0;

        [SerializeField] private TextMeshProUGUI _levelLockText;
        [SerializeField] private GameObject _levelLayout;

        protected override void Awake() {
            base.Awake();
            if (_text != null) {
                _originalFontSize = _text.fontSize;
            }
            
            // Only logs, so SetLevelRequired later just skips the level text.
            if (_levelLockText == null) {
                UnityEngine.Debug.LogErrorFormat("Level locked text reference not set! GameObject: {0}", name);
            }
            
        }

        /// <summary>
        /// Equipped shows "Equipped" and blocks presses, unequipped shows "Equip" and allows them.
        /// The label is reactivated if SetLevelRequired hid it, and a visible level layout is
        /// hidden.
        /// </summary>
        public void SetEquipped(bool equipped) {
            if (_text != null) {
                if (!_text.isActiveAndEnabled) {
                    _text.gameObject.SetActive(true);
                }
                _text.text = equipped ? EquippedText : EquipText;
                _text.fontSize = equipped
                    ? _originalFontSize * 1
                    : _originalFontSize;
            }

            interactable = !equipped;

            if (_levelLayout != null && _levelLayout.activeInHierarchy)
            {
                _levelLayout.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The layout branch runs only when the layout is already active, so this method can hide
        /// it (enabled true) but never shows it. Disabling hides the label and resets its text to
        /// "Equip".
        /// </summary>
        public void ToggleEquipButtonState(bool enabled) {
            if (_levelLayout != null && _levelLayout.activeInHierarchy) {
                _levelLayout.gameObject.SetActive(!enabled);
            }
            
            if (_text != null) {
                _text.gameObject.SetActive(enabled);
            }

            if (!enabled) {
                _text.text = EquipText;
            }

            interactable = enabled;
        }

        /// <summary>
        /// Changes only the words, leaving visibility and interactable as they are, so a hidden
        /// label stays hidden.
        /// </summary>
        public void SetEquipButtonText(EquipButtonTextState state) {
            _text.text = state == EquipButtonTextState.Equipped ? EquippedText : EquipText;
        }

        /// <summary>
        /// Level 12 gives "LEVEL 12" in the lock text, with the normal label hidden and presses
        /// blocked.
        /// </summary>
        internal void SetLevelRequired(int level) {
            interactable = false;
            if (_text != null) {
                _text.gameObject.SetActive(false);
            }

            if (_levelLayout != null) {
                _levelLayout.gameObject.SetActive(true);
            }

            if (_levelLockText != null) {
                _levelLockText.gameObject.SetActive(true);
                _levelLockText.text = "LEVEL " + level;
            }
        }

        /// <summary>
        /// Uses the same reveal and layout-hiding steps as SetEquipped, but leaves the button
        /// pressable with the "Collect" text.
        /// </summary>
        public void SetCollectable() {
            interactable = true;
            if (_text != null) {
                if (!_text.isActiveAndEnabled) {
                    _text.gameObject.SetActive(true);
                }
                _text.text = CollectText;
            }
            
            if (_levelLayout != null && _levelLayout.activeInHierarchy) {
                _levelLayout.gameObject.SetActive(false);
            }
        }
    }
}
