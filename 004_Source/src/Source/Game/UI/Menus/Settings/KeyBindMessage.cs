/*
 * Popup that reports the outcome of a key rebind. ShowMessage picks the error image when the key
 * was taken from another action and the confirm image otherwise. It then writes the message and
 * shows the key either as text or as a mouse icon. Last, it fires the animator's Open trigger to
 * show the popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Settings
{
  public sealed class KeyBindMessage : SYBEVAN.SYBEVANBehaviour
  {
    /// <summary>
    /// Hashed once, so each ShowMessage call sets the trigger without hashing the string again.
    /// </summary>
    private static readonly int OpenHash = Animator.StringToHash("Open");
    
    [SerializeField]
    private TextMeshProUGUI _errorImage;

    [SerializeField]
    private Image _confirmImage;

    [SerializeField]
    private TextMeshProUGUI _messageText;

    [SerializeField]
    private Image _mouseButton;

    [SerializeField]
    private SpriteAtlas _uiMain;

    [SerializeField]
    private Animator _animator;

    protected override void Awake()
    {
      base.Awake();
    }

    internal void ShowMessage(bool maped, string actionName, Source.Game.InputDevices.Key newKey, string oldAction = "")
    {
      _errorImage.enabled = maped;
      _confirmImage.enabled = !maped;

      // Keyboard keys come before Mouse0 in KeyCode, so any key below it that isn't the scroll
      // wheel is named in the text, e.g. W gives "FIRE has been bound to 'W'". Mouse buttons and
      // the scroll wheel get an icon instead.
      if (newKey.Button < KeyCode.Mouse0 && !newKey.MouseScrollWheel)
      {
        if (!maped)
          _messageText.text = string.Format("{0} has been bound to '{1}'", actionName, newKey.Button);
        else
          _messageText.text = string.Format("{0} is no longer bound to '{1}'", oldAction, newKey.Button);

        _mouseButton.enabled = false;
      }
      else
      {
        if (!maped)
          _messageText.text = string.Format("{0} has been bound to", actionName);
        else
          _messageText.text = string.Format("{0} is no longer bound to", oldAction);

        _mouseButton.enabled = true;

        if (newKey.Button >= KeyCode.Mouse0 && newKey.Button <= KeyCode.Mouse6)
        {
          _mouseButton.sprite = UISpriteHelper.GetMouseButtonIcon(_uiMain, newKey.Button);
        }
        else if (newKey.MouseScrollWheel)
        {
          _mouseButton.sprite = UISpriteHelper.GetMouseAxisIcon(_uiMain, newKey.MouseScrollUpDirection);
        }
        else
        {
          _mouseButton.sprite = UISpriteHelper.GetMouseAxisIcon(_uiMain, newKey.MouseScrollUpDirection);
        }
      }

      _animator.SetTrigger(OpenHash);
    }
  }
}
