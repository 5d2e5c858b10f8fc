/*
 * Turns incoming deep-link strings into pending navigation requests stored on the shared
 * DeepLinkContext. Links arrive as a JSON payload, an app-resume callback or a push-notification
 * open, and all go through ProcessDeepLink. It parses the path after a known host or a scheme
 * separator and fills either a screen request or a game room code. Scene changes reported by the
 * scene loader decide whether links are dropped during gameplay or trigger an application reload
 * to the boot scene. Initialize subscribes, and Dispose unsubscribes and clears the injected
 * references.
 */
using System;
using Newtonsoft.Json;
using Source.Core.Connectivity;
using Source.Core.Scenes;
using Source.Core.ThirdParty;
using Source.Game.UI.Menus;
using SYBEVAN;
using SYBEVAN.DependencyInjection;

public sealed class DeepLinkController : SYBEVANBehaviour, IInitialize, IDisposable
{
    private const string RazerCortexLaunch = "com.razer.action.PACKAGE_LAUNCH";

    [Inject] private DeepLinkContext DeepLinkContext { get; set; }
    [Inject] private ISceneLoader SceneLoader { get; set; }
    [Inject] private ApplicationReloadSignal ApplicationReloadSignal { get; set; }
    [Inject] private PushNotificationOpenedEvent PushNotificationOpenedEvent { get; set; }

    /// <summary>
    /// True after a change to any scene other than Boot or Gameplay; false until the first change,
    /// so earlier links only fill the context.
    /// </summary>
    private bool _forceRestart;
    /// <summary>
    /// True while the current scene is Gameplay; links arriving then are discarded, not queued.
    /// </summary>
    private bool _inGameplay;

    /// <summary>
    /// Shape of the JSON payload given to OpenDeepLink: an object whose "link" field holds the link
    /// string.
    /// </summary>
    private sealed class DeepLink
    {
        [JsonProperty("link")] public string Link { get; set; }
    }
    
    public void Initialize()
    {
        if (SceneLoader != null)
        {
            SceneLoader.SceneChanged += OnSceneChanged;
        }

        if (PushNotificationOpenedEvent is { } notificationEvent)
        {
            notificationEvent.Register(OnPushNotificationOpened);
        }
    }

    public void Dispose()
    {
        if (SceneLoader != null)
        {
            SceneLoader.SceneChanged -= OnSceneChanged;
        }

        if (PushNotificationOpenedEvent is { } notificationEvent)
        {
            notificationEvent.UnRegister(OnPushNotificationOpened);
        }
        
        // After Dispose the context is null, so any later ProcessDeepLink call logs an error and
        // returns.
        DeepLinkContext = null;
        SceneLoader = null;
        ApplicationReloadSignal = null;
        PushNotificationOpenedEvent = null;
    }

    public void OpenDeepLink(string validateResult)
    {
        // Malformed JSON makes JsonConvert throw, which is not caught here; a JSON null gives a
        // null object and is logged.
        var deepLink = JsonConvert.DeserializeObject<DeepLink>(validateResult);
        if (deepLink != null)
        {
            ProcessDeepLink(deepLink.Link);
        }
        else
        {
            _logger.Log("Could not deserialize deepLink");
        }
    }

    private void ProcessDeepLink(string action)
    {
        if (DeepLinkContext == null || action == null)
        {
            _logger.LogError("DeepLinkContext is null");
            return;
        }

        // This stops deeplinks being handled if the user is in gameplay
        if (_inGameplay)
        {
            return;
        }
        
        _logger.Log($"Processing deeplink: {action}");

        // We use the razer launcher and it has just been opened
        if (string.Equals(action, RazerCortexLaunch, StringComparison.InvariantCulture))
        {
            DeepLinkContext.HasPendingDeeplink = true;
            DeepLinkContext.OpenRazerPopup = true;
            return;
        }
        
        //New in game links, 
        var index = action.IndexOf("play.game.example/");
        var prefixLength = "play.game.example/".Length;

        if (index == -1)
        {
            index = action.IndexOf("://");
            prefixLength = "://".Length;
        }
        
        if (index != -1)
        {
            // The path is lowercased before splitting, so context segments arrive lowercase:
            // "://profile/Abc" gives ["profile", "abc"].
            string[] symbols = action.Substring(index + prefixLength).ToLowerInvariant().Split('/');

            if (symbols.Length > 0)
            {
                // Set before the symbol is matched, so an unknown symbol or a rejected play link
                // still counts as pending.
                DeepLinkContext.HasPendingDeeplink = true;

                switch (symbols[0])
                {
                    case "profile":
                        DeepLinkContext.ScreenDeepLink = new ScreenDeepLink();
                        DeepLinkContext.ScreenDeepLink.TransitionType = ScreenTransitionType.Scroll;
                        DeepLinkContext.ScreenDeepLink.ID = ScreenId.Profile;
                        // Context is attached only with exactly one extra segment; "profile/a/b"
                        // gets none, and a trailing slash gives an empty-string context.
                        if (symbols.Length == 2)
                        {
                            DeepLinkContext.ScreenDeepLink.Context = symbols[1];
                        }

                        break;
                    case "clan":
                        DeepLinkContext.ScreenDeepLink = new ScreenDeepLink();
                        DeepLinkContext.ScreenDeepLink.TransitionType = ScreenTransitionType.Scroll;
                        DeepLinkContext.ScreenDeepLink.ID = ScreenId.Clan;
                        if (symbols.Length == 2)
                        {
                            DeepLinkContext.ScreenDeepLink.Context = symbols[1];
                        }

                        break;
                    case "play":
                        if (symbols.Length == 2 && symbols[1]?.Length > 0)
                        {
                            DeepLinkContext.GameDeepLink = new GameDeepLink();
                            // "play/#ab12" becomes room code "AB12"; ToUpper reverses the earlier
                            // lowercasing.
                            DeepLinkContext.GameDeepLink.RoomCode = symbols[1].TrimStart('#').ToUpper();
                        }
                        else
                        {
                            LogWarning($"Could not parse action play action, requires a numerical room code");
                        }

                        break;
                    case "leaderboard":
                        DeepLinkContext.ScreenDeepLink = new ScreenDeepLink();
                        DeepLinkContext.ScreenDeepLink.TransitionType = ScreenTransitionType.Push;
                        DeepLinkContext.ScreenDeepLink.ID = ScreenId.Leaderboard;
                        break;
                    case "weaponselection":
                        DeepLinkContext.ScreenDeepLink = new ScreenDeepLink();
                        DeepLinkContext.ScreenDeepLink.TransitionType = ScreenTransitionType.Scroll;
                        DeepLinkContext.ScreenDeepLink.ID = ScreenId.Armory;
                        break;
                    case "store":
                        DeepLinkContext.ScreenDeepLink = new ScreenDeepLink();
                        DeepLinkContext.ScreenDeepLink.TransitionType = ScreenTransitionType.Scroll;
                        DeepLinkContext.ScreenDeepLink.ID = ScreenId.Store;
                        break;
                    default:
                        LogWarning($"Could not parse action path, unknown symbol: {symbols[0]}");
                        break;
                }
            }
            else
            {
                LogWarning($"Could not parse action path, has 0 elements");
            }
        }

        // Reloads to the boot scene when a link is pending and the app is outside Boot and
        // Gameplay. The flag is not cleared here, so a pending flag left by an earlier link also
        // triggers this.
        if (DeepLinkContext.HasPendingDeeplink && _forceRestart)
        {
            ApplicationReloadSignal.Fire(SceneLocation.Boot);
        }
    }

    /// <summary>
    /// Bound in Unity Editor, and called when we receive notification deeplink on iOS
    /// </summary>
    public void OnApplicationResumed(string action)
    {
        ProcessDeepLink(action);
    }

    private void OnSceneChanged(string oldScene, string newScene)
    {
        // Recomputed on every scene change; entering Boot leaves both flags false.
        _forceRestart = newScene != SceneNames.Boot && newScene != SceneNames.Gameplay;
        _inGameplay = newScene == SceneNames.Gameplay;
    }

    private void OnPushNotificationOpened(string url)
    {
        ProcessDeepLink(url);
    }
}
