/*
 * Serializable inspector data for menus: MenuSettings bundles ArmorySettings and LobbySettings,
 * which are exposed through getters only.
 */
using Source.Game.UI.Menus;
using UnityEngine;

namespace Source.Game.Settings
{
    [System.Serializable]
    public class MenuSettings
    {
        [SerializeField] private ArmorySettings _armorySettings;
        [SerializeField] private LobbySettings _lobbySettings;

        public ArmorySettings ArmorySettings => _armorySettings;
        public LobbySettings LobbySettings => _lobbySettings;
    }

    /// <summary>
    /// Armory tuning for each entry kind (weapon, perk, avatar): a collapse size, a reset delay and
    /// a reset time, each with its own default.
    /// </summary>
    [System.Serializable]
    public class ArmorySettings
    {
        /// <summary>
        /// This field has no initializer, so it holds the default Color unless set in the
        /// inspector.
        /// </summary>
        [SerializeField] private Color _levelLockedColor;

        /// <summary>
        /// Weapon entries collapse to 170 by default, and perk and avatar entries to 580.
        /// </summary>
        [SerializeField] private float _weaponEntryCollapseSize = 170.0f;
        [SerializeField] private float _perkEntryCollapseSize   = 580.0f;
        [SerializeField] private float _avatarEntryCollapseSize = 580.0f;
        
        /// <summary>
        /// All six delays and times default to 0.25.
        /// </summary>
        [SerializeField] private float _weaponResetDelay = 0.25f;
        [SerializeField] private float _perkResetDelay = 0.25f;
        [SerializeField] private float _avatarResetDelay = 0.25f;
        [SerializeField] private float _weaponResetTime = 0.25f;
        [SerializeField] private float _perkResetTime = 0.25f;
        [SerializeField] private float _avatarResetTime = 0.25f;

        public float WeaponEntryCollapseSize => _weaponEntryCollapseSize;
        public float PerkEntryCollapseSize => _perkEntryCollapseSize;
        public float AvatarEntryCollapseSize => _avatarEntryCollapseSize;
        public float WeaponResetDelay => _weaponResetDelay;
        public float PerkResetDelay => _perkResetDelay;
        public float AvatarResetDelay => _avatarResetDelay;

        public float WeaponResetTime => _weaponResetTime;
        public float PerkResetTime => _perkResetTime;
        public float AvatarResetTime => _avatarResetTime;

        public Color LevelLockedColor => _levelLockedColor;
    }

    /// <summary>
    /// The lobby holds a single list placement value.
    /// </summary>
    [System.Serializable]
    public class LobbySettings
    {
        [SerializeField] private HRListPlacement _placement;
        
        public HRListPlacement Placement => _placement;
    }
}
