/*
 * Settings menu screen. On Awake it instantiates the settings panel prefab under its own
 * transform, zeroes the panel's position and size delta, and keeps the panel's SettingsScrollView.
 * Each time the menu transitions in, it reactivates the panel and, when given a context, jumps to
 * the requested tab.
 */
using UnityEngine;

namespace Source.Game.UI.Menus.Settings
{
  public sealed class MenuSetingsView : MenuView
  {
    [SerializeField]
    private GameObject _settingsPanelPrefab;

    private GameObject _settingsPanel;
    private SettingsScrollView _settingsScrollView;

    protected override void Awake()
    {
      base.Awake();

      if (_settingsPanelPrefab != null)
      {
        _settingsPanel = Object.Instantiate(_settingsPanelPrefab);
        _settingsPanel.transform.Parent(_transform);
        _settingsPanel.GetComponent<RectTransform>().localPosition = Vector3.zero;
        _settingsPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

        _settingsScrollView = _settingsPanel.GetComponent<SettingsScrollView>();
      }
      else
      {
        LogError("Settings panel prefab reference not set! GameObject: {0}", name);
      }
    }

    protected override void OnMenuTransitionIn(object menuContext)
    {
      _settingsPanel.SetActive(true);

      // A non-null context must be a boxed SettingTabType, or the cast throws
      // InvalidCastException.
      if (menuContext != null)
      {
        SettingTabType settingTabType = (SettingTabType)menuContext;
        _settingsScrollView.ForceTabMenuToDisplay(settingTabType);
      }
    }
  }
}
