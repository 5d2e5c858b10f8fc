/*
 * Counts games played by a user who is not logged in, so that a login reminder can be shown after
 * enough of them. Initialize subscribes to the game-state and application-pause signals, and
 * Dispose removes both subscriptions. Each change into the Progress state bumps a session counter
 * in user settings. ShouldReminderShow compares that counter with the threshold, and ShowReminder
 * resets it and opens the popup.
 */
using System;
using Source.Core;
using Source.Core.Account;
using Source.Core.ArmajetClientService;
using Source.Core.Connectivity;
using Source.Core.FTUE;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.OtherMenus;
using SYBEVAN.DependencyInjection;
using UnityEngine;

public class SBIDLoginController : IInitialize, IDisposable
{
  private const int GamesToPlayBeforeShowingPopup = 5;

  [Inject] private OtherMenuSystem OtherMenuSystem { get; set; }
  [Inject] private UserSettingsData UserSettingsData { get; set; }
  [Inject] private GameStateChangedSignal GameStateChanged { get; set; }
  [Inject] private AccountService AccountService { get; set; }
  [Inject] private FTUEService FTUEService { get; set; }
  [Inject] private ApplicationPausedSignal ApplicationPausedSignal { get; set; }

  /// <summary>
  /// The null-conditional chain makes the comparison false when settings or gameplay data are
  /// missing. With 5 games counted, 5 &gt;= 5 gives true.
  /// </summary>
  public bool ShouldReminderShow => UserSettingsData?.GameplayData?.GamesPlayedThisSession >= GamesToPlayBeforeShowingPopup;

  private SBIDLoginReminder _popupInstance;

  public void Initialize()
  {
    GameStateChanged.Register(OnGameStateChanged);
    ApplicationPausedSignal.Register(OnApplicationPause);
  }

  private void OnGameStateChanged(NorviRio.Core.GameState gameState)
  {
    bool show = true;
    // show is always true, so the FTUEService test passes when the service is null or IsActive is
    // false. The count only rises while the user is not logged in and the state is Progress.
    if (!AccountService.IsMidatorLoggedIn && gameState == NorviRio.Core.GameState.Progress && FTUEService?.IsActive != show)
    {
      ++UserSettingsData.GameplayData.GamesPlayedThisSession;
    }
  }

  public void Dispose()
  {
    GameStateChanged.UnRegister(OnGameStateChanged);
    ApplicationPausedSignal.UnRegister(OnApplicationPause);
  }

  public void ShowReminder()
  {
    // The counter is reset before the popup opens, so the next reminder needs another five games.
    UserSettingsData.GameplayData.GamesPlayedThisSession = 0;
    OtherMenuSystem.Open<SBIDLoginReminder>();
  }

  private void OnApplicationPause(bool isPaused)
  {
    // Settings are saved only when the application pauses, not when it resumes.
    if (isPaused)
      UserSettingsData.Save();
  }
}
