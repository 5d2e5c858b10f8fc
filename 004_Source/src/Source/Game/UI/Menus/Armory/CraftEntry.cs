/*
 * Drives one crafting row with a craft button and a recycle button, each paired with a ButtonCost
 * price display and a spinner target. Awake subscribes to both buttons' PointerDown and re-raises
 * them as CraftSelected and RecycleSelected carrying this entry, and OnDestroy removes the same
 * handlers. The owning menu pushes state in through the Set methods (costs, interactability, glow,
 * XP text, spinners), which skip optional references that are unassigned. Display uses the
 * GameObject cached in Awake, so it needs Awake to have run first.
 */
using Source.Core.Util;
using SYBEVAN;
using SYBEVAN.Utility;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory {

    public sealed class CraftEntry : SYBEVANBehaviour {

        /// <summary>
        /// The entry that raised the event is passed along, so one listener shared by many rows can
        /// tell which row was pressed.
        /// </summary>
        public delegate void CraftEntrySelectedHandler(CraftEntry craftEntry);

        public event CraftEntrySelectedHandler CraftSelected;
        public event CraftEntrySelectedHandler RecycleSelected;

        /// <summary>
        /// Exposes the craft button's transform so other code can find where it sits without
        /// reaching the button itself.
        /// </summary>
        public Transform CraftButtonLocator {
            get { return _craftButton.transform; }
        }

        public Transform RecycleButtonLocator {
            get { return _recycleButton.transform; }
        }

        /// <summary>
        /// Set in Awake; Display dereferences it, so Display must not be called before Awake.
        /// </summary>
        private GameObject _gameObject;

        [SerializeField] private CustomColors _customColours;
        [SerializeField] private PressedButton _craftButton;

        [SerializeField] private ButtonCost _craftButtonCost;

        [SerializeField] private PressedButton _recycleButton;
        [SerializeField] private ButtonCost _recycleButtonCost;

        [SerializeField] private Image _glow;

        [SerializeField] private SpinnerTarget _craftSpinnerTarget;
        [SerializeField] private SpinnerTarget _recycleSpinnerTarget;

        [SerializeField] private TextMeshProUGUI _recycleAmounGainedText;

        /// <summary>
        /// If a button is unassigned, the error names this GameObject and setup continues, but that
        /// row then never raises the matching event.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            if (_craftButton != null) {
                _craftButton.PointerDown += OnCraftSelected;
            }
            else {
                LogError("_craftButton not set! GameObject: {0}", name);
            }

            if (_recycleButton != null) {
                _recycleButton.PointerDown += OnRecycleSelected;
            }
            else {
                LogError("_recycleButton not set! GameObject: {0}", name);
            }

            _gameObject = gameObject;
        }

        /// <summary>
        /// Removes the same handlers Awake added so the buttons stop calling into a destroyed
        /// entry.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();

            if (_craftButton != null) {
                _craftButton.PointerDown -= OnCraftSelected;
            }

            if (_recycleButton != null) {
                _recycleButton.PointerDown -= OnRecycleSelected;
            }
        }

        public void Display(bool display) {
            _gameObject.SetActive(display);
        }

        public void SetGlow(Color color) {
            if (_glow != null) {
                _glow.color = color;
            }
        }

        public void SetWeaponOwnedState(bool owned) {
        }

        /// <summary>
        /// This only changes whether the button can be pressed; the red cost tint is controlled
        /// separately by the enabled flag of SetCraftCost.
        /// </summary>
        public void SetCraftButton(bool enabled) {
            _craftButton.interactable = enabled;
        }

        public void SetRecycleButton(bool enabled) {
            _recycleButton.interactable = enabled;
        }

        public void SetXpGainAmount(int amount) {
            if (_recycleAmounGainedText != null) {
                _recycleAmounGainedText.text = LUTUtility.GetIntStringFromLUT(amount);
            }
        }

        /// <summary>
        /// Passes through to the array overload of ButtonCost, so only the first currency is shown
        /// and enabled false turns the backing red.
        /// </summary>
        public void SetRecycleCost(CurrencyData[] recycleCost, bool enabled) {
            if (_recycleButtonCost != null) {
                _recycleButtonCost.Populate(recycleCost, enabled);
            }
        }

        public void SetCraftCost(CurrencyData[] craftCost, bool enabled) {
            if (_craftButtonCost != null) {
                _craftButtonCost.Populate(craftCost, enabled);
            }
        }

        /// <summary>
        /// The spinner is supplied by the caller and this row only contributes its target; the
        /// recycle spinner always shows the blocker message, while the craft spinner lets the
        /// caller choose.
        /// </summary>
        public void SetRecycleSpinner(Spinner spinner, bool newIsSpinnerActive) {
            if (_recycleSpinnerTarget != null) {
                spinner.SetIsSpinning(newIsSpinnerActive, this._recycleSpinnerTarget, true);
            }
        }

        public void SetCraftSpinner(Spinner spinner, bool newIsSpinnerActive, bool showSpinnerBlockerMessage = true) {
            if (_craftSpinnerTarget != null) {
                spinner.SetIsSpinning(newIsSpinnerActive, this._craftSpinnerTarget, showSpinnerBlockerMessage);
            }
        }

        /// <summary>
        /// The null check makes a press with no subscribers a no-op.
        /// </summary>
        private void OnCraftSelected() {
            if (CraftSelected != null) {
                CraftSelected(this);
            }
        }

        private void OnRecycleSelected() {
            if (RecycleSelected != null) {
                RecycleSelected(this);
            }
        }
    }
}
