/*
 * Shows a reminder popup with okay, cancel and exit buttons. Okay sends the player to the Settings
 * screen on its Account tab, opens SBIDUpsell and closes the reminder. Cancel and exit only close
 * it. Listeners are attached in Initialize and removed in Dispose.
 */
using Source.Game.UI.Login;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Signals;
using SYBEVAN.DependencyInjection;
using UnityEngine;
using UnityEngine.UI;

public class SBIDLoginReminder : OtherMenu
{
    [SerializeField]
    private Button _cancelButton;
    
    [SerializeField]
    private Button _okayButton;
    
    [SerializeField]
    private Button _exitButton;
    
    /// <summary>
    /// Set by injection and used without a null check in OnOkayButtonClicked, so it must be
    /// injected before the okay button can be clicked.
    /// </summary>
    [Inject]
    private RequestActiveMenuSignal RequestActiveMenu { get; set; }
    
    public override void Initialize()
    {
        base.Initialize();
        
        if (_cancelButton != null)
        {
            _cancelButton.onClick.AddListener(OnCancelButtonClicked);
        }
        
        if (_okayButton != null)
        {
            _okayButton.onClick.AddListener(OnOkayButtonClicked);
        }
        
        // The exit button shares the cancel handler, so both buttons only close this popup.
        if (_exitButton != null)
        {
            _exitButton.onClick.AddListener(OnCancelButtonClicked);
        }
    }
    
    public override void Dispose()
    {
        base.Dispose();
        
        if (_cancelButton != null)
        {
            _cancelButton.onClick.RemoveListener(OnCancelButtonClicked);
        }
        
        if (_okayButton != null)
        {
            _okayButton.onClick.RemoveListener(OnOkayButtonClicked);
        }
        
        if (_exitButton != null)
        {
            _exitButton.onClick.RemoveListener(OnCancelButtonClicked);
        }
    }
    
    private void OnOkayButtonClicked()
    {
        // Go to settings, then go to SBID tab.
        RequestActiveMenu.Fire(ScreenTransitionType.Scroll, ScreenId.Settings, 
            false, SettingTabType.Account);
        
        // The upsell is opened after the settings request and before Close, so it appears over the
        // Account tab while the reminder is taken down.
        this.Open<SBIDUpsell>();
        
        Close();
    }
    
    private void OnCancelButtonClicked()
    {
        Close();
    }
}
