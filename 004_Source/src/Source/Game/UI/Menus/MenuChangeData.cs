/*
 * Bundles one screen change: old and new screen, source placement, animation and avatar flags, an
 * untyped context and a stack count.
 */
namespace Source.Game.UI.Menus
{
    public struct MenuChangeData
    {
        public ScreenId OldScreen;
        public ScreenId NewScreen;
        public ScreenPlacement FromPlacement;
        public bool Animate;
        public bool ShowPlayerAvatar;
        public object Context;
        public int StackCount;
    }    
}
