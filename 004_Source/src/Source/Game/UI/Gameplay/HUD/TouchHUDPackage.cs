/*
 * Runs the on-screen touch controls. Raw touches from the touch input service are routed to a move
 * stick and two aiming sticks, and the dodge and perk buttons are exposed as events. The whole HUD
 * can be hidden through its canvas group. Hookup needs both Initialize, which relies on the
 * injected services, and an active object, so Awake and Initialize each attempt it. During the
 * tutorial, step signals decide which sticks and whether the dodge button are shown, and which
 * stick plays a hint animation. Outside the tutorial the layout can be mirrored for left-handed
 * play, using snapshots of the authored RectTransform values.
 */
using System;
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core;
using Source.Core.FTUE;
using Source.Game.Cameras;
using Source.Game.InputDevices;
using Source.Game.UI;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Gameplay.HUD
{
	public sealed partial class TouchHUDPackage : SYBEVANBehaviour, IInitialize, IDisposable
	{
		public delegate void JoystickChangedHandler(Vector3 joystickValue);

		public delegate void ButtonPressedHandler();

		/// <summary>
		/// Snapshot of one RectTransform's layout, taken before any mirroring so both directions
		/// are computed from the authored values rather than from already-mirrored ones.
		/// </summary>
		private struct FlipLayoutData
		{
			public Vector3 Position;

			public Vector2 Pivot;

			public Vector2 AnchorMin;

			public Vector2 AnchorMax;
		}

		[SerializeField]
		private PressedButton _dodgeButton;

		[SerializeField]
		private Button _perkButton;

		[SerializeField]
		private PerkButtonDisplay _perkDisplay;

		[SerializeField]
		private Joystick _moveStick;

		[SerializeField]
		private Joystick _primaryStick;

		[SerializeField]
		private Joystick _secondaryStick;

		[SerializeField]
		private ChargeIndicator _primaryCharge;

		[SerializeField]
		private ChargeIndicator _secondaryCharge;

		[SerializeField]
		private CanvasGroup _canvasGroup;

		/// <summary>
		/// Elements mirrored through their anchors only, using the mapping shown in
		/// ToFlippedAnchors.
		/// </summary>
		[SerializeField]
		private RectTransform[] _flipAreaElements;

		/// <summary>
		/// Elements mirrored through their world position and pivot instead of their anchors.
		/// </summary>
		[SerializeField]
		private RectTransform[] _flipPositionElements;

		/// <summary>
		/// Filled by SetupJoystickFlip with one entry per element, in the same order as
		/// _flipAreaElements; stays null if the tutorial was active at setup.
		/// </summary>
		private FlipLayoutData[] _originalFlipAreaData;

		private FlipLayoutData[] _originalFlipPositionData;

		private bool _isInitialized;

		/// <summary>
		/// True while the last secondary fill reported was approximately zero; while it is true,
		/// new touches on the secondary stick are ignored.
		/// </summary>
		private bool _isSecondaryRecharging;

		public Joystick MoveStick => _moveStick;

		public Joystick PrimaryStick => _primaryStick;

		public Joystick SecondaryStick => _secondaryStick;

		public ChargeIndicator PrimaryCharge => _primaryCharge;

		public ChargeIndicator SecondaryCharge => _secondaryCharge;

		[Inject]
		private ITouchInputService TouchInputService { get; set; }

		[Inject]
		private FTUEService FTUEService { get; set; }

		[Inject]
		private FTUEStepChangedSignal FTUEStepChangedSignal { get; set; }

		[Inject]
		private ISceneCameras SceneCameras { get; set; }

		[Inject]
		private VirtualJoystickLayoutSignal VirtualJoystickLayoutSignal { get; set; }

		[Inject]
		private UserSettingsData UserSettingsData { get; set; }

		[Inject]
		private UpdateWeaponFillSignal UpdateWeaponFillSignal { get; set; }

		public event ButtonPressedHandler PerkPressed;

		public event ButtonPressedHandler DodgePressed;

		protected override void Awake()
		{
			base.Awake();
			// Both buttons are optional. Listeners added here are removed in OnDestroy, separately
			// from the service subscriptions that Dispose removes.
			if (_perkButton != null)
			{
				_perkButton.onClick.AddListener(OnPerkButtonPressed);
			}
			if (_dodgeButton != null)
			{
				_dodgeButton.ButtonPressed += OnDodgePressed;
			}
			// Does nothing unless Initialize has already run, so the hookup happens once both
			// conditions hold.
			SetupIfInitializedAndActive();
		}

		public void Initialize()
		{
			_isInitialized = true;
			SetupIfInitializedAndActive();
			// Applies the current tutorial step's visibility and stick hints right away instead of
			// waiting for the next step signal; the handler never reads the null step.
			if (FTUEService.IsActive)
			{
				OnFTUEStepChanged(null, isCompleted: false);
			}
		}

		public void Dispose()
		{
			// The null checks let Dispose run even when these injected properties were never
			// filled.
			if (TouchInputService != null)
			{
				TouchInputService.TouchDown -= OnTouchDown;
				TouchInputService.TouchDrag -= OnTouchDrag;
				TouchInputService.TouchUp -= OnTouchUp;
			}
			FTUEStepChangedSignal?.UnRegister(OnFTUEStepChanged);
			VirtualJoystickLayoutSignal?.UnRegister(OnVirtualJoystickLayoutChanged);
			UpdateWeaponFillSignal?.UnRegister(OnUpdateWeaponFillSignal);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_perkButton != null)
			{
				_perkButton.onClick.RemoveListener(OnPerkButtonPressed);
			}
			if (_dodgeButton != null)
			{
				_dodgeButton.ButtonPressed -= OnDodgePressed;
			}
		}

		/// <summary>
		/// Hides the HUD with alpha 0 and stops its UI elements from taking input, but the object
		/// stays active and the touch service subscriptions stay in place.
		/// </summary>
		public void SetActive(bool state)
		{
			_canvasGroup.alpha = (state ? 1 : 0);
			_canvasGroup.interactable = state;
			_canvasGroup.blocksRaycasts = state;
		}

		private void SetupIfInitializedAndActive()
		{
			if (!_isInitialized || !base.isActiveAndEnabled)
			{
				return;
			}
			TouchInputService.TouchDown += OnTouchDown;
			TouchInputService.TouchDrag += OnTouchDrag;
			TouchInputService.TouchUp += OnTouchUp;
			FTUEStepChangedSignal.Register(OnFTUEStepChanged);
			// Unlike the subscriptions above, this signal may be absent.
			UpdateWeaponFillSignal?.Register(OnUpdateWeaponFillSignal);
			SetupJoystickFlip();
		}

		private void SetupJoystickFlip()
		{
			// During the tutorial no snapshot is taken and the layout signal is not registered, so
			// the authored layout stays and later handedness changes are not received.
			if (FTUEService?.IsActive == true)
			{
				return;
			}
			_originalFlipAreaData = new FlipLayoutData[_flipAreaElements.Length];
			for (int i = 0; i < _flipAreaElements.Length; i++)
			{
				RectTransform rect = _flipAreaElements[i];
				_originalFlipAreaData[i] = new FlipLayoutData
				{
					Position = rect.position,
					Pivot = rect.pivot,
					AnchorMin = rect.anchorMin,
					AnchorMax = rect.anchorMax
				};
			}
			_originalFlipPositionData = new FlipLayoutData[_flipPositionElements.Length];
			for (int j = 0; j < _flipPositionElements.Length; j++)
			{
				RectTransform rect = _flipPositionElements[j];
				_originalFlipPositionData[j] = new FlipLayoutData
				{
					Position = rect.position,
					Pivot = rect.pivot,
					AnchorMin = rect.anchorMin,
					AnchorMax = rect.anchorMax
				};
			}
			// The saved setting is applied once here; later changes arrive through the layout
			// signal registered next.
			if (!UserSettingsData.ControllerSetttings.RightHandedJoystick)
			{
				FlipLayout(isRightHanded: false);
			}
			// Registered only after the snapshots exist, so FlipLayout always has original values
			// to read.
			VirtualJoystickLayoutSignal.Register(OnVirtualJoystickLayoutChanged);
		}

		private void FlipLayout(bool isRightHanded)
		{
			// Right-handed restores the snapshot values: area elements get their anchors back, and
			// position elements get their position and pivot back.
			if (isRightHanded)
			{
				for (int i = 0; i < _flipAreaElements.Length; i++)
				{
					FlipLayoutData flipLayoutData = _originalFlipAreaData[i];
					RectTransform rectTransform = _flipAreaElements[i];
					rectTransform.anchorMin = flipLayoutData.AnchorMin;
					rectTransform.anchorMax = flipLayoutData.AnchorMax;
				}
				for (int j = 0; j < _flipPositionElements.Length; j++)
				{
					FlipLayoutData flipLayoutData2 = _originalFlipPositionData[j];
					RectTransform rectTransform2 = _flipPositionElements[j];
					rectTransform2.position = flipLayoutData2.Position;
					rectTransform2.pivot = flipLayoutData2.Pivot;
				}
				return;
			}
			// Left-handed always mirrors the snapshots, not the current values, so calling this
			// with false twice does not flip the layout back.
			for (int k = 0; k < _flipAreaElements.Length; k++)
			{
				FlipLayoutData flipLayoutData3 = _originalFlipAreaData[k];
				RectTransform rectTransform3 = _flipAreaElements[k];
				ToFlippedAnchors(flipLayoutData3.AnchorMin, flipLayoutData3.AnchorMax, out var anchorMin, out var anchorMax);
				rectTransform3.anchorMin = anchorMin;
				rectTransform3.anchorMax = anchorMax;
			}
			for (int l = 0; l < _flipPositionElements.Length; l++)
			{
				FlipLayoutData flipLayoutData4 = _originalFlipPositionData[l];
				RectTransform rectTransform4 = _flipPositionElements[l];
				rectTransform4.position = ToFlippedPosition(flipLayoutData4.Position);
				rectTransform4.pivot = ToFlippedPivot(flipLayoutData4.Pivot);
			}
		}

		private Vector3 ToFlippedPosition(Vector3 worldPosition)
		{
			// Mirrors in the UI camera's viewport space: viewport x 0.2 becomes 0.8, with y and
			// depth unchanged, and the point is then converted back to world space.
			Vector3 viewportPoint = SceneCameras.UICamera.WorldToViewportPoint(worldPosition);
			viewportPoint = new Vector3(1f - viewportPoint.x, viewportPoint.y, viewportPoint.z);
			return SceneCameras.UICamera.ViewportToWorldPoint(viewportPoint);
		}

		/// <summary>
		/// Mirrors the anchors horizontally: anchors spanning x 0.1 to 0.3 span 0.7 to 0.9.
		/// </summary>
		private static void ToFlippedAnchors(Vector2 anchorMin, Vector2 anchorMax, out Vector2 flippedMin, out Vector2 flippedMax)
		{
			flippedMin = new Vector2(1f - anchorMax.x, anchorMin.y);
			flippedMax = new Vector2(1f - anchorMin.x, anchorMax.y);
		}

		private Vector2 ToFlippedPivot(Vector2 pivot)
		{
			// For example, pivot x 0.25 becomes 0.75, so the element sits on the mirrored side of
			// its new position.
			return new Vector2(1f - pivot.x, pivot.y);
		}

		private void OnFTUEStepChanged(FTUEStep newStep, bool isCompleted)
		{
			if (_dodgeButton != null)
			{
				_dodgeButton.gameObject.SetActive(FTUEService.HasUIVisibilityFlag(FTUEUIVisibility.DodgeButton));
			}
			FTUEStepIndex currentStepIndex = FTUEService.CurrentStepIndex;
			// Stick handling needs all three sticks; if any one is missing, only the dodge button
			// is updated.
			if (!(_moveStick != null) || !(_primaryStick != null) || !(_secondaryStick != null))
			{
				return;
			}
			_moveStick.gameObject.SetActive(FTUEService.IsMoveJoystickEnabled);
			_primaryStick.gameObject.SetActive(FTUEService.IsPrimaryJoystickEnabled);
			_secondaryStick.gameObject.SetActive(FTUEService.IsSecondaryJoystickEnabled);
			// Any stick held when the step changes is released at its last position with its
			// finger index, so a stick that is hidden or re-enabled mid-touch does not keep its
			// old input.
			if (_moveStick.InUse)
			{
				_moveStick.ProcessTouchUp(new InputEventData(_moveStick.LastTouchPosition, _moveStick.FingerIndex, 1, Time.time));
			}
			if (_primaryStick.InUse)
			{
				_primaryStick.ProcessTouchUp(new InputEventData(_primaryStick.LastTouchPosition, _primaryStick.FingerIndex, 1, Time.time));
			}
			if (_secondaryStick.InUse)
			{
				_secondaryStick.ProcessTouchUp(new InputEventData(_secondaryStick.LastTouchPosition, _secondaryStick.FingerIndex, 1, Time.time));
			}
			// Completing the tutorial clears the hint animator parameters on all three sticks and
			// skips the per-step hints.
			if (isCompleted)
			{
				_moveStick.ResetFTUEAnimatorParams();
				_primaryStick.ResetFTUEAnimatorParams();
				_secondaryStick.ResetFTUEAnimatorParams();
				return;
			}
			// Only these steps set a hint, and both ammo and kill steps share the shooting hint;
			// other steps leave the animator parameters as they are.
			switch (currentStepIndex)
			{
			case FTUEStepIndex.WalkingStep:
				_moveStick.SetFTUEWalkingStepParam();
				break;
			case FTUEStepIndex.FlyingStep:
				_moveStick.SetFTUEFlyingStepParam();
				break;
			case FTUEStepIndex.SpendAllAmmoStep:
			case FTUEStepIndex.GetBlacktuskKillStep:
				_primaryStick.SetFTUEShootingStepParam();
				break;
			case FTUEStepIndex.GetFragGrenadeKillStep:
				_secondaryStick.SetFTUEGrenadeStepParam();
				break;
			}
		}

		private void OnPerkButtonPressed()
		{
			// The click is ignored unless the perk display exists, is visible and is full.
			if (!(_perkDisplay == null) && _perkDisplay.IsVisible && _perkDisplay.IsFull)
			{
				this.PerkPressed?.Invoke();
			}
		}

		private void OnDodgePressed(PressedButton button)
		{
			this.DodgePressed?.Invoke();
		}

		private void OnTouchDown(InputEventData data)
		{
			// With no tutorial service or no current step, every input is allowed.
			FTUEInputAvailability fTUEInputAvailability = FTUEInputAvailability.Everything;
			FTUEInputAvailability? fTUEInputAvailability2 = FTUEService?.CurrentStep?.InputAvailability;
			if (fTUEInputAvailability2.HasValue)
			{
				fTUEInputAvailability = fTUEInputAvailability2.Value;
			}
			// A touch is offered to the move stick, then the secondary stick, then the primary
			// stick, and goes to at most one. If it lands in a free stick's area but that input is
			// blocked, or the secondary charge is not full, it is dropped rather than passed on to
			// the next stick.
			if (!_moveStick.InUse && _moveStick.InArea(data.Position))
			{
				if ((fTUEInputAvailability & (FTUEInputAvailability.HorizontalInput | FTUEInputAvailability.VerticalInput)) != 0)
				{
					_moveStick.ProcessTouchDown(data);
				}
			}
			else if (!_isSecondaryRecharging && !_secondaryStick.InUse && _secondaryStick.InArea(data.Position))
			{
				if (_secondaryCharge.IsFull() && (fTUEInputAvailability & FTUEInputAvailability.SecondaryFiring) != 0)
				{
					_secondaryStick.ProcessTouchDown(data);
				}
			}
			else if (!_primaryStick.InUse && _primaryStick.InArea(data.Position) && (fTUEInputAvailability & FTUEInputAvailability.PrimaryFiring) != 0)
			{
				_primaryStick.ProcessTouchDown(data);
			}
		}

		private void OnTouchDrag(InputEventData data)
		{
			// Every drag and release is passed to all three sticks; this class does not match
			// fingers to sticks itself.
			_moveStick.ProcessTouchDrag(data);
			_secondaryStick.ProcessTouchDrag(data);
			_primaryStick.ProcessTouchDrag(data);
		}

		private void OnTouchUp(InputEventData data)
		{
			_moveStick.ProcessTouchUp(data);
			_secondaryStick.ProcessTouchUp(data);
			_primaryStick.ProcessTouchUp(data);
		}

		private void OnVirtualJoystickLayoutChanged(bool isRightHanded)
		{
			// Layout changes that arrive while the HUD is inactive are not applied, and nothing
			// reapplies them when it is enabled again.
			if (base.isActiveAndEnabled)
			{
				FlipLayout(isRightHanded);
			}
		}

		private void OnUpdateWeaponFillSignal(bool isPrimary, float fill)
		{
			// Primary fill is ignored. Recharging is true only when the fill is about 0, so a fill
			// of 0.3 or of 1 both clear it.
			if (!isPrimary)
			{
				_isSecondaryRecharging = Mathf.Approximately(fill, 0f);
			}
		}
	}
}
