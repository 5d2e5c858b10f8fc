using Source.Game.UI.Menus;

namespace Source.Core.DeepLink
{
    /// <summary>
    /// Contains pending deeplink data to be processed when main menu is loaded
    /// </summary>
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
    }
}
