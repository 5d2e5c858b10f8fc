/*
 * Serializable default gamepad bindings: the game map ties fire and secondary fire to triggers and
 * the other actions to face and shoulder buttons, and the menu map holds accept and cancel. The
 * constructor fills both maps, and values saved in a Unity asset replace these field defaults when
 * it loads.
 */
using System;
using UnityEngine;

namespace Source.Game.InputDevices
{
    [Serializable]
    public sealed class GamepadMappings
    {
        [SerializeField]
        private GameActionMap _gameActionMap;

        [SerializeField]
        private MenuActioMap _menuActionMap;

        public GamepadMappings()
        {
            _gameActionMap = new GameActionMap();
            _menuActionMap = new MenuActioMap();
        }

        public GameActionMap GameInput
        {
            get { return _gameActionMap; }
        }

        public MenuActioMap MenuInput
        {
            get { return _menuActionMap; }
        }
    }

    [Serializable]
    public class GameActionMap
    {
        /// <summary>
        /// Both fire bindings are axes, so GamepadInput can compare them with trigger deadzones.
        /// </summary>
        [SerializeField]
        private CAxis _fire = CAxis.RT;

        /// <summary>
        /// Keeps values that were saved under the earlier field name when the asset loads.
        /// </summary>
        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("_jeptpack")]
        private CAxis _fireSecondary = CAxis.LT;

        [SerializeField]
        private CButton _dodge = CButton.LB;

        [SerializeField]
        private CButton _dodgeAlt = CButton.X;

        [SerializeField]
        private CButton _menuSelect = CButton.Start;

        [SerializeField]
        private CButton _usePerk = CButton.RB;

        [SerializeField]
        private CButton _usePerkAlt = CButton.Y;

        [SerializeField]
        private CButton _openScoreboard = CButton.Back;

        public CAxis  Fire          { get { return _fire;       } }
        public CAxis  FireSecondary { get { return _fireSecondary; } }
        public CButton Dodge         { get { return _dodge;      } }
        public CButton DodgeAlt      { get { return _dodgeAlt;      } }
        public CButton MenuSelect    { get { return _menuSelect; } }
        public CButton UsePerk       { get { return _usePerk;    } }
        public CButton UsePerkAlt    { get { return _usePerkAlt;    } }
        public CButton Scoreboard    { get { return _openScoreboard; } }
    }

    [Serializable]
    public class MenuActioMap
    {
        /// <summary>
        /// Has no default, so it holds the enum's zero value unless the asset sets it.
        /// </summary>
        [SerializeField]
        private CButton _accept;

        [SerializeField]
        private CButton _cancel = CButton.B;

        public CButton Accept { get { return _accept; } }
        public CButton Cancel { get { return _cancel; } }
    }
}
