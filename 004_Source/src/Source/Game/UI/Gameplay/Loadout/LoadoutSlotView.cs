/*
 * Presents one loadout slot holding a primary and a secondary weapon card, turning presses on its
 * three buttons into slot events and driving its Animator through selected, highlighted and intro
 * states. Awake subscribes to the buttons and OnDestroy removes the same handlers. A slot is set
 * up either for gameplay through ConfigureGameplaySlot, which marks it as a gameplay slot, or for
 * the armory through ConfigureArmorySlot, which does not. The _disabled flag is set by SetDisabled
 * and cleared by SetEnabled, and while it is set the three selection events are not raised.
 */
using SYBEVAN;
using Source.Core.FTUE;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.Loadout
{
	public class LoadoutSlotView : SYBEVANBehaviour
	{
		private int _slotID;
		/// <summary>
		/// True only after ConfigureGameplaySlot; it gates HighlightButton and the pointer-enter
		/// handler, so armory slots ignore both.
		/// </summary>
		private bool _gameplaySlot;
		/// <summary>
		/// While true, presses on any of the three buttons raise no event; the cards stay shown but
		/// dimmed.
		/// </summary>
		private bool _disabled;

		[SerializeField] private WeaponCard _primaryWeaponCard;
		[SerializeField] private WeaponCard _secondaryWeaponCard;

		[SerializeField] private PressedButton _slotButton;
		[SerializeField] private Animator _slotAnimator;

		[SerializeField] private PressedButton _primaryButton;
		[SerializeField] private PressedButton _secondaryButton;

		private static readonly int SelectedHash = Animator.StringToHash("Selected");
		private static readonly int IntroParamHash = Animator.StringToHash("Intro");
		private static readonly int NormalParam = Animator.StringToHash("Normal");
		private static readonly int HighlightParam = Animator.StringToHash("Highlighted");

		public event LoadoutSlotHandler SlotSelected;
		public event LoadoutSlotHandler PrimarySelected;
		public event LoadoutSlotHandler SecondarySelected;
		public event LoadoutSlotHandler SlotDeselected;

		public int ID { get { return _slotID; } }

		protected override void Awake()
		{
			base.Awake();

			if (_slotButton != null)
			{
				_slotButton.PointerDown += OnSlotSelected;
				// Pointer enter, not a press, leads to SlotDeselected, and only for gameplay
				// slots.
				_slotButton.PointerEnter += OnSlotDeselected;
			}

			if(_primaryButton != null)
			{
				_primaryButton.PointerDown += OnPrimarySelected;
			}
			else
			{
				LogError("_primaryButton not set! GameObject: {0}", name);
			}

			if (_secondaryButton != null)
			{
				_secondaryButton.PointerDown += OnSecondarySelected;
			}
			else
			{
				LogError("_bottomWeaponButton not set! GameObject: {0}", name);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_slotButton != null)
			{
				_slotButton.PointerDown -= OnSlotSelected;
				_slotButton.PointerEnter -= OnSlotDeselected;
			}

			if (_primaryButton != null)
			{
				_primaryButton.PointerDown -= OnPrimarySelected;
			}

			if (_secondaryButton != null)
			{
				_secondaryButton.PointerDown -= OnSecondarySelected;
			}
		}

		public void ConfigureGameplaySlot(int slotID, Source.Core.WebServices.Data.Weapon primary, Source.Core.WebServices.Data.Weapon secondary)
		{
			// A missing card is logged only when FTUE is not active or no FTUEService instance
			// exists, since the null-conditional comparison then yields false or null, and either
			// differs from true.
			bool ftueActive = true;
			if (_primaryWeaponCard != null)
			{
				_primaryWeaponCard.SetWeapon(primary);
			}
			else if (FTUEService.Instance?.IsActive != ftueActive)
			{
				LogError("_primary reference was null when attempting to configure loadout slot id {0}", slotID);
			}
			if (_secondaryWeaponCard != null)
			{
				_secondaryWeaponCard.SetWeapon(secondary);
			}
			else if (FTUEService.Instance?.IsActive != ftueActive)
			{
				LogError("_secondary reference was null when attempting to configure loadout slot id {0}", slotID);
			}
			_slotID = slotID;
			_gameplaySlot = true;
			string HighlightAnimation = "Highlighted";
			HighlightAnimation = string.Empty;
			// The highlighted trigger name ends up as an empty string, so hovering a gameplay
			// slot's button fires no highlight animation trigger on it.
			_slotButton.animationTriggers.highlightedTrigger = HighlightAnimation;
		}

		public void ConfigureArmorySlot(int slotID, int primaryID, int secondaryID)
		{
			// Armory slots take weapon IDs instead of weapon data and leave _gameplaySlot
			// unchanged.
			_primaryWeaponCard.SetWeapon(primaryID);
			_secondaryWeaponCard.SetWeapon(secondaryID);
            _slotID = slotID;
		}

		public void SetSelected(bool selected)
		{
			if (_slotAnimator != null)
			{
				_slotAnimator.SetBool(SelectedHash, selected);

				if (selected)
				{
					// Clearing a pending Highlighted trigger keeps it from firing after the slot
					// becomes selected.
					_slotAnimator.ResetTrigger(HighlightParam);
				}
			}
		}

		public void SetHighlighted(bool selected)
		{
			if (_slotAnimator != null)
			{
				if (selected)
				{
					// A queued Normal trigger is reset first so it cannot override the highlight
					// on the next Animator update.
					_slotAnimator.ResetTrigger(NormalParam);
					_slotAnimator.SetTrigger(HighlightParam);
				}
				else
				{
					_slotAnimator.SetTrigger(NormalParam);
				}
			}
		}

		public void SetDisabled()
		{
			_disabled = true;
			if (_primaryWeaponCard != null)
			{
				// Both cards tween with the same settings as SetEnabled except the 0.3 argument,
				// which dims them where SetEnabled uses 1.0.
				_primaryWeaponCard.Alpha(1.0f, 0.3f, 1.0f, Core.Tweens.EasingTypes.CubicOut);
			}
			if (_secondaryWeaponCard != null)
			{
				_secondaryWeaponCard.Alpha(1.0f, 0.3f, 1.0f, Core.Tweens.EasingTypes.CubicOut);
			}
		}

		public void SetEnabled()
		{
			_disabled = false;
			if (_primaryWeaponCard != null)
			{
				_primaryWeaponCard.Alpha(1.0f, 1.0f, 1.0f, Core.Tweens.EasingTypes.CubicOut);
			}
			if (_secondaryWeaponCard != null)
			{
				_secondaryWeaponCard.Alpha(1.0f, 1.0f, 1.0f, Core.Tweens.EasingTypes.CubicOut);
			}
		}

		public void HighlightButton()
		{
			if (_gameplaySlot)
			{
				SetSelected(true);
			}
		}

		internal void PlayIntro()
		{
			// Skipped while the Animator's GameObject is inactive or the component is disabled, as
			// ShowLoadoutSlot(false) leaves it.
			if (_slotAnimator.isActiveAndEnabled)
			{
				_slotAnimator.SetBool(IntroParamHash, true);
			}
		}

		public void StopIntroParam()
		{
			if (_slotAnimator.isActiveAndEnabled)
			{
				_slotAnimator.SetBool(IntroParamHash, false);
			}
		}

		public void ClearSprites()
		{
			if (_primaryWeaponCard != null)
			{
				_primaryWeaponCard.ClearWeapon();
			}
			if (_secondaryWeaponCard != null)
			{
				_secondaryWeaponCard.ClearWeapon();
			}
		}

		private void OnSlotSelected()
		{
			if (_disabled == false)
			{
				SlotSelected?.Invoke(this);
			}
		}

		private void OnPrimarySelected()
		{
			if (_disabled == false)
			{
				PrimarySelected?.Invoke(this);
			}
		}

		private void OnSecondarySelected()
		{
			if (_disabled == false)
			{
				SecondarySelected?.Invoke(this);
			}
		}

		private void OnSlotDeselected()
		{
			if (_gameplaySlot)
			{
				// Entering a gameplay slot clears the intro flag before the event is raised.
				_slotAnimator.SetBool(IntroParamHash, false);
				SlotDeselected?.Invoke(this);
			}
		}

		public void ShowLoadoutSlot(bool show)
		{
			// Disabling the Animator freezes the slot's animation while hidden; hiding makes the
			// two weapon buttons non-interactable but leaves _slotButton as it was.
			_slotAnimator.enabled = show;
			if (show)
			{
				if (_slotButton != null)
				{
					_slotButton.interactable = true;
				}
				_primaryButton.interactable = true;
				_secondaryButton.interactable = true;
			}
			else
			{
				_primaryButton.interactable = false;
				_secondaryButton.interactable = false;
			}
		}
	}
}
