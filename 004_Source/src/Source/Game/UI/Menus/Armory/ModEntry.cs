using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.Caches;
using Source.Core.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
	/// <summary>
	/// This class represents the UI component for a mod.
	/// </summary>
	public sealed class ModEntry : MonoPoolable
	{
		#region Constants

		private static readonly string EquippedHeaderText = "EQUIPPED";
		private static readonly string LevelRequiredText = "LEVEL {0} {1} REQUIRED";
		private static readonly string LevelRequirementMet = "AVAILABLE IN BOUNTIES";
		private static readonly string CraftingDependencyText = "{0}/{1} MODS REQUIRED TO CRAFT";
        #endregion

        public delegate void ModEntrySelectedHandler(ModEntry entry);
		public event ModEntrySelectedHandler EntrySelected;

		/// <summary>
		/// Injected object to access custom colors.
		/// </summary>
		[Inject]
		public CustomColors CustomColors 
        {
            // The value is write-only because only injection sets it. The header methods read
            // _customColors, so they depend on this having been injected.
            set { _customColors = value; }
		}

		/// <summary>
		/// Placeholder this object has been placed in the list of.
		/// </summary>
		private Transform _listPlaceholder;

		[SerializeField]
		private RectTransform _rectTransform = null;

		[SerializeField]
		private TMP_Text _headerText = null;

		[SerializeField]
		private Image _lockedHeaderImage = null;

		[SerializeField]
		private WeaponCard _card = null;

		[SerializeField]
		private PressedButton _entryButton = null;

		[SerializeField]
		private Transform _craftingLocator = null;

		[SerializeField]
		private Animator _animator = null;

		[SerializeField]
		private GameObject _alertLayout = null;

		/// <summary>
		/// Custom Color object.
		/// </summary>
		private CustomColors _customColors;

		/// <summary>
		/// The current state of the header
		/// </summary>
		private ModEntryHeaderState _headerState;

		/// <summary>
		/// If true we will ignore user input (used for animations)
		/// </summary>
		private bool _ignoreInput;
		
		/// <summary>
		/// Card data in card format.
		/// </summary>
		public WeaponCard Card
		{
			get { return _card; }
		}

		/// <summary>
		/// This transform is used as locator for craft animation.
		/// </summary>
		public Transform CraftingLocator
        {
            get { return _craftingLocator; }
        }

		/// <summary>
		/// Transform to list placeholder.
		/// </summary>
		public Transform ListPlaceholder
		{
			get { return _listPlaceholder; }
			set { _listPlaceholder = value; }
		}

		/// <summary>
		/// Rect transform of this object.
		/// </summary>
		public RectTransform RectTransform
		{
			get { return _rectTransform; }
		}

		/// <summary>
		/// Current state of the header.
		/// </summary>
		public ModEntryHeaderState HeaderState
		{
			get { return _headerState; }
		}

		/// <summary>
		/// This will ignore inputs.
		/// </summary>
		public bool IgnoreInput
		{
			get { return _ignoreInput; }
			set { _ignoreInput = value; }
		}

		/// <summary>
		/// SYBEVANBehavior awake method
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
            if (_card == null)
            {
				LogError("_card is null!");
			}

			if (_entryButton == null)
            {
				LogError("_entryButton is null!");
            }

			if(_craftingLocator == null)
            {
				LogError("_craftingLocator is null!");
            }

			if (_entryButton != null)
			{
				_entryButton.PointerDown += OnEntrySelected;
			}
			else
			{
				// The check against _entryButton already ran above, so a missing button logs two
				// errors. Without it, the entry never raises EntrySelected.
				LogError("_slotButton not set! GameObject: {0}", this.name);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_entryButton != null)
			{
				// Unsubscribes to match the subscription made in Awake, so a destroyed entry is no
				// longer reached through the button's event.
				_entryButton.PointerDown -= OnEntrySelected;
			}
		}
		/// <summary>
		/// Called when the MonoPoolable object has been created.
		/// </summary>
		public override void Create()
		{
			base.Create();
			// A pooled entry starts with no header, so a state from its previous use does not
			// carry over.
			RemoveHeader();
		}

		/// <summary>
		/// Called when any MonoPoolable has been returned to the pool manager
		/// </summary>
		public override void Release()
		{
			base.Release();
			if (_card != null)
            {
				_card.ClearWeaponImage();
			}

			if (_listPlaceholder != null)
			{
				// The placeholder is destroyed when the entry goes back to the pool, and the
				// reference is cleared so the next use starts with none.
				Destroy(_listPlaceholder.gameObject);
			}
			_listPlaceholder = null;
		}

		/// <summary>
		/// This mehtod is called when cost requirements are eat Up from player.
		/// </summary>
		public void TriggerCostPulse()
        {
            if (_animator != null)
			{
				_animator.SetTrigger("CostPulse");
			}
        }

		/// <summary>
		/// Sets the level required header
		/// </summary>
		/// <param name="level"></param>
		public void SetLevelRequiredHeader(int level, string weaponName)
		{
			_headerState = ModEntryHeaderState.LevelRequired;
			if(_headerText != null)
			{
				_headerText.enabled = true;
				_headerText.color = _customColors.RedModStat;
				// For example, level 3 with the weapon name "Rifle" reads "LEVEL 3 Rifle
				// REQUIRED".
				_headerText.text = string.Format(LevelRequiredText, level, weaponName);
			}

			if(_lockedHeaderImage != null)
			{
				_lockedHeaderImage.enabled = true;
			}
		}

		/// <summary>
		/// Sets the equipped header
		/// </summary>
		public void SetEquippedHeader()
		{
			_headerState = ModEntryHeaderState.Equipped;
			if (_headerText != null)
			{
				_headerText.enabled = true;
				_headerText.color = _customColors.GreenModStat;
				_headerText.text = EquippedHeaderText;
			}

			if (_lockedHeaderImage != null)
			{
				_lockedHeaderImage.enabled = false;
			}
		}

		/// <summary>
		/// Sets the level met header
		/// </summary>
		public void SetLevelMetHeader()
		{
			_headerState = ModEntryHeaderState.LevelMet;
			if(_headerText != null)
			{
				_headerText.enabled = true;
				_headerText.color = _customColors.ModScreenWhite;
				_headerText.text = LevelRequirementMet;
			}

			if(_lockedHeaderImage != null)
			{
				_lockedHeaderImage.enabled = false;
			}
			
		}

		/// <summary>
		/// Removes the header from display
		/// </summary>
		public void RemoveHeader()
		{
			_headerState =  ModEntryHeaderState.Off;
			if(_headerText != null)
			{
				_headerText.enabled = false;
			}

			if(_lockedHeaderImage != null)
			{
				_lockedHeaderImage.enabled = false;
			}
		}

		/// <summary>
		/// Sets the locked crafted header
		/// </summary>
		/// <param name="owned"></param>
		/// <param name="required"></param>
		public void SetNotEnoughHeader(int owned, int required)
		{
			_headerState = ModEntryHeaderState.NotEnoughIngredients;
			if(_headerText != null)
			{
				_headerText.enabled = true;
				// The text turns green once owned reaches required. For example, 2 of 3 is red,
				// while 3 of 3 or 4 of 3 is green.
				_headerText.color = owned < required ? _customColors.RedModStat : _customColors.GreenModStat;
				// For example, owned 2 and required 3 show "2/3 MODS REQUIRED TO CRAFT".
				_headerText.text = string.Format(CraftingDependencyText, owned, required);
			}

			if(_lockedHeaderImage != null)
			{
				_lockedHeaderImage.enabled = false;
			}
			
		}

		public void SetAlerted(bool isAlerted)
		{
			if (_alertLayout != null)
			{
				_alertLayout.SetActive(isAlerted);
			}
		}

		private void OnEntrySelected()
		{
			// While input is ignored, for example during animations, presses are dropped and not
			// queued.
			if (!_ignoreInput)			
			{
				EntrySelected?.Invoke(this);
			}
		}
	}
}
