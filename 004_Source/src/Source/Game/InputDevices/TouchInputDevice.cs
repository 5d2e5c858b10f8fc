/*
 * Turns on-screen touch joysticks and HUD buttons into per-frame pawn input. Joystick and HUD
 * events set flags and record stick values. ProcessLocalPlayerAngle computes the aim angle, taking
 * auto-aim first and otherwise the fire stick while strafing, and saves deadzone states for the
 * next frame. ProcessPawnInput reads the flags, derives directional moves from the move stick
 * against deadzone settings and passes the results through FireEngine's tick methods. Initialize
 * must run after injection to hook up the HUD sticks, and Dispose removes the same handlers.
 */
using System;

using UnityEngine;

using NorviRio.Core;

using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.ThirdParty;
using Source.Core.Util;
using Source.Game.Installers;
using Source.Game.Menus;
using Source.Game.Objects.Pawns.Client;
using Source.Game.UI.Gameplay.HUD;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;

namespace Source.Game.InputDevices
{
  public sealed class TouchInputDevice : IInputDevice, IInitialize, IDisposable
  {
    private const string MoveText = "MOVE";
    private const string AimText = "AIM";

    /// <summary>
    /// Upper limit on how many spawns show the move and aim helper titles, counted by ShowHelpText.
    /// </summary>
    private const int MaxHelpShowTimes = 3;

    [Inject] private ISBMLog Logger { get; set; }
    [Inject] private FireEngine FireEngine { get; set; }
    [Inject] private AutoAimEngine AutoAimEngine { get; set; }

    [Inject] private LocalPawnCreatedSignal LocalPawnCreatedSignal { get; set; }
    [Inject] private IArmajetClientService ZalbenexClientService { get; set; }
    [Inject] private ITouchInputService TouchInputService { get; set; }
    [Inject] private AdaptiveControllerSignal AdpativeControllerSignal { get; set; }
    [Inject] private MenuVisibilityController MenuVisibilityController { get; set; }
    [Inject] private InputDeviceSettings InputDeviceSettings { get; set; }
    [Inject] private FTUEService FtueService { get; set; }
    [Inject] private TouchHUDPackage TouchHUD { get; set; }
    [Inject] private WeaponCooldownChangedSignal WeaponCooldownChangedSignal { get; set; }
    [Inject] private UserSettingsData UserSettingsData { get; set; }

    /// <summary>
    /// Because this counter is static, it is shared by every TouchInputDevice instance and is not
    /// reset when a new device is created.
    /// </summary>
    private static int ShowHelpText = 0;

    private PawnFacade _localPlayer;

    private Joystick _moveJoystick;
    private Joystick _primaryJoystick;
    private Joystick _secondaryJoystick;

    private ChargeIndicator _primaryCharge;
    private ChargeIndicator _secondaryCharge;

    private bool _firePrimaryPressed;
    private bool _fireSecondaryPressed;
    private bool _dodgePressed;
    private bool _perkPressed;

    /// <summary>
    /// Set once the fire stick has been dragged outside its deadzone during the current hold, and
    /// cleared on release. It marks the hold as strafing and lets a return into the deadzone cancel
    /// the shot.
    /// </summary>
    private bool _primaryLeftDeadzone;
    private bool _secondaryLeftDeadzone;
    /// <summary>
    /// Deadzone states saved at the end of ProcessLocalPlayerAngle, so the next CalculateAngle can
    /// detect a move into the deadzone since the previous frame.
    /// </summary>
    private bool _primaryPrevInDeadzone;
    private bool _secondaryPrevInDeadzone;

    /// <summary>
    /// Shared by both fire sticks, so whichever stick last raised ValueChanged supplies the value
    /// used for the aim angle.
    /// </summary>
    private Vector3 _fireJoystickValue;
    private float _lastFireAngle;
    private AutoAimSettings _autoAimSettings;

    /// <summary>
    /// Set by a quick double press on the move stick, and used up by the first ProcessPawnInput
    /// that sees a directional input.
    /// </summary>
    private bool _dodgeEligible;
    private float _moveInputTime;

    /// <summary>
    /// Only activates the given objects and skips null ones; joystick wiring waits for Initialize,
    /// which uses the injected members.
    /// </summary>
    public TouchInputDevice(GameObject virtualController, GameObject mobileHud)
    {
      if (virtualController != null)
      {
        virtualController.SetActive(true);
      }

      if (mobileHud != null)
      {
        mobileHud.SetActive(true);
      }
    }
    public void Initialize()
    {
      _moveJoystick = TouchHUD.MoveStick;
      _primaryJoystick = TouchHUD.PrimaryStick;
      _secondaryJoystick = TouchHUD.SecondaryStick;

      _primaryCharge = TouchHUD.PrimaryCharge;
      _secondaryCharge = TouchHUD.SecondaryCharge;

      // A missing move stick is only logged here, but ProcessPawnInput, ProcessLocalPlayerAngle
      // and ShowDeviceUI read _moveJoystick directly, so it must exist before input is processed.
      if (_moveJoystick != null)
      {
        _moveJoystick.InputTouchDown += OnMoveJoystickPress;
        _moveJoystick.SetDeadzone(InputDeviceSettings.JoystickMovementDeadzone);
        _moveJoystick.UpdateTitle(MoveText);
      }
      else
      {
        Logger.LogError("Left joystick is invalid!");
      }

      if (_primaryJoystick != null)
      {
        _primaryJoystick.InputTouchDown += OnPrimaryJoystickPress;
        _primaryJoystick.ValueChanged += OnPrimaryJoystickChanged;
        _primaryJoystick.InputTouchUp += OnPrimaryJoystickReleased;
        _primaryJoystick.SetDeadzone(InputDeviceSettings.JoystickPrimaryFireDeadzone);
        _primaryJoystick.UpdateTitle(AimText);
      }
      else
      {
        Logger.LogError("Right joystick is invalid!");
      }

      // The secondary stick is optional: when it is absent nothing is logged, and it never gets a
      // title.
      if (_secondaryJoystick != null)
      {
        _secondaryJoystick.InputTouchDown += OnSecondaryFireJoystickPress;
        _secondaryJoystick.ValueChanged += OnSecondaryFireJoystickChanged;
        _secondaryJoystick.InputTouchUp += OnSecondaryFireJoystickReleased;
        _secondaryJoystick.SetDeadzone(InputDeviceSettings.JoystickSecondaryFireDeadzone);
      }

      if (TouchInputService == null)
      {
        Logger.LogError("Input service not found!");
      }

      if (AdpativeControllerSignal is not null)
      {
        // The stored adaptive setting is applied once before subscribing, so the sticks match the
        // saved preference without waiting for a change event.
        OnAdaptiveControllerChanged(UserSettingsData.ControllerSetttings.AdaptiveJoystick);
        AdpativeControllerSignal.Event += OnAdaptiveControllerChanged;
      }
      else
      {
        Logger.LogError($"{nameof(AdpativeControllerSignal)} is not injected!");
      }

      if (TouchHUD != null)
      {
        TouchHUD.PerkPressed += OnPerkPressed;

        TouchHUD.DodgePressed += OnDodgePressed;
      }

      LocalPawnCreatedSignal?.Register(OnLocalPawnCreated);
      WeaponCooldownChangedSignal.Register(OnWeaponCooldownChanged);

      // All four auto-aim features are enabled, and CalculateAngle passes these settings to
      // AutoAimEngine on every call.
      _autoAimSettings = new AutoAimSettings
      {
        UseSpawnAim = true,
        UseAutoAim = true,
        UseAutoTurn = true,
        UseAutoCenter = true
      };

    }

    /// <summary>
    /// Removes the handlers added by Initialize and OnLocalPawnCreated, using the same null checks
    /// that guarded the subscriptions.
    /// </summary>
    public void Dispose()
    {
      if (_localPlayer != null)
      {
        _localPlayer.PawnSpawned -= OnLocalPlayerSpawned;
      }

      if (_moveJoystick != null)
      {
        _moveJoystick.InputTouchDown -= OnMoveJoystickPress;
      }

      if (_primaryJoystick != null)
      {
        _primaryJoystick.InputTouchDown -= OnPrimaryJoystickPress;
        _primaryJoystick.ValueChanged -= OnPrimaryJoystickChanged;
        _primaryJoystick.InputTouchUp -= OnPrimaryJoystickReleased;
      }

      if (_secondaryJoystick != null)
      {
        _secondaryJoystick.InputTouchDown -= OnSecondaryFireJoystickPress;
        _secondaryJoystick.ValueChanged -= OnSecondaryFireJoystickChanged;
        _secondaryJoystick.InputTouchUp -= OnSecondaryFireJoystickReleased;
      }

      if (AdpativeControllerSignal != null)
      {
        AdpativeControllerSignal.Event -= OnAdaptiveControllerChanged;
      }

      if (TouchHUD != null)
      {
        TouchHUD.PerkPressed -= OnPerkPressed;

        TouchHUD.DodgePressed -= OnDodgePressed;
      }

      LocalPawnCreatedSignal?.UnRegister(OnLocalPawnCreated);
      WeaponCooldownChangedSignal?.UnRegister(OnWeaponCooldownChanged);
    }

    public void ProcessPawnInput(bool canControlPawn, ref PlayerInputState state)
    {
      bool joystickInUse = _moveJoystick.InUse;
      Vector2 leftJoystick = _moveJoystick.Value;
      // Every action is gated by canControlPawn, so without control all buttons and directions
      // read as released. The dodge and perk flags are still cleared at the end.
      bool fireP = canControlPawn && _firePrimaryPressed;
      bool fireS = canControlPawn && _fireSecondaryPressed;
      bool dodge = canControlPawn && _dodgePressed;
      bool perk = canControlPawn && _perkPressed;

      // Horizontal moves use the movement deadzone and vertical moves use the jetpack deadzone.
      // For example, with a movement deadzone of 0.2, a stick x of -0.5 sets moveLeft, while an x
      // of 0.1 sets neither side.
      bool moveLeft = canControlPawn && joystickInUse && leftJoystick.x < -InputDeviceSettings.JoystickMovementDeadzone;
      bool moveUp = canControlPawn && joystickInUse && leftJoystick.y > InputDeviceSettings.JoystickJetpackDeadzone;
      bool moveRight = canControlPawn && joystickInUse && leftJoystick.x > InputDeviceSettings.JoystickMovementDeadzone;
      bool moveDown = canControlPawn && joystickInUse && leftJoystick.y < -InputDeviceSettings.JoystickJetpackDeadzone;

      // A shot is cancelled when its fire stick left the deadzone during this hold and is now back
      // inside it.
      bool fireCancel = (fireP && IsCancelled(_primaryJoystick, _primaryLeftDeadzone)) || (fireS && IsCancelled(_secondaryJoystick, _secondaryLeftDeadzone));

      // A double press on the move stick becomes a single dodge as soon as the stick passes a
      // deadzone in any direction. Clearing the flag means one double press yields one dodge.
      if (_dodgeEligible)
      {
        if (moveRight || moveUp || moveDown || moveLeft) // Keep this as immediate proximity
        {
          _dodgeEligible = false;
          dodge = true;
        }
      }

      // Aiming gets fire flags with cancelled sticks filtered out, while weapon switch and firing
      // get the raw flags plus fireCancel. TickAngle applies the angle last stored by
      // ProcessLocalPlayerAngle or ShowDeviceUI.
      FireEngine.TickMovement(_localPlayer, ref state, moveLeft, moveUp, moveRight, moveDown);
      FireEngine.TickAiming(_localPlayer, ref state, fireP && !IsCancelled(_primaryJoystick, _primaryLeftDeadzone), fireS && !IsCancelled(_secondaryJoystick, _secondaryLeftDeadzone), fireCancel);
      FireEngine.TickWeaponSwitch(_localPlayer, ref state, fireP, fireS);
      FireEngine.TickFiring(_localPlayer, ref state, fireP, fireS, dodge, fireCancel, false);
      FireEngine.TickSpecialCommands(_localPlayer, ref state, dodge, perk);
      FireEngine.TickAngle(ref state, _lastFireAngle);

      // Dodge and perk are one-shot flags: HUD presses set them and this call clears them, so each
      // press reaches a single tick.
      _dodgePressed = false;
      _perkPressed = false;
    }

    /// <summary>
    /// Must run each frame to keep both the stored angle and the saved deadzone states current.
    /// </summary>
    public float ProcessLocalPlayerAngle(bool canControlPawn)
    {
      bool joystickInUse = _moveJoystick.InUse;
      Vector2 leftJoystick = _moveJoystick.Value;

      // Gather Movement Input
      bool moveLeft = canControlPawn && joystickInUse && leftJoystick.x < -InputDeviceSettings.JoystickMovementDeadzone;
      bool moveRight = canControlPawn && joystickInUse && leftJoystick.x > InputDeviceSettings.JoystickMovementDeadzone;

      _lastFireAngle = CalculateAngle(moveLeft, moveRight);

      // These states are saved after CalculateAngle, so that call compared against the previous
      // frame's values.
      _primaryPrevInDeadzone = _primaryJoystick.InDeadZone();
      _secondaryPrevInDeadzone = _secondaryJoystick != null && _secondaryJoystick.InDeadZone();

      return _lastFireAngle;
    }

    public void ProcessNonPawnInput() {
    }

    /// <summary>
    /// Showing the UI copies the pawn's current angle into the stored angle, so aiming resumes from
    /// where the pawn faces.
    /// </summary>
    public void ShowDeviceUI(bool visible)
    {
      _moveJoystick.SetActive(visible);
      _primaryJoystick.SetActive(visible);
      TouchHUD.SetActive(visible);

      if (visible && _localPlayer != null)
      {
        _lastFireAngle = _localPlayer.Angle;
      }
    }

    /// <summary>
    /// Returns the last angle when there is no pawn or when no rule applies. Auto-aim takes
    /// priority when AutoAimEngine reports it. Otherwise, only while a fire stick has left its
    /// deadzone and that fire button is held, the stick's direction sets the angle, with primary
    /// checked before secondary.
    /// </summary>
    private float CalculateAngle(bool moveLeft, bool moveRight)
    {
      float angle = _lastFireAngle;

      if (_localPlayer == null)
      {
        return angle;
      }

      bool isStrafing = _primaryLeftDeadzone || _secondaryLeftDeadzone;

      AutoAimEngine.TickAutoAim(_autoAimSettings, _localPlayer, isStrafing, moveLeft, moveRight, out bool useAutoAim, out float autoAimAngle);

      if (useAutoAim)
      {
        angle = autoAimAngle;
      }
      else if (isStrafing)
      {
        // SPECIAL CIRCUMSTANCE: User will only be able to rely on
        // controller orientation while holding fire
        if (_firePrimaryPressed)
        {
          angle = GetJoystickAngle(_fireJoystickValue);
          bool primaryInDeadzone = _primaryJoystick.InDeadZone();
          // Vibrates once, on the frame the held stick re-enters the deadzone, which is when the
          // shot becomes cancelled.
          if (primaryInDeadzone && !_primaryPrevInDeadzone)
          {
            ThirdPartyServices.Vibrate(MoreMountains.NiceVibrations.HapticTypes.LightImpact);
          }
        }
        else if (_fireSecondaryPressed)
        {
          angle = GetJoystickAngle(_fireJoystickValue);
          bool secondaryInDeadzone = _secondaryJoystick.InDeadZone();
          if (secondaryInDeadzone && !_secondaryPrevInDeadzone)
          {
            ThirdPartyServices.Vibrate(MoreMountains.NiceVibrations.HapticTypes.LightImpact);
          }
        }
      }

      return angle;
    }

    /// <summary>
    /// Measures the angle from straight up to the stick direction; the Vector3 converts to Vector2,
    /// dropping z.
    /// </summary>
    private static float GetJoystickAngle(Vector3 joystickValue)
    {
      return MathUtility.GetAngle(Vector2.up, joystickValue);
    }

    /// <summary>
    /// A stick that never left its deadzone during the hold is not cancelled, so a tap without a
    /// drag still fires.
    /// </summary>
    private static bool IsCancelled(Joystick joystick, bool leftDeadzone)
    {
      bool inDeadzone = joystick.InDeadZone();
      return inDeadzone && leftDeadzone;
    }

    /// <summary>
    /// Stores the pawn used by every tick and angle calculation, and listens for its spawn event to
    /// show the helper titles.
    /// </summary>
    private void OnLocalPawnCreated(PawnFacade pawnFacade)
    {
      _localPlayer = pawnFacade;

      if (_localPlayer != null)
      {
        _localPlayer.PawnSpawned += OnLocalPlayerSpawned;
      }
    }

    private void OnMoveJoystickPress()
    {
      // Two presses closer together than DodgeInterval mark a dodge. For example, with a 0.3 s
      // interval, presses at 10.0 s and 10.2 s set the flag, while presses at 10.0 s and 10.5 s
      // clear it.
      if (Time.time < _moveInputTime + InputDeviceSettings.DodgeInterval)
      {
        _dodgeEligible = true;
      }
      else
      {
        _dodgeEligible = false;
      }

      _moveInputTime = Time.time;

      // Using either stick hides both helper titles.
      _moveJoystick.HideTitle(true);
      _primaryJoystick.HideTitle(true);
    }

    private void OnPrimaryJoystickPress()
    {
      _firePrimaryPressed = true;

      if (_moveJoystick != null && _primaryJoystick != null)
      {
        _moveJoystick.HideTitle(true);
        _primaryJoystick.HideTitle(true);
      }
      else
      {
        Logger.LogError("Move/Fire joystick(s) null");
      }

      _primaryCharge.SetPressed(true);
    }

    private void OnPrimaryJoystickChanged(Vector3 joystickValue)
    {
      _fireJoystickValue = joystickValue;

      bool primaryInDeadzone = _primaryJoystick.InDeadZone();
      // The OR assignment keeps the flag set after the stick returns to the deadzone, until
      // release clears it.
      _primaryLeftDeadzone |= !primaryInDeadzone;
    }

    private void OnPrimaryJoystickReleased()
    {
      // Resetting the hold state on release lets the next press start uncancelled.
      _firePrimaryPressed = false;
      _primaryLeftDeadzone = false;
      _primaryCharge.SetPressed(false);
    }

    private void OnSecondaryFireJoystickPress()
    {
      _fireSecondaryPressed = true;
      _secondaryCharge.SetPressed(true);
    }

    private void OnSecondaryFireJoystickChanged(Vector3 joystickValue)
    {
      _fireJoystickValue = joystickValue;

      bool secondaryInDeadzone = _secondaryJoystick.InDeadZone();
      _secondaryLeftDeadzone |= !secondaryInDeadzone;
    }

    private void OnSecondaryFireJoystickReleased()
    {
      _fireSecondaryPressed = false;
      _secondaryLeftDeadzone = false;
      _secondaryCharge.SetPressed(false);
    }

    /// <summary>
    /// Only secondary cooldown updates are handled, and the backing shows only when fill is exactly
    /// 1.
    /// </summary>
    private void OnWeaponCooldownChanged(bool primary, float fill)
    {
      if (!primary && _secondaryJoystick != null)
      {
        _secondaryJoystick.ToggleBacking(fill == 1f);
      }
    }

    private void OnLocalPlayerDespawned()
    {
      OnPrimaryJoystickReleased();

      _moveJoystick.HideTitle(false);
      _primaryJoystick.HideTitle(false);
    }

    /// <summary>
    /// The adaptive flag is applied to the primary and move sticks; the secondary stick is left
    /// unchanged.
    /// </summary>
    private void OnAdaptiveControllerChanged(bool adaptive)
    {
      _primaryJoystick.FixedControl(adaptive);
      _moveJoystick.FixedControl(adaptive);
    }

    private void OnLocalPlayerSpawned(bool isGhosted)
    {
      // Titles show only when no first-time flow is active (a null FtueService counts as
      // inactive), the spawn is not ghosted, and fewer than three have been shown. The counter
      // still advances when a finger is down and the tween is skipped.
      if (FtueService?.IsActive != true && !isGhosted  && ShowHelpText < MaxHelpShowTimes)
      {
        ShowHelpText++;

        if (!TouchInputService.IsTouching)
        {
          _moveJoystick.TweenTitle();
          _primaryJoystick.TweenTitle();
        }
      }
    }

    private void OnDodgePressed() => _dodgePressed = true;
    private void OnPerkPressed() => _perkPressed = true;
  }
}
