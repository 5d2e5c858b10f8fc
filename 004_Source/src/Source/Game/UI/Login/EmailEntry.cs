/*
 * Wraps a TMP input field for an email address, together with a checkmark image. The field's
 * select, deselect and value-changed callbacks are raised again as events that pass this entry
 * instead of the text, so one handler can serve several entries. Text and IsChecked read and write
 * through to the field and checkmark, and skip unassigned references.
 */
using SYBEVAN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Login
{
  public sealed class EmailEntry : SYBEVANBehaviour
  {
    public event EmailEntryPressedHandler EntrySelected;
    public event EmailEntryPressedHandler EntryDeselected;
    public event EmailEntryPressedHandler EntryChanged;

    [SerializeField] private TMP_InputField _entryButton;
    [SerializeField] private TMP_Text _emailText;
    [SerializeField] private Image _checkmark;
    
    public string Text
    {
      // Returns null when no input field is assigned; a write is then ignored.
      get => _entryButton?.text;
      set
      {
        if (_entryButton != null)
        {
          _entryButton.text = value;
        }
      }
    }

    public bool IsChecked
    {
      // Reads activeSelf, so a checkmark switched on under an inactive parent still counts as
      // checked.
      get => _checkmark != null && _checkmark.gameObject.activeSelf;
      set
      {
        if (_checkmark != null)
        {
          _checkmark.gameObject.SetActive(value);
        }
      }
    }


    protected override void Awake()
    {
      base.Awake();

      if (_entryButton != null)
      {
        _entryButton.onSelect.AddListener(OnEntrySelected);
        _entryButton.onDeselect.AddListener(OnEntryDeselected);
        _entryButton.onValueChanged.AddListener(OnEntryChanged);
      }
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      if (_entryButton != null)
      {
        _entryButton.onSelect.RemoveListener(OnEntrySelected);
        _entryButton.onDeselect.RemoveListener(OnEntryDeselected);
        _entryButton.onValueChanged.RemoveListener(OnEntryChanged);
      }
    }

    private void OnEntrySelected(string text)
    {
      EntrySelected?.Invoke(this);
    }

    /// <summary>
    /// Raised on every value change, and the field's text is dropped; handlers read Text from the
    /// entry.
    /// </summary>
    private void OnEntryChanged(string text)
    {
      EntryChanged?.Invoke(this);
    }

    private void OnEntryDeselected(string text)
    {
      EntryDeselected?.Invoke(this);
    }

    public delegate void EmailEntryPressedHandler(EmailEntry entry);
  }
}
