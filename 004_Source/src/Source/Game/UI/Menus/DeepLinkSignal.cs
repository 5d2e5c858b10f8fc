/*
 * Plain data holders for deep links: a pending flag, a target screen with its transition type and
 * context object, a game room given by code or number, and a popup flag.
 */
using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.Menus
{
    public sealed class DeepLinkContext
    {
        public bool HasPendingDeeplink;
        public ScreenDeepLink ScreenDeepLink;
        public GameDeepLink GameDeepLink;
        public bool OpenRazerPopup;
    }

    public sealed class ScreenDeepLink
    {
        public ScreenId ID;
        public ScreenTransitionType TransitionType;
        public object Context;
    }
    
    public sealed class GameDeepLink
    {
        public string RoomCode;
        public int RoomID;
    }
    
}
