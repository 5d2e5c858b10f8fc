/*
 * Controls tab of the settings menu, covering mobile joystick options, a gamepad layout panel,
 * eight rebindable desktop keys and mouse sensitivity. Initialize loads every widget from the
 * user's ControllerSetttings and subscribes to their events. DelayedInitialize broadcasts the
 * joystick settings and creates the rebind prompt and message. A rebind runs from a binder's
 * EditKey through BindDesktopKey, the prompt's callback, RemapKeys and UpdateKeyBinder, which
 * refreshes the binders and fires KeyBindingChangedSignal. Every change is written straight into
 * the shared UserSettingsData.
 */
using Source.Core.Audio;
using Source.Game.InputDevices;
using SYBEVAN.DependencyInjection;
using Source.Game.UI.Menus.CustomGames;
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Source.Game.UI.Menus.Settings
{
  public sealed class SettingsControlsView : SYBEVAN.SYBEVANBehaviour, IInitialize, IDelayedInitialize, IDisposable
  { 
    /// <summary>
    /// Index 0 is FIXED and 1 is ADAPTIVE, matching how Initialize turns AdaptiveJoystick into a
    /// start index and how OnVirtualJoystickOption turns the choice back.
    /// </summary>
    private static readonly List<string> VirtualJoystickOptions = new List<string>()
     {
       "FIXED"
     , "ADAPTIVE"
    };
    
    /// <summary>
    /// Index 1 means right-handed, the same mapping to RightHandedJoystick that Initialize and
    /// OnJoystickLayoutOption use.
    /// </summary>
    private static readonly List<string> VirtualJoystickLayoutOptions = new List<string>()
     {
       "LEFT HANDED"
     , "RIGHT HANDED"
    };
    
    private const float ApplicationMin = 0f;
    private const float ApplicationMax = 100f;
    
    private const float HardwareMin = 0f;
    private const float HardwareMax = 20f;
    
    private UserSettingsData _userSettingsData;
    private KeyActionComparer _keyActionComparer;
    
    [Header("Mobile")]
    [SerializeField]
    private IteratingListView _virtualJoystickOption;
    [SerializeField]
    private IteratingListView _virtualJoystickLayout;
    [SerializeField]
    private IteratingListView _hapticsOption;
    
    [Header("Controller")]
    [SerializeField]
    private GameObject _controllerDisplayHeader;
    [SerializeField]
    private GameObject _controllerLayout;
    
    [Header("Desktop")]
    [SerializeField]
    private KeyBinder _moveUp;
    [SerializeField]
    private KeyBinder _moveLeft;
    [SerializeField]
    private KeyBinder _moveRight;
    [SerializeField]
    private KeyBinder _moveDown;
    [SerializeField]
    private KeyBinder _usePerk;
    [SerializeField]
    private KeyBinder _fire;
    [SerializeField]
    private KeyBinder _fireSecondary;
    [SerializeField]
    private KeyBinder _dodge;
    
    [SerializeField]
    private DescriptiveSlider _mouseXSensitivity;

    [Header("Other")]
    [SerializeField]
    private KeyBinderPrompt _bindPromptPrefab;
    [SerializeField]
    private KeyBindMessage _bindMessagePrefab;

    /// <summary>
    /// Instances created by GeneratePrompts from the prefabs above. BindDesktopKey and its callback
    /// use them, so the prompts must be generated before any rebind starts.
    /// </summary>
    private KeyBinderPrompt _bindPrompt;
    private KeyBindMessage _bindMessage;
    private UIRootController _uiRootController;
    /// <summary>
    /// Remembered by GeneratePrompts, so a later Initialize builds the prompts under the same
    /// parent.
    /// </summary>
    private Transform _promptParents;

    private AdaptiveControllerSignal _adaptiveControllerSignal;
    private VirtualJoystickLayoutSignal _virtualJoystickLayoutSignal;
  
    private MouseSensitivityChangedSignal _mouseSensitivityChangedSignal;

    private Source.Game.InputDevices.GamepadInput _controllerInput;

    [SerializeField]
    private AudioEvent _selectAudioEvent;

    [Inject]
    private UserSettingsData UserSettingsData
    {
      set { _userSettingsData = value; }
    }

    /// <summary>
    /// Delay-injected members may still be null, which is why their uses here are null-checked.
    /// </summary>
    [DelayInject]
    private IAudioService AudioService
    {
      get;
      set;
    }

    [Inject]
    private MouseCursor MouseCursor
    {
      get;
      set;
    }

    [Inject]
    private Source.Game.InputDevices.GamepadInput ControllerInput
    {
      set { _controllerInput = value; }
    }

    [DelayInject]
    private KeyBindingChangedSignal KeyBindingChangedSignal
    {
      get;
      set;
    }

    /// <summary>
    /// Used without a null check, so it must be injected before a rebind starts.
    /// </summary>
    [Inject]
    private KeyBindPromptActiveSignal KeyBinderPromptActive
    {
      get;
      set;
    }

    [DelayInject]
    private AdaptiveControllerSignal AdaptiveControllerSignal
    {
      set { _adaptiveControllerSignal = value; }
    }

    [DelayInject]
    private VirtualJoystickLayoutSignal VirtualJoystickLayoutSignal
    {
      set { _virtualJoystickLayoutSignal = value; }
    }
    
    [DelayInject]
    private UIRootController UIRootController
    {
      set { _uiRootController = value; }
    }
    
    [DelayInject]
    private MouseSensitivityChangedSignal MouseSensitivityChangedSignal
    {
      set { _mouseSensitivityChangedSignal = value; }
    }
    
    public void Initialize()
    {
      _keyActionComparer = new KeyActionComparer();

      _controllerInput.GamepadConnected += OnGamepadConnected;
  
      ControlsSettingData controlsData = _userSettingsData.ControllerSetttings;
      
      // A true AdaptiveJoystick starts the list on index 1, ADAPTIVE; false starts it on index 0,
      // FIXED.
      _virtualJoystickOption.Init(OnVirtualJoystickOption, (controlsData.AdaptiveJoystick) ? 1 : 0, VirtualJoystickOptions);
      _virtualJoystickLayout.Init(OnJoystickLayoutOption, (controlsData.RightHandedJoystick) ? 1 : 0, VirtualJoystickLayoutOptions);
      _hapticsOption.gameObject.SetActive(false);

      // The controller panel matches the connection state here, and OnGamepadConnected keeps it in
      // step afterwards.
      _controllerDisplayHeader.SetActive(_controllerInput.IsConnected);
      _controllerLayout.SetActive(_controllerInput.IsConnected);

      // Each binder shows its stored key and routes its EditKey event to the handler that names
      // its action.
      _moveUp.ConfigureKey(controlsData.DesktopButtons.MoveUp);
      _moveUp.EditKey += OnEditMoveUp;

      _moveLeft.ConfigureKey(controlsData.DesktopButtons.MoveLeft);
      _moveLeft.EditKey += OnEditMoveLeft;

      _moveRight.ConfigureKey(controlsData.DesktopButtons.MoveRight);
      _moveRight.EditKey += OnEditMoveRight;

      _moveDown.ConfigureKey(controlsData.DesktopButtons.MoveDown);
      _moveDown.EditKey += OnEditMoveDown;

      _usePerk.ConfigureKey(controlsData.DesktopButtons.UsePerk);
      _usePerk.EditKey += OnEditPerk;

      _fire.ConfigureKey(controlsData.DesktopButtons.Fire);
      _fire.EditKey += OnEditFire;

      _fireSecondary.ConfigureKey(controlsData.DesktopButtons.FireSecondary);
      _fireSecondary.EditKey += OnEditFireSecondary;

      _dodge.ConfigureKey(controlsData.DesktopButtons.Dodge);
      _dodge.EditKey += OnEditDodge;
      
      float mouseSensitivityValue = _userSettingsData.ControllerSetttings.MouseSensitivity;
      // The slider runs from 1 to ApplicationMax, 100, and gets the stored sensitivity before
      // ValueChanged is subscribed.
      _mouseXSensitivity.SetMinMax(1, ApplicationMax);
      _mouseXSensitivity.Value = mouseSensitivityValue;
      _mouseXSensitivity.ValueChanged += MouseSensitivity;

      // This is only set once GeneratePrompts has run, so a repeated Initialize rebuilds the
      // prompts under the same parent.
      if (_promptParents != null)
      {
        GeneratePrompts(_promptParents);
      }
    }

    public void DelayedInitialize()
    {
      ControlsSettingData controlsData = _userSettingsData.ControllerSetttings;

      // Fires the stored joystick settings so listeners start in step with them, then builds the
      // prompts under the UI root's Root2d.
      _adaptiveControllerSignal?.Fire(controlsData.AdaptiveJoystick);
      _virtualJoystickLayoutSignal?.Fire(controlsData.RightHandedJoystick);
      if (_uiRootController != null)
      {
        GeneratePrompts(_uiRootController.Root2d);
      }
    }
    
    public void Dispose()
    {
      // Runs the behaviour's OnDestroy first, then removes each handler Initialize added, using
      // the same method groups so the removals match, and drops the held references.
      OnDestroy();
      _controllerInput.GamepadConnected -= OnGamepadConnected;
      
      _moveUp.EditKey -= OnEditMoveUp;
      _moveLeft.EditKey -= OnEditMoveLeft;
      _moveRight.EditKey -= OnEditMoveRight;
      _moveDown.EditKey -= OnEditMoveDown;
      _usePerk.EditKey -= OnEditPerk;
      _fire.EditKey -= OnEditFire;
      _fireSecondary.EditKey -= OnEditFireSecondary;
      _dodge.EditKey -= OnEditDodge;

      _mouseXSensitivity.ValueChanged -= MouseSensitivity;

      _keyActionComparer = null;
      _controllerInput = null;
      _promptParents = null;
      _bindPrompt = null;
      _bindMessage = null;
      
      _adaptiveControllerSignal = null;
      _virtualJoystickLayoutSignal = null;
      _mouseSensitivityChangedSignal = null;
    }
    
    /// <summary>
    /// Frees the new key from every other action. Each entry whose key equals it and that belongs
    /// to a different action gets its Button set to KeyCode.None and its binder refreshed. The key
    /// is then stored for actionName, and the displaced action's name is returned: the last one if
    /// there are several, or an empty string if none. E.g. with MOVE UP on W, binding W to FIRE
    /// clears MOVE UP and returns "MOVE UP"; binding W to MOVE UP again returns an empty string.
    /// </summary>
    private string RemapKeys(Source.Game.InputDevices.Key key, string actionName)
    {
      DesktopButtons desktopButtons = _userSettingsData.ControllerSetttings.DesktopButtons;
      // Kept as a list of pairs so that actions sharing an equal key each keep their own entry.
      var buttonData = new List<KeyValuePair<Source.Game.InputDevices.Key, string>>()
      {
          new KeyValuePair<Source.Game.InputDevices.Key, string>(desktopButtons.Dodge, "BOOST"),
          new KeyValuePair<Source.Game.InputDevices.Key, string>(desktopButtons.Fire, "FIRE"),
          new KeyValuePair<Source.Game.InputDevices.Key, string>(desktopButtons.FireSecondary, "FIRE SECONDARY"),
          new KeyValuePair<Source.Game.InputDevices.Key, string>(desktopButtons.MoveLeft, "MOVE LEFT"),
          new KeyValuePair<Source.Game.InputDevices.Key, string>(desktopButtons.MoveRight, "MOVE RIGHT"),
          new KeyValuePair<Source.Game.InputDevices.Key, string>(desktopButtons.MoveUp, "MOVE UP"),
          new KeyValuePair<Source.Game.InputDevices.Key, string>(desktopButtons.MoveDown, "MOVE DOWN"),
          new KeyValuePair<Source.Game.InputDevices.Key, string>(desktopButtons.UsePerk, "USE ULTIMATE")
      };

      string oldActionMapped = String.Empty;
      foreach (KeyValuePair<Source.Game.InputDevices.Key, string> data in buttonData)
      {
        if (data.Key.Equals(key) && data.Value != actionName)
        {
          // Assigning through data.Key compiles only because Key is a reference type, so this
          // clears the Key object taken from DesktopButtons.
          data.Key.Button = KeyCode.None;
          oldActionMapped = data.Value;

          UpdateKeyBinder(oldActionMapped, data.Key);
        }
      }

      // Stored after the loop, once every other action holding the key has been cleared.
      _userSettingsData.ControllerSetttings.DesktopButtons.SetKey(actionName, key);

      return oldActionMapped;
    }

    /// <summary>
    /// Opens the rebind prompt for actionName. It signals that the prompt is active, listens for
    /// cancel, and passes a callback that ends the prompt state, remaps, shows the result message
    /// and refreshes this action's binder. The select sound plays once listening has started.
    /// </summary>
    private void BindDesktopKey(string actionName)
    {
      KeyBinderPromptActive.Fire(true);

      _bindPrompt.KeybindPromptCanceledEvent += OnKeybindPromptCanceled;
      _bindPrompt.ListenForInput(actionName, newKey =>
      {
        KeyBinderPromptActive.Fire(false);
        string mappedAction = RemapKeys(newKey, actionName);
        // A non-empty name means the key was taken from another action, which switches the message
        // to its error form.
        bool mapped = string.IsNullOrEmpty(mappedAction) == false;

        _bindMessage.ShowMessage(mapped, actionName, newKey, mappedAction);
        UpdateKeyBinder(actionName, newKey);
      });
      
      if (AudioService != null)
        AudioService.Play(_selectAudioEvent, null);
    }

    /// <summary>
    /// Clears the active-prompt state and unsubscribes itself, so it runs once for each
    /// subscription.
    /// </summary>
    private void OnKeybindPromptCanceled()
    {
      KeyBinderPromptActive.Fire(false);
      _bindPrompt.KeybindPromptCanceledEvent -= OnKeybindPromptCanceled;
    }
    
    /// <summary>
    /// Routes an action name to its binder. The names must match those used by RemapKeys and the
    /// edit handlers, with BOOST going to _dodge and USE ULTIMATE to _usePerk. An unknown name logs
    /// an error, but KeyBindingChangedSignal still fires.
    /// </summary>
    private void UpdateKeyBinder(string actionName, Source.Game.InputDevices.Key key)
    {
      if (actionName == "MOVE UP")
      {
        _moveUp.ConfigureKey(key);
      }
      else if (actionName == "MOVE LEFT")
      {
        _moveLeft.ConfigureKey(key);
      }
      else if (actionName == "MOVE RIGHT")
      {
        _moveRight.ConfigureKey(key);
      }
      else if (actionName == "MOVE DOWN")
      {
        _moveDown.ConfigureKey(key);
      }
      else if (actionName == "BOOST")
      {
        _dodge.ConfigureKey(key);
      }
      else if (actionName == "FIRE")
      {
        _fire.ConfigureKey(key);
      }
      else if (actionName == "FIRE SECONDARY")
      {
        _fireSecondary.ConfigureKey(key);
      }
      else if (actionName == "USE ULTIMATE")
      {
        _usePerk.ConfigureKey(key);
      }
      else
      {
        LogError("Unable to find key binder for {0}!", actionName);
      }
      
      KeyBindingChangedSignal?.Fire(actionName, key);
    }

    /// <summary>
    /// Each call instantiates a new prompt and message positioned relative to parent and replaces
    /// the references held here.
    /// </summary>
    internal void GeneratePrompts(Transform parent)
    {
      _promptParents = parent;
      _bindPrompt = Instantiate(_bindPromptPrefab, _promptParents, false);
      
      _bindMessage = Instantiate(_bindMessagePrefab, _promptParents, false);
    }

    #region Mobile
    /// <summary>
    /// Option 1 is ADAPTIVE. The choice is saved to the settings and, when the signal is set,
    /// broadcast on the adaptive signal.
    /// </summary>
    private void OnVirtualJoystickOption(int option)
    {
      _userSettingsData.ControllerSetttings.AdaptiveJoystick = (option == 1) ? true : false;

      if (_adaptiveControllerSignal != null)
        _adaptiveControllerSignal.Fire(_userSettingsData.ControllerSetttings.AdaptiveJoystick);

      if (AudioService != null)
        AudioService.Play(_selectAudioEvent, null);
    }

    /// <summary>
    /// Option 1 is RIGHT HANDED. The choice is saved and, when the signal is set, broadcast on the
    /// layout signal.
    /// </summary>
    private void OnJoystickLayoutOption(int option)
    {
      _userSettingsData.ControllerSetttings.RightHandedJoystick = (option == 1) ? true : false;

      if (_virtualJoystickLayoutSignal != null)
        _virtualJoystickLayoutSignal.Fire(_userSettingsData.ControllerSetttings.RightHandedJoystick);

      if (AudioService != null)
        AudioService.Play(_selectAudioEvent, null);
    }

    /// <summary>
    /// Option 1 turns haptics on. The choice is only saved; no signal is fired.
    /// </summary>
    private void OnHapticsOption(int option)
    {
      _userSettingsData.ControllerSetttings.Haptics = (option == 1) ? true : false;

      if (AudioService != null)
        AudioService.Play(_selectAudioEvent, null);
    }
    #endregion

    #region Desktop
    private void OnEditMoveUp()
    {
      BindDesktopKey("MOVE UP");
    }

    private void OnEditMoveLeft()
    {
      BindDesktopKey("MOVE LEFT");
    }

    private void OnEditMoveRight()
    {
      BindDesktopKey("MOVE RIGHT");
    }

    private void OnEditMoveDown()
    {
      BindDesktopKey("MOVE DOWN");
    }

    private void OnEditPerk()
    {
      BindDesktopKey("USE ULTIMATE");
    }

    private void OnEditFire()
    {
      BindDesktopKey("FIRE");
    }

    private void OnEditFireSecondary()
    {
      BindDesktopKey("FIRE SECONDARY");
    }

    private void OnEditDodge()
    {
      BindDesktopKey("BOOST");
    }
    #endregion

    #region Controller
    /// <summary>
    /// Shows or hides the controller header and layout as a gamepad connects or disconnects.
    /// </summary>
    private void OnGamepadConnected(bool connected)
    {
      _controllerDisplayHeader.SetActive(connected);
      _controllerLayout.SetActive(connected);
    }
    #endregion

    #region Hardware
    /// <summary>
    /// Saves the slider value as the mouse sensitivity and forwards it with 0.0 as the signal's
    /// second argument.
    /// </summary>
    private void MouseSensitivity(float value)
    {
      float sensitivity = value;
      _userSettingsData.ControllerSetttings.MouseSensitivity = sensitivity;
      _mouseSensitivityChangedSignal?.Fire(value, 0.0f);

    }
    #endregion
  }
}
