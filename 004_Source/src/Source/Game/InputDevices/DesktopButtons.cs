/*
 * Holds the player's rebindable input keys plus three fixed ones, and maps action-name strings to
 * them. GetKey resolves eleven names, including the fixed scoreboard, select and menu keys. SetKey
 * accepts only the eight rebindable names. Key wraps either a KeyCode or a mouse scroll direction
 * and answers Unity Input queries, treating scroll movement in the chosen direction as a press.
 */
using UnityEngine;

namespace Source.Game.InputDevices
{
    [System.Serializable]
    public class DesktopButtons
    {
        /// <summary>
        /// These static instances are shared by every DesktopButtons object. Key has setters, so
        /// changing a returned fixed key changes it for all users.
        /// </summary>
        public static readonly Key Scoreboard = new Key(KeyCode.Tab);
        public static readonly Key Select = new Key(KeyCode.Return);
        public static readonly Key SettingsMenu = new Key(KeyCode.Escape);

        [SerializeField] private Key _moveUp;

        [SerializeField] private Key _moveLeft;

        [SerializeField] private Key _moveRight;

        [SerializeField] private Key _moveDown;

        [SerializeField] private Key _usePerk;

        [SerializeField] private Key _switchWeapons;

        [SerializeField] private Key _fire;

        [SerializeField] private Key _fireSecondary;

        [SerializeField] private Key _dodge;

        public Key MoveLeft
        {
            get => _moveLeft;
            set => _moveLeft = value;
        }

        public Key MoveRight
        {
            get => _moveRight;
            set => _moveRight = value;
        }

        public Key MoveUp
        {
            get => _moveUp;
            set => _moveUp = value;
        }

        public Key MoveDown
        {
            get => _moveDown;
            set => _moveDown = value;
        }

        public Key UsePerk
        {
            get => _usePerk;
            set => _usePerk = value;
        }

        public Key Fire
        {
            get => _fire;
            set => _fire = value;
        }

        public Key FireSecondary
        {
            get => _fireSecondary;
            set => _fireSecondary = value;
        }

        public Key Dodge
        {
            get => _dodge;
            set => _dodge = value;
        }

        public Key GetKey(string actionName)
        {
            Key key;
            switch (actionName)
            {
                // Some action names differ from the property names: BOOST maps to Dodge and USE
                // ULTIMATE maps to UsePerk.
                case "BOOST":
                    key = Dodge;
                    break;
                case "FIRE":
                    key = Fire;
                    break;
                case "FIRE SECONDARY":
                    key = FireSecondary;
                    break;
                case "SCOREBOARD":
                    key = Scoreboard;
                    break;
                case "MOVE LEFT":
                    key = MoveLeft;
                    break;
                case "MOVE RIGHT":
                    key = MoveRight;
                    break;
                case "MOVE UP":
                    key = MoveUp;
                    break;
                case "MOVE DOWN":
                    key = MoveDown;
                    break;
                case "USE ULTIMATE":
                    key = UsePerk;
                    break;
                case "SELECT":
                    key = Select;
                    break;
                case "MENU":
                    key = SettingsMenu;
                    break;
                default:
                    // An unrecognised name is logged and returns null, so callers have to handle a
                    // null key.
                    key = null;
                    Debug.LogError(string.Format("Unable to get action! {0}", actionName));
                    break;
            }

            return key;
        }

        public void SetKey(string actionName, Key key)
        {
            switch (actionName)
            {
                case "BOOST":
                    Dodge = key;
                    break;
                case "FIRE":
                    Fire = key;
                    break;
                case "FIRE SECONDARY":
                    FireSecondary = key;
                    break;
                case "MOVE LEFT":
                    MoveLeft = key;
                    break;
                case "MOVE RIGHT":
                    MoveRight = key;
                    break;
                case "MOVE UP":
                    MoveUp = key;
                    break;
                case "MOVE DOWN":
                    MoveDown = key;
                    break;
                case "USE ULTIMATE":
                    UsePerk = key;
                    break;
                // SCOREBOARD, SELECT and MENU land here as well, so the fixed keys cannot be
                // reassigned through SetKey.
                default:
                    Debug.LogError(string.Format("Unable to assign action! {0}", actionName));
                    break;
            }
        }
    }

    [System.Serializable]
    public class Key : System.IEquatable<Key>
    {
        public static readonly string MouseScroll = "Mouse ScrollWheel";
        [SerializeField] private bool _mouseScrollUpDirection;
        [SerializeField] private KeyCode _button;

        [SerializeField] private bool _mouseScrollWheel;

        public Key(KeyCode input)
        {
            _button = input;
            _mouseScrollWheel = false;
            _mouseScrollUpDirection = false;
        }

        /// <summary>
        /// Scroll-bound keys keep Button at None, so NoKeyBound also reports true for them.
        /// </summary>
        public Key(bool mouseScroll, bool upDirection)
        {
            _button = KeyCode.None;
            _mouseScrollWheel = mouseScroll;
            _mouseScrollUpDirection = upDirection;
        }

        public KeyCode Button
        {
            get => _button;
            set => _button = value;
        }

        public bool MouseScrollWheel
        {
            get => _mouseScrollWheel;
            set => _mouseScrollWheel = value;
        }

        public bool MouseScrollUpDirection
        {
            get => _mouseScrollUpDirection;
            set => _mouseScrollUpDirection = value;
        }

        public bool NoKeyBound => _button == KeyCode.None;

        public bool Equals(Key other)
        {
            return _button == other.Button && _mouseScrollWheel == other.MouseScrollWheel &&
                   _mouseScrollUpDirection == other._mouseScrollUpDirection;
        }

        public override bool Equals(object obj)
        {
            var key = obj as Key;
            var result = false;
            if (key != null)
            {
                result = Equals(key);
            }

            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        private bool GetMouseScrollDown()
        {
            var isScrollDown = false;
            if (_mouseScrollWheel)
            {
                var value = Input.GetAxis(MouseScroll);

                // For example, with the up direction, a reading of 0.1 counts as pressed and -0.1
                // does not. A reading of 0 is never a press.
                isScrollDown = (value > 0 && _mouseScrollUpDirection) || (!_mouseScrollUpDirection && value < 0);
            }

            return isScrollDown;
        }

        private bool GetMouseScrollUp()
        {
            var isScrollUp = false;
            if (_mouseScrollWheel)
            {
                var value = Input.GetAxis(MouseScroll);

                // Release is reported on every frame the wheel reads zero, not just on the first
                // still frame.
                isScrollUp = value == 0;
            }

            return isScrollUp;
        }

        public bool GetKeyDown()
        {
            return Input.GetKeyDown(Button) || GetMouseScrollDown();
        }

        public bool GetKey()
        {
            // A scroll key reads as held only on frames where the wheel moves in its direction.
            return Input.GetKey(Button) || GetMouseScrollDown();
        }

        public bool GetKeyUp()
        {
            return Input.GetKeyUp(Button) || GetMouseScrollUp();
        }

        public bool GetKeyHeld()
        {
            // Unlike GetKey, this ignores the scroll wheel entirely.
            return Input.GetKey(Button);
        }
    }
}
