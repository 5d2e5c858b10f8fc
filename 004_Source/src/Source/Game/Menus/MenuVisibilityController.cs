/*
 * Tracks which overlay menus are visible and rebroadcasts their changes through one event.
 * Initialize subscribes to VisibilityChanged on the chat, debug, message box and navigation bar
 * views, and Dispose removes the same handlers. Each handler raises MenuVisibilityEvent with its
 * menu type and that view's current Visible value. IsAnyMenuOpen and IsMenuOpen read the views'
 * Visible properties directly, so they work whether or not anything listens to the event.
 */
using System;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.Debugging;
using Source.Core.Overlays;
using Source.Game.UI;
using Source.Game.UI.Chat;
using Source.Game.UI.InGameMenu;
using Source.Game.UI.Navigation;

namespace Source.Game.Menus
{
  /// <summary>
  /// Pairs a menu type with whether that menu is visible.
  /// </summary>
  public struct MenuVisibilityInfo
  {
    public MenuType Type;
    public bool Visible;

    public MenuVisibilityInfo(MenuType type, bool visible)
    {
      Type = type;
      Visible = visible;
    }
  }

  /// <summary>
  /// The in-game menu view is injected and queried by IsMenuOpen, but it is never subscribed, so
  /// its changes raise no MenuVisibilityEvent.
  /// </summary>
  public sealed class MenuVisibilityController : IInitialize, IDisposable
  {
    public event MenuVisibilityEvent MenuVisibilityEvent;

    [Inject] private ISBMLog Logger { get; set; }

    [Inject] private IInGameMenuView InGameMenuView { get; set; }
    [Inject] private IChatMenuView ChatMenuView { get; set; }
    [Inject] private IDebugView DebugMenu { get; set; }
    [Inject] private IMessageBox MessageBox { get; set; }
    [Inject] private INavigationBar NavigationBar { get; set; }

    public void Initialize()
    {
      // Each view is subscribed through its concrete class, so the injected instance must be that
      // class; an as-cast to any other type yields null and the += throws. A missing view is only
      // logged.
      if (ChatMenuView == null)
      {
        Logger.LogError("ChatMenuController failed to be injected");
      }
      else
      {
        (ChatMenuView as ChatMenuView).VisibilityChanged += OnChatMenuVisibilityChanged;
      }

      if (DebugMenu == null)
      {
        Logger.LogError($"{nameof(DebugMenu)} failed to be injected");
      }
      else
      {
        (DebugMenu as DebugView).VisibilityChanged += OnDebugMenuVisibilityChanged;
      }

      if (MessageBox == null)
      {
        Logger.LogError($"{nameof(MessageBox)} failed to be injected");
      }
      else
      {
        (MessageBox as Source.Core.Overlays.MessageBox).VisibilityChanged += OnMessageBoxVisibilityChanged;
      }

      if (NavigationBar == null)
      {
        Logger.LogError($"{nameof(NavigationBar)} failed to be injected");
      }
      else
      {
        (NavigationBar as NavigationBar).VisibilityChanged += OnNavigationBarVisibilityChanged;
      }
    }

    /// <summary>
    /// Uses the same null checks and concrete casts as Initialize, so it removes exactly the
    /// handlers that were added.
    /// </summary>
    public void Dispose()
    {
      if (ChatMenuView != null)
      {
        (ChatMenuView as ChatMenuView).VisibilityChanged -= OnChatMenuVisibilityChanged;
      }

      if (DebugMenu != null)
      {
        (DebugMenu as DebugView).VisibilityChanged -= OnDebugMenuVisibilityChanged;
      }

      if (MessageBox != null)
      {
        (MessageBox as Source.Core.Overlays.MessageBox).VisibilityChanged -= OnMessageBoxVisibilityChanged;
      }

      if (NavigationBar != null)
      {
        (NavigationBar as NavigationBar).VisibilityChanged -= OnNavigationBarVisibilityChanged;
      }
    }

    public bool IsAnyMenuOpen()
    {
      bool result = false;

      // Returns false unless the debug, message box, chat and in-game menu views were all
      // injected. When they were, the result ORs the debug, message box, chat and navigation bar
      // visibility.
      if (DebugMenu != null && MessageBox != null && ChatMenuView != null && InGameMenuView != null)
      {
        result = DebugMenu.Visible || MessageBox.Visible || ChatMenuView.Visible || NavigationBar.Visible;
      }

      return result;
    }

    /// <summary>
    /// Menu types without a case return false. The views are read without null checks, so the
    /// requested view must have been injected.
    /// </summary>
    public bool IsMenuOpen(MenuType menuType)
    {
      bool result = false;

      switch (menuType)
      {
        case MenuType.DebugService:
          result = DebugMenu.Visible;
          break;
        case MenuType.MessageBox:
          result = MessageBox.Visible;
          break;
        case MenuType.Chat:
          result = ChatMenuView.Visible;
          break;
        case MenuType.NavigationBar:
          result = NavigationBar.Visible;
          break;
        case MenuType.InGameMenu:
          result = InGameMenuView.Visible;
          break;
      }

      return result;
    }

    /// <summary>
    /// Visible is read after the change, so listeners receive the new state; for example, closing
    /// the message box raises MessageBox with false.
    /// </summary>
    private void OnMessageBoxVisibilityChanged()
    {
      MenuVisibilityEvent?.Invoke(new(MenuType.MessageBox, MessageBox.Visible));
    }

    private void OnChatMenuVisibilityChanged()
    {
      MenuVisibilityEvent?.Invoke(new(MenuType.Chat, ChatMenuView.Visible));
    }

    private void OnDebugMenuVisibilityChanged()
    {
      MenuVisibilityEvent?.Invoke(new(MenuType.DebugService, DebugMenu.Visible));
    }

    private void OnNavigationBarVisibilityChanged()
    {
      MenuVisibilityEvent?.Invoke(new(MenuType.NavigationBar, NavigationBar.Visible));
    }
  }
}
