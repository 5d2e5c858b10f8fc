using System;
using System.Collections.Generic;
using SYBEVAN.DependencyInjection.Factories;
using Source.Core.FTUE;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Armory
{
	/// <summary>
	/// A tappable button to equip and unequip a weapon in the armory.
	/// </summary>
	public sealed class ArmoryWeaponEntry : MonoPoolable, IMaximizableListElement
	{
		#region Consts

		/// <summary>
		/// Used as the sprite's alpha, so a desaturated entry draws its picture at 20% opacity
		/// rather than at 1.
		/// </summary>
		public const float DesaturationStrength = 0.2f;

		#endregion

		#region Editor Assigned Fields

		[SerializeField]
		private SYBEVANToggle _toggle;

		[SerializeField]
		private TMP_Text _nameText;

		[SerializeField]
		private Image _image;

		[SerializeField]
		private Image _lockedImage;

		[SerializeField]
		private GameObject _equippedLayout;

		[SerializeField]
		private Image _rarityFrame;

		[SerializeField]
		private Image _rarityInnerFrame;

		[SerializeField]
		private GameObject _emptyLayout;

		[SerializeField]
		private SpinnerTarget _spinnerTarget;

		[SerializeField]
		private GameObject _alertLayout;

		#endregion

		#region Properties

		/// <summary>
		/// Gets whether this entry is maximized. A maximized entry means it is "selected"
		/// and shows its details menu to equip or unequip.
		/// </summary>
		public bool IsMaximized { get; private set; }

		/// <summary>
		/// Gets the id of the weapon this entry represents.
		/// </summary>
		public int ID { get; private set; }

		/// <summary>
		/// Gets the sprite the entry's showing.
		/// </summary>
		public Sprite Sprite => _image.sprite;

		#endregion

		#region Internal

		private bool _isInitializedForFTUE;
		private bool _isInitialized;

		private Spinner _spinner;

		#endregion

		protected override void Awake( )
		{
			base.Awake( );

			// Created here rather than in Populate so the same counter and its StateToggled
			// subscription survive pool reuse; OnDestroy removes the handler.
			SpinnerCounter = new ReferenceCounter( );
			SpinnerCounter.StateToggled += OnCounterChanged;

			if( _toggle != null )
				_toggle.TabButtonPressed += OnToggled;
		}

		/// <summary>
		/// Registers only for entries whose weapon the tutorial cares about; HandlePopulateForFTUE
		/// decides when. Runs the step handler once at once so an already active step is applied
		/// without waiting for the next change.
		/// </summary>
		private void FTUEInitialize( )
		{
			FTUEStepChangedSignal.Instance?.Register( OnFTUEStepChanged );

			if( FTUEService.Instance?.IsActive == true ) {
				OnFTUEStepChanged( null, false );
				FTUEService.Instance.RegisterFadeInCompleteHandler( OnFadeInComplete );
			}

			_isInitializedForFTUE = true;
		}

		private void FTUEDeinitialize( )
		{
			FTUEStepChangedSignal.Instance?.UnRegister( OnFTUEStepChanged );
			FTUEService.Instance?.UnregisterFadeInCompleteHandler( OnFadeInComplete );

			if( _isInitialized ) {
				_isInitialized = false;
				FTUEService.Instance?.MaskCompositeObjects( new List<GameObject> { gameObject }, false );
			}

			_isInitializedForFTUE = false;
		}

		/// <summary>
		/// Clears the visual state that Populate may not reset, so a pooled entry reused later
		/// starts without the previous weapon's sprite, empty, locked or alert layouts.
		/// </summary>
		public override void Release( )
		{
			base.Release( );

			// Remove the image, so if/when we use this entry again some default can be used
			if( _image != null ) {
				_image.enabled = false;
				_image.sprite = null;
			}

			if( _emptyLayout != null ) {
				_emptyLayout.SetActive( false );
			}

			if( _lockedImage != null ) {
				_lockedImage.gameObject.SetActive( false );
			}

			SetAlerted( false );

			// Unregisters tutorial handlers so a pooled, inactive entry does not keep reacting to
			// step changes under an old ID.
			if( _isInitializedForFTUE )
				FTUEDeinitialize( );
		}

		protected override void OnDestroy( )
		{
			base.OnDestroy( );

			if( _toggle != null )
				_toggle.TabButtonPressed -= OnToggled;

			SpinnerCounter.StateToggled -= OnCounterChanged;

			if( _isInitializedForFTUE )
				FTUEDeinitialize( );
		}

		/// <summary>
		/// Fills in the data for this entry.
		/// </summary>
		public void Populate( int id, string name, bool desaturate, bool isLocked, bool isSelected, bool isEquipped, Spinner spinner )
		{
			ID = id;
			_spinner = spinner;

			if( _nameText != null ) {
				_nameText.text = name;
			}

			if( _image != null ) {
				var color = _image.color;
				// Only alpha changes; the existing RGB tint is kept.
				color.a = (desaturate) ? DesaturationStrength : 1f;
				_image.color = color;
			}

			if( _emptyLayout != null ) {
				_emptyLayout.SetActive( false );
			}

			if( _lockedImage != null ) {
				_lockedImage.gameObject.SetActive( isLocked );
			}

			SetMaximized( isSelected );
			SetEquipped( isEquipped );
			SetAlerted( false );
			// Must run after ID is set, because the tutorial handlers read ID to decide whether
			// this entry is the one to mask.
			HandlePopulateForFTUE( id );
		}

		/// <summary>
		/// Fills in the data for this entry.
		/// </summary>
		public void Populate( int id, string name, bool desaturate, bool isLocked, bool isSelected, bool isEquipped,
			Color rarityColor, Spinner spinner )
		{
			// Calls the basic overload first, then tints the frames; the inner frame keeps its own
			// alpha and takes only the rarity hue.
			Populate( id, name, desaturate, isLocked, isSelected, isEquipped, spinner );

			if( _rarityFrame != null ) {
				_rarityFrame.color = rarityColor;
			}

			if( _rarityInnerFrame != null ) {
				_rarityInnerFrame.color = new Color( rarityColor.r, rarityColor.g, rarityColor.b, _rarityInnerFrame.color.a );
			}
		}

		/// <summary>
		/// Fills in the data for this entry.
		/// </summary>
		public void PopulateEmpty( int id, bool isLocked, bool isSelected, bool isEquipped, Color rarityColor, Spinner spinner )
		{
			ID = id;
			_spinner = spinner;

			if( _image != null ) {
				_image.enabled = false;
			}

			if( _emptyLayout != null ) {
				_emptyLayout.SetActive( true );
			}

			if( _lockedImage != null ) {
				_lockedImage.gameObject.SetActive( isLocked );
			}

			if( _rarityFrame != null ) {
				_rarityFrame.color = rarityColor;
			}

			if( _rarityInnerFrame != null ) {
				_rarityInnerFrame.color = new Color( rarityColor.r, rarityColor.g, rarityColor.b, _rarityInnerFrame.color.a );
			}

			SetMaximized( isSelected );
			SetEquipped( isEquipped );
			SetAlerted( false );
			HandlePopulateForFTUE( id );
		}

		/// <summary>
		/// Sets whether this entry is maximized. A maximized entry means it is "selected"
		/// and shows its details menu to equip or unequip.
		/// </summary>
		public void SetMaximized( bool isMaximized )
		{
			IsMaximized = isMaximized;

			if( _toggle != null )
				_toggle.SetSelected( isMaximized );
		}

		/// <summary>
		/// Toggles the "Equipped" layout.
		/// </summary>
		public void SetEquipped( bool isEquipped )
		{
			if( _equippedLayout != null ) {
				_equippedLayout.gameObject.SetActive( isEquipped );
			}
		}

		/// <summary>
		/// Raised when the counter moves between zero and non-zero; without a spinner from Populate
		/// nothing is shown.
		/// </summary>
		private void OnCounterChanged( bool waiting )
		{
			if( _spinner == null )
				return;

			_spinner.SetIsSpinning( waiting, _spinnerTarget, true );
		}

		/// <summary>
		/// Removes any texture from the weapon.
		/// </summary>
		public void SetDownloading( )
		{
			if( _image != null ) {
				_image.sprite = null;
				_image.enabled = false;
			}
		}

		/// <summary>
		/// Gets a reference counter for detecting whether any downloads/events
		/// are ongoing to keep the spinner going.
		/// </summary>
		public ReferenceCounter SpinnerCounter { get; private set; }

		/// <summary>
		/// Toggles wearable/weapon/accessory alerts that need to be shown.
		/// </summary>
		public void SetAlerted( bool isAlerted )
		{
			if( _alertLayout != null ) {
				_alertLayout.SetActive( isAlerted );
			}
		}

		/// <summary>
		/// Sets the image of the weapon.
		/// </summary>
		public void SetImage( Sprite sprite )
		{
			if( _image != null ) {
				_image.sprite = sprite;
				_image.enabled = true;
			}
		}

		#region FTUE

		/// <summary>
		/// Switches tutorial registration on or off as a pooled entry is repopulated with a
		/// different ID, so an entry is never registered twice and never left registered for a
		/// weapon that no longer qualifies.
		/// </summary>
		private void HandlePopulateForFTUE( int id )
		{
			bool isModOfBountyUnlockedWeapon = FTUEService.Instance.IsModOfBountyUnlockedWeapon( id );

			if( _isInitializedForFTUE && !isModOfBountyUnlockedWeapon ) {
				FTUEDeinitialize( );
			}

			if( !_isInitializedForFTUE && isModOfBountyUnlockedWeapon ) {
				FTUEInitialize( );
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Invoked when this entry's selected.
		/// </summary>
		public event PressedHandler MaximizeToggled = null;

		#endregion

		#region Callbacks

		private void OnToggled( SYBEVANToggle button )
		{
			MaximizeToggled?.Invoke( this );
		}

		#region FTUE

		private void OnFTUEStepChanged( FTUEStep newStep, bool isComplete )
		{
			const bool isActive = true;

			FTUEService ftueService = FTUEService.Instance;

			// Masks this entry only once while the current step is one of the select-new-weapon
			// steps, and unmasks it on the first step change after that; _isInitialized tracks the
			// mask state, not setup.
			if( ftueService.IsModOfBountyUnlockedWeapon( ID ) && ftueService?.IsActive == isActive ) {
				if( !_isInitialized && FTUEService.GetRelevantStepIndices( FTUEOverlayAffecteeStep.SelectNewWeapon )?.Contains(
				        ftueService.CurrentStepIndex ) == isActive ) {
					ftueService.MaskCompositeObjects( new List<GameObject> { gameObject }, true );
					_isInitialized = true;
				} else if( _isInitialized ) {
					_isInitialized = false;
					ftueService.MaskCompositeObjects( new List<GameObject> { gameObject }, false );
				}
			}
		}

		/// <summary>
		/// Sets button to pressThru if needed
		/// </summary>
		private void OnFadeInComplete( FTUEStep step, bool isComplete )
		{
			const bool isActive = true;

			FTUEService ftueService = FTUEService.Instance;

			if( ftueService.IsModOfBountyUnlockedWeapon( ID ) && ftueService?.IsActive == isActive &&
			    ftueService.CurrentStepIndex == FTUEStepIndex.SelectNewlyUnlockedWeaponStep ) {
				// Lets taps through the tutorial overlay to this entry's button, but only on the
				// step that asks the player to pick the newly unlocked weapon.
				ftueService.SetPressThruButton( _toggle.Button );
			}
		}

		#endregion

		#endregion
	}
}
