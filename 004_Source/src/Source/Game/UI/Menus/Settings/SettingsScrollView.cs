/*
 * Tab strip of the settings panel, built on SelectionScrollView. Selecting a tab shows its panel
 * through the button's Select, and deselecting hides it. Disabling the view fires
 * SaveUserSettingsSignal, so the settings are saved each time the view is disabled.
 */
using SYBEVAN.DependencyInjection;
using Source.Core.UI;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.Settings
{
  internal sealed class SettingsScrollView : Source.Core.UI.SelectionScrollView<Source.Game.UI.Menus.Settings.SettingsTabButton>, IInitialize
  {
    private SaveUserSettingsSignal _saveUserSettingsSignal;

    [Inject]
    private SaveUserSettingsSignal SaveUserSettingsSignal
    {
      set { _saveUserSettingsSignal = value; }
    }

    public void Initialize()
    {
    }

    private void OnDisable()
    {
      _saveUserSettingsSignal?.Fire();
    }
    
    protected override void OnDestroy()
    {
      base.OnDestroy();
      
      _saveUserSettingsSignal = null;
    }

    protected override void UpdateSelection(SettingsTabButton button, bool enabled = true)
    {
      if (enabled == true)
        button.Select();
      else
        button.Deselect();
    }

    /// <summary>
    /// Selects the first tab whose type matches; if none matches, the selection stays as it is.
    /// </summary>
    public void ForceTabMenuToDisplay(SettingTabType settingTabButtonType)
    {
      for (int i = 0; i < _selectables.Count; i++)
      {
        SettingsTabButton settingsTabButton = _selectables[i];
        if (settingsTabButton.SettingTabType == settingTabButtonType)
        {
          HandleButtonSelected(settingsTabButton);
          break;
        }
      }
    }
  }
}
