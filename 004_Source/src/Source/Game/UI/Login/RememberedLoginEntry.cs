/*
 * Row for one remembered login profile. It shows the profile's ID and raises EntryPressed or
 * XPressed, passing itself, when its main or X button is pressed.
 */
using Source.Game.UI.Menus.Settings;
using SYBEVAN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Login
{
  public sealed class RememberedLoginEntry : SYBEVANBehaviour
  {
    public delegate void LoginEntryPressedHandler(RememberedLoginEntry entry);

    public event LoginEntryPressedHandler EntryPressed;
    public event LoginEntryPressedHandler XPressed;

    [SerializeField] private PressedButton _entryButton;
    [SerializeField] private PressedButton _xButton;

    [SerializeField] private TMP_Text _emailText;

    public ProfileSettingsData Profile { get; private set; }

    protected override void Awake()
    {
      base.Awake();

      // Either button may be unassigned, so subscription is null-conditional.
      _entryButton?.onClick.AddListener(OnEntryPressed);
      _xButton?.onClick.AddListener(OnXPressed);
    }

    protected override void OnDestroy()
    {
      _entryButton?.onClick.RemoveListener(OnEntryPressed);
      _xButton?.onClick.RemoveListener(OnXPressed);
    }

    public void Populate(ProfileSettingsData profile)
    {
      // A null profile still replaces Profile but leaves the previous text on screen.
      Profile = profile;
      if (profile != null)
      {
        _emailText.text = profile.ID;
      }
    }

    private void OnEntryPressed()
    {
      // Nothing happens when no handler is attached.
      if (EntryPressed != null)
      {
        EntryPressed(this);
      }
    }

    private void OnXPressed()
    {
      if (XPressed != null)
      {
        XPressed(this);
      }
    }
  }
}
