/*
 * Maps input keys to icon sprites, looked up by name in a SpriteAtlas that the caller passes in.
 * Nothing is cached, so each call does a fresh atlas lookup. A key with no icon gives null; only
 * the mouse-button method logs an error for it.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Source.Game.UI
{
    public static class UISpriteHelper
    {
        /// <summary>
        /// These names are looked up in the atlas as given, so they must match the atlas's sprite
        /// names exactly.
        /// </summary>
        private static readonly string MouseLeft = "IconMouseLeft";
        private static readonly string MouseRight = "IconMouseRight";
        private static readonly string MouseMiddle = "IconMouseMiddle";

        private static readonly string MouseScrollUp = "IconMouseScrollUp";
        private static readonly string MouseScrollDown = "IconMouseScrollDown";

        private static readonly string MouseButton4 = "IconMouse4";
        private static readonly string MouseButton5 = "IconMouse5";

        private static readonly string UpArrow = "IconArrowUp";
        private static readonly string LeftArrow = "IconArrowLeft";
        private static readonly string RightArrow = "IconArrowRight";
        private static readonly string DownArrow = "IconArrowDown";

        /// <summary>
        /// Only Mouse0, Mouse1, Mouse2, Mouse4 and Mouse5 have icons; any other key code logs an
        /// error and returns null.
        /// </summary>
        public static Sprite GetMouseButtonIcon(SpriteAtlas atlas, KeyCode keyCode)
        {
            Sprite result = null;

            switch (keyCode)
            {
                case KeyCode.Mouse0:
                    result = atlas.GetSprite(MouseLeft);
                    break;
                case KeyCode.Mouse1:
                    result = atlas.GetSprite(MouseRight);
                    break;
                case KeyCode.Mouse2:
                    result = atlas.GetSprite(MouseMiddle);
                    break;
                case KeyCode.Mouse4:
                    result = atlas.GetSprite(MouseButton4);
                    break;
                case KeyCode.Mouse5:
                    result = atlas.GetSprite(MouseButton5);
                    break;
                default:
                    Debug.LogError($"Mouse button not found in atlas! KeyCode: {keyCode}");
                    break;
            }

            return result;
        }

        /// <summary>
        /// A true up picks the scroll-up icon and false the scroll-down icon; there is no case for
        /// no scrolling.
        /// </summary>
        public static Sprite GetMouseAxisIcon(SpriteAtlas atlas, bool up)
        {
            return atlas.GetSprite(up ? MouseScrollUp : MouseScrollDown);
        }

        /// <summary>
        /// The four arrow keys map to their icons; any other key returns null without logging,
        /// unlike GetMouseButtonIcon.
        /// </summary>
        public static Sprite GetArrowIcon(SpriteAtlas atlas, KeyCode keyCode)
        {
            Sprite result = null;

            if (keyCode == KeyCode.UpArrow)
            {
                result = atlas.GetSprite(UpArrow);
            }
            else if (keyCode == KeyCode.LeftArrow)
            {
                result = atlas.GetSprite(LeftArrow);
            }
            else if (keyCode == KeyCode.DownArrow)
            {
                result = atlas.GetSprite(DownArrow);
            }
            else if (keyCode == KeyCode.RightArrow)
            {
                result = atlas.GetSprite(RightArrow);
            }

            return result;
        }
    }
}
