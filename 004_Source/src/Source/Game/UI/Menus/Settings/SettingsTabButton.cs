/*
 * Settings tab button that shows its panel when selected and hides it when deselected.
 */
using Source.Core.Scenes;
using Source.Core.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Source.Game.UI.Menus.Settings
{
  internal sealed class SettingsTabButton : SelectionButton
  {
    [SerializeField]
    private GameObject _panel;
    [SerializeField]
    private SettingTabType _type;
    [SerializeField]
    private bool _disableInGameplay;

    public SettingTabType SettingTabType
    {
      get { return _type; }
    }

    protected override void Awake()
    {
      base.Awake();
      
      // Tabs flagged for this hide themselves at Awake whenever the active scene is not the menus
      // scene, so they are missing during gameplay.
      if (_disableInGameplay)
      {
        bool inMainMenu = SceneManager.GetActiveScene().name == SceneNames.Menus;
        if (!inMainMenu)
        {
          gameObject.SetActive(false);
        }
      }
    }

    public override void Select()
    {
      base.Select();
      _panel.SetActive(true);
    }

    public override void Deselect()
    {
      base.Deselect();
      _panel.SetActive(false);
    }
  }
}
