using TMPro;
using UnityEngine;

namespace Source.Game.UI.Menus.Armory
{
	/// <summary>
	/// This class represents the menu button for Equip/Equipped.
	/// </summary>
	public sealed class EquipButton : MenuSelectButton
	{
		#region Constants

		private static readonly string EquipText = "Equip";
		private static readonly string EquippedText = "Equipped";
		private static readonly string CollectText = "Collect";

		private float _originalFontSize;
		#endregion

		[SerializeField]
		private TextMeshProUGUI _levelLockText = null;

		[SerializeField]
		private GameObject _levelLayout = null;

		/// <summary>
		/// SYBEVANBehaviour method
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (_text != null)
			{
				_originalFontSize = _text.fontSize;
			}
		}

		/// <summary>
		/// This method is used to set the equipped state.
		/// </summary>
		/// <param name="equipped"></param>
		public void SetEquipped(bool equipped)
		{
			// Update the text
			if (_text != null)
			{
				if (!_text.isActiveAndEnabled)
				{
					_text.gameObject.SetActive(true);
				}

				_text.text = equipped ? EquippedText : EquipText;

				// Multiplying by 1 gives the same size, so both states use the original font size.
				_text.fontSize = equipped ? _originalFontSize * 1f : _originalFontSize;
			}
            
			SetNormalState(_customColors.EquippButtonState);
			// An equipped item cannot be pressed again; the unequipped state is interactable.
			interactable = !equipped;

			// Toggle off level display.
			if ( _levelLayout != null && _levelLayout.activeInHierarchy)
            {
				_levelLayout.gameObject.SetActive(false);
            }
		}



		/// <summary>
		/// This method is used to enable equip button state.
		/// </summary>
		/// <param name="enabled"></param>
		public void ToggleEquipButtonState(bool enabled)
		{
			if(_levelLayout != null && _levelLayout.activeInHierarchy)
            {
				_levelLayout.gameObject.SetActive(!enabled);
            }

			// else Toggle on button to equip text.
			if (_text != null)
			{
				_text.gameObject.SetActive(enabled);
			}

			if (enabled)
			{
				SetNormalState(_customColors.EquippButtonState);
			}
			else
			{
				// This branch has no null check, so the disabled path assumes _text is assigned.
				_text.text = EquipText;
				SetDisabledState();
			}
		}

		/// <summary>
		/// This method is used to set button text it can be equipped/equip/Remove.
		/// </summary>
		/// <param name="state"></param>
		public void SetEquipButtonText(EquipButtonTextState state)
		{
			// Any state other than Equipped shows the Equip text.
			_text.text = state == EquipButtonTextState.Equipped ? EquippedText : EquipText;
		}

		/// <summary>
		/// This method is used to set level required to equip this button/weapon.
		/// </summary>
		/// <param name="level"></param>
		internal void SetLevelRequired(int level)
		{
			// The level lock overrides the label: it disables the button, hides the text and shows
			// the level layout.
			SetDisabledState();

			// Disable the equip text since player can't equip this.
			if (_text != null)
            {
				_text.gameObject.SetActive(false);
            }

			// Activate level placeholder, to better vizualize the level.
			if ( _levelLayout != null)
            {
				_levelLayout.gameObject.SetActive(true);
            }

			if (_levelLockText != null)
            {
				_levelLockText.gameObject.SetActive(true);
				// For example, level 5 shows "LEVEL 5".
				_levelLockText.text = "LEVEL " + level;
            }
		}

		/// <summary>
		/// Enable collect button.
		/// </summary>
        public void SetCollectable()
        {
			SetNormalState(_customColors.EquippButtonState);
            // Collect always leaves the button interactable, unlike SetEquipped, which depends on
            // the equipped state.
            interactable = true;

            // Update the text
            if (_text != null)
            {
	            if (!_text.isActiveAndEnabled)
	            {
		            _text.gameObject.SetActive(true);
	            }

	            _text.text = CollectText;
            }

            // Toggle off level display.
            if (_levelLayout != null && _levelLayout.activeInHierarchy)
            {
	            _levelLayout.gameObject.SetActive(false);
            }
        }
    }
}
