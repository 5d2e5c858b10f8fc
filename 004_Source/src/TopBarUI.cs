/*
 * Switches the top bar's currency canvas to screen-space overlay while the store screen is shown
 * and to screen-space camera otherwise. The menu-change signal arrives through property injection
 * and must be set before Initialize registers the handler. Dispose unregisters the handler and
 * clears the reference, so a second Dispose does nothing.
 */
using System;
using Source.Core;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.UI.Menus;
using UnityEngine;

public class TopBarUI : SYBEVAN.SYBEVANBehaviour, SYBEVAN.DependencyInjection.IInitialize, System.IDisposable
{
    MenuChangedSignal _menuChangedSignal;

    #region Serialized to inspector

    [SerializeField] Canvas _currencyViewCanvas;

    #endregion

    [Inject]
    public MenuChangedSignal MenuChangedSignal
    {
        set => _menuChangedSignal = value;
    }

    public void Initialize()
    {
        if (_menuChangedSignal != null)
        {
            _menuChangedSignal.Register(OnMenuChanged);
        }
        else
        {
            _logger.LogError("_menuChangedSignal failed to be injected");
        }
    }

    public void Dispose()
    {
        if (_menuChangedSignal == null)
        {
            return;
        }
        _menuChangedSignal.UnRegister(OnMenuChanged);

        _menuChangedSignal = null;
    }

    void OnMenuChanged(MenuChangeData data)
    {
        if (data.NewScreen == ScreenId.Store)
        {
            _currencyViewCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The sorting order is set only on the store path; switching back to camera mode
            // leaves it at 0.
            _currencyViewCanvas.sortingOrder = 0;
        }
        else
        {
            _currencyViewCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        }
    }
}
