/*
 * Gathers the UI colors into one ScriptableObject asset whose values are set in the inspector and
 * read through get-only properties. Nested serializable palettes hold the colors for weapon cards,
 * buttons, store entries and player aliases. CustomColorInstaller binds one asset into the
 * injection container, so consumers share a single instance. Unity serializes the private fields,
 * and the Header attributes only group them in the inspector. The properties do nothing beyond
 * returning a field, and any Color field left unset in the asset reads as transparent black.
 */
using UnityEngine;


namespace Source.Core.Util
{
    /// <summary>
    /// No CreateAssetMenu attribute is applied here, unlike Currencies, so this code adds no Create
    /// menu entry for the type.
    /// </summary>
    public sealed class CustomColors : ScriptableObject
    {
        #region Properties

        public Color Invalid
        {
            get { return _invalid; }
        }


        public Color Disabled
        {
            get { return _disabled; }
        }


        public Color Black
        {
            get { return _black; }
        }


        public Color White
        {
            get { return _white; }
        }


        public Color Yellow
        {
            get { return _yellow; }
        }


        public Color LightGrey
        {
            get { return _lightGrey; }
        }


        public Color Grey
        {
            get { return _grey; }
        }


        /// <summary>
        /// DarkGrey returns the field spelled _darkGray. Saved asset data is keyed on the
        /// serialized field name, not the property name, so renaming the field would lose its
        /// stored value, while renaming the property would not.
        /// </summary>
        public Color DarkGrey
        {
            get { return _darkGray; }
        }


        public Color PerkCooldown
        {
            get { return _perkCooldown; }
        }


        /// <summary>
        /// Red, Green and Blue each return the field of the same name from the Common group.
        /// </summary>
        public Color Red
        {
            get { return _red; }
        }


        public Color Green
        {
            get { return _green; }
        }

        public Color Blue
        {
            get { return _blue; }
        }


        public Color Gold
        {
            get { return _gold; }
        }

        public Color Purple
        {
            get { return _purple; }
        }

        /// <summary>
        /// YellowName, RedNames and BlueNames read the three fields grouped under Names, each with
        /// the same spelling as its property.
        /// </summary>
        public Color YellowName
        {
            get { return _yellowName; }
        }


        public Color RedNames
        {
            get { return _redNames; }
        }


        public Color BlueNames
        {
            get { return _blueNames; }
        }


        /// <summary>
        /// DamageReceived and DamageDealt are the two colors in the Stats group.
        /// </summary>
        public Color DamageReceived
        {
            get { return _damageReceived; }
        }


        public Color DamageDealt
        {
            get { return _damageDealt; }
        }


        public Color CategoryBar
        {
            get { return _categoryBar; }
        }


        public Color CategoryTrim
        {
            get { return _categoryTrim; }
        }


        /// <summary>
        /// AmmoCircleFill and AmmoCircleOverheat read the Radial group; the overheat property maps
        /// to the field spelled _ammoCircleOverHeat.
        /// </summary>
        public Color AmmoCircleFill
        {
            get { return _ammoCircleFill; }
        }


        public Color AmmoCircleOverheat
        {
            get { return _ammoCircleOverHeat; }
        }


        public Color Muzzle
        {
            get { return _muzzle; }
        }


        public Color Killed
        {
            get { return _killed; }
        }


        public Color Died
        {
            get { return _died; }
        }


        public Color PickedUpShield
        {
            get { return _pickedUpShield; }
        }


        /// <summary>
        /// Returns _pickupUpDoubleDamage, whose spelling differs from the property name; the saved
        /// value depends on the field name.
        /// </summary>
        public Color PickedUpDoubleDamage
        {
            get { return _pickupUpDoubleDamage; }
        }


        public Color PickedUpInvisibility
        {
            get { return _pickedUpInvisibility; }
        }


        public Color PickedUpHealth
        {
            get { return _pickedUpHealth; }
        }


        public Color ActivatePerk
        {
            get { return _activatePerk; }
        }


        /// <summary>
        /// These four text colors come from the Pickup Notification group, one for each pickup kind
        /// that also has a screen flash color.
        /// </summary>
        public Color ShieldText
        {
            get { return _shieldText; }
        }


        public Color DoubleDamageText
        {
            get { return _doubleDamageText; }
        }


        public Color InvisibilityText
        {
            get { return _invisibilityText; }
        }


        public Color HealthText
        {
            get { return _healthText; }
        }


        /// <summary>
        /// The Scoreboard group holds exactly these two team colors.
        /// </summary>
        public Color ScoreboardTeam1
        {
            get { return _scoreboardTeam1; }
        }


        public Color ScoreboardTeam2
        {
            get { return _scoreboardTeam2; }
        }


        /// <summary>
        /// The rarity palettes are class instances, so each property hands out the asset's own
        /// WeaponCardPalette object. Assigning one of its public fields changes the color for every
        /// reader of this asset.
        /// </summary>
        public WeaponCardPalette Common
        {
            get { return _common; }
        }


        public WeaponCardPalette Rare
        {
            get { return _rare; }
        }

        public WeaponCardPalette Epic
        {
            get { return _epic; }
        }


        public WeaponCardPalette Legendary
        {
            get { return _legendary; }
        }
        

        public Color RedModStat
        {
            get { return _redModStat; }
        }


        public Color GreenModStat
        {
            get { return _greenModStat; }
        }


        /// <summary>
        /// EquippButtonState returns _equipButtonState; the property and field are spelled
        /// differently.
        /// </summary>
        public ButtonState EquippButtonState
        {
            get { return _equipButtonState; }
        }


        public ButtonState RecycleButtonState
        {
            get { return _recycleButtonState; }
        }


        public ButtonState CraftButtonState
        {
            get { return _craftButtonState; }
        }

        /// <summary>
        /// DisabledState is a full four-color ButtonState and is separate from the single Disabled
        /// color above.
        /// </summary>
        public ButtonState DisabledState
        {
            get { return _disabledState; }
        }

        public Color ProfilePositiveColor
        {
            get { return _profilePositiveColor; }
        }


        public Color ProfileNegativeColor
        {
            get { return _profileNegativeColor; }
        }


        public Color LeaderboardHighlightColor
        {
            get { return _leaderboardHighlightColor; }
        }


        public Color LeaderboardUnexpandedColor
        {
            get { return _leaderboardUnexpandedColor; }
        }


        /// <summary>
        /// LeaderbaordExpandedColor keeps the same spelling as its field, and callers must use this
        /// exact name.
        /// </summary>
        public Color LeaderbaordExpandedColor
        {
            get { return _leaderbaordExpandedColor; }
        }


        public Color LeaderboardGoldColor
        {
            get { return _leaderboardGoldColor; }
        }


        public Color LeaderboardSilverColor
        {
            get { return _leaderboardSilverColor; }
        }


        public Color LeaderboardBronzeColor
        {
            get { return _leaderboardBronzeColor; }
        }


        /// <summary>
        /// Friend presence maps to three colors: online, in game and offline.
        /// </summary>
        public Color FriendOnlineColor
        {
            get { return _friendOnlineColor; }
        }


        public Color FriendInGameColor
        {
            get { return _friendInGameColor; }
        }


        public Color FriendOfflineColor
        {
            get { return _friendOfflineColor; }
        }


        /// <summary>
        /// InvisibilityTint returns _playerInvisibleColor, which is declared with the mod-menu
        /// fields rather than under a Header of its own.
        /// </summary>
        public Color InvisibilityTint
        {
            get { return _playerInvisibleColor; }
        }


        /// <summary>
        /// Returns the serialized array itself rather than a copy, so a caller writing an element
        /// changes that clan color for every reader. The number of clan colors is the length set in
        /// the inspector, and an index outside it throws.
        /// </summary>
        public Color[] ClanColors
        {
            get { return _clanColors; }
        }


        public Color BadgeLockedTintColor
        {
            get { return _badgeLockedTintColor; }
        }


        public Color MedalLockedTintColor
        {
            get { return _medalLockedTintColor; }
        }


        public Color ModScreenWhite
        {
            get { return _modScreenWhite; }
        }


        /// <summary>
        /// Store entry palettes come in seven variants: the four rarities, plus blueprint, gold and
        /// paragon.
        /// </summary>
        public StoreEntryPalette StoreEntryCommon
        {
            get { return _storeEntryCommon; }
        }


        public StoreEntryPalette StoreEntryRare
        {
            get { return _storeEntryRare; }
        }


        public StoreEntryPalette StoreEntryEpic
        {
            get { return _storeEntryEpic; }
        }


        public StoreEntryPalette StoreEntryLegendary
        {
            get { return _storeEntryLegendary; }
        }


        public StoreEntryPalette StoreEntryBlueprint
        {
            get { return _storeEntryBlueprint; }
        }


        public StoreEntryPalette StoreEntryGold
        {
            get { return _storeEntryGold; }
        }


        public StoreEntryPalette StoreEntryParagon
        {
            get { return _storeEntryParagon; }
        }


        /// <summary>
        /// AliasPalette is a struct, so each read returns a copy of the stored value.
        /// </summary>
        public AliasPalette FriendlyAlias
        {
            get { return _friendlyAlias; }
        }


        /// <summary>
        /// EnemyAlias returns the field spelled _enemtyAlias; the saved value is keyed on that
        /// spelling.
        /// </summary>
        public AliasPalette EnemyAlias
        {
            get { return _enemtyAlias; }
        }


        public AliasPalette LocalPlayerAlias
        {
            get { return _localPlayerAlias; }
        }


        /// <summary>
        /// DeathmatchModeColor and FuelFrenzyModeColor are the only two game mode colors defined
        /// here.
        /// </summary>
        public Color DeathmatchModeColor
        {
            get { return _deathmatchModeColor; }
        }

        public Color FuelFrenzyModeColor
        {
            get { return _fuelFrenzyModeColor; }
        }

        #endregion // Properties


        #region Data Members

        //Common
        [SerializeField] private Color _invalid;
        /// <summary>
        /// The Common group has no Header, so in the inspector these fields appear before the first
        /// titled section.
        /// </summary>
        [SerializeField] private Color _disabled;
        [SerializeField] private Color _black;
        [SerializeField] private Color _white;
        [SerializeField] private Color _yellow;
        [SerializeField] private Color _lightGrey;
        [SerializeField] private Color _grey;
        [SerializeField] private Color _darkGray;
        [SerializeField] private Color _red;
        [SerializeField] private Color _blue;
        [SerializeField] private Color _green;
        [SerializeField] private Color _teal;
        [SerializeField] private Color _gold;
        [SerializeField] private Color _purple;

        //Names
        [SerializeField] private Color _yellowName;
        [SerializeField] private Color _redNames;
        [SerializeField] private Color _blueNames;

        //Stats
        [SerializeField] private Color _damageReceived;
        [SerializeField] private Color _damageDealt;

        //Category Colors
        [SerializeField] private Color _categoryBar;
        [SerializeField] private Color _categoryTrim;

        //Radial
        [SerializeField] private Color _ammoCircleFill;
        [SerializeField] private Color _ammoCircleOverHeat;

        //Mod Menu related
        [SerializeField] private Color _playerInvisibleColor;
        [SerializeField] private Color _modScreenWhite;

        //Screen Flash
        [Header("Screen Flash")]
        [SerializeField] private Color _muzzle;
        [SerializeField] private Color _killed;
        [SerializeField] private Color _died;
        [SerializeField] private Color _activatePerk;
        [SerializeField] private Color _pickedUpShield;
        [SerializeField] private Color _pickupUpDoubleDamage;
        [SerializeField] private Color _pickedUpInvisibility;
        [SerializeField] private Color _pickedUpHealth;

        //Pickup Notification
        [Header("Pickup Notification")]
        [SerializeField] private Color _shieldText;
        [SerializeField] private Color _doubleDamageText;
        [SerializeField] private Color _invisibilityText;
        [SerializeField] private Color _healthText;

        //Perk Button
        [Header("Perk button")]
        [SerializeField] private Color _perkCooldown;

        //Scoreboard
        [Header("Scoreboard")]
        [SerializeField] private Color _scoreboardTeam1;
        [SerializeField] private Color _scoreboardTeam2;

        //Rarities
        [Header("Rarities")]
        [SerializeField] private WeaponCardPalette _common;
        [SerializeField] private WeaponCardPalette _rare;
        [SerializeField] private WeaponCardPalette _epic;
        [SerializeField] private WeaponCardPalette _legendary;

        //Weapon Selection
        [Header("Weapon Selection")]
        [SerializeField] private Color _redModStat;
        [SerializeField] private Color _greenModStat;
        /// <summary>
        /// Each button state holds its own background, glow, stroke and text colors, used as one
        /// set.
        /// </summary>
        [SerializeField] private ButtonState _equipButtonState;
        [SerializeField] private ButtonState _recycleButtonState;
        [SerializeField] private ButtonState _craftButtonState;
        [SerializeField] private ButtonState _disabledState;

        //Profile Cards
        [Header("Profile")]
        [SerializeField] private Color _profilePositiveColor;
        [SerializeField] private Color _profileNegativeColor;

        //Leaderboard
        [Header("Leaderboard")]
        [SerializeField] private Color _leaderboardHighlightColor;
        [SerializeField] private Color _leaderboardUnexpandedColor;
        [SerializeField] private Color _leaderbaordExpandedColor;
        [SerializeField] private Color _leaderboardGoldColor;
        [SerializeField] private Color _leaderboardSilverColor;
        [SerializeField] private Color _leaderboardBronzeColor;

        //Friends
        [Header("Friends")]
        [SerializeField] private Color _friendOnlineColor;
        [SerializeField] private Color _friendInGameColor;
        [SerializeField] private Color _friendOfflineColor;

        //Clans
        [Header("Clans")]
        [SerializeField] private Color[]   _clanColors;

        //Badges
        [Header("Badges")]
        [SerializeField] private Color _badgeLockedTintColor;

        //Medals
        [Header("Medals")]
        [SerializeField] private Color _medalLockedTintColor;

        //Store
        [Header("Store")]
        [SerializeField] StoreEntryPalette _storeEntryCommon;
        [SerializeField] StoreEntryPalette _storeEntryRare;
        [SerializeField] StoreEntryPalette _storeEntryEpic;
        [SerializeField] StoreEntryPalette _storeEntryLegendary;
        [SerializeField] StoreEntryPalette _storeEntryBlueprint;
        [SerializeField] StoreEntryPalette _storeEntryGold;
        [SerializeField] StoreEntryPalette _storeEntryParagon;

        //Alias Names
        [Header("Alias Name")]
        [SerializeField] private AliasPalette _friendlyAlias;
        [SerializeField] private AliasPalette _enemtyAlias;
        [SerializeField] private AliasPalette _localPlayerAlias;

        //Game Modes
        [Header("Game Modes")]
        [SerializeField] private Color _deathmatchModeColor;
        [SerializeField] private Color _fuelFrenzyModeColor;
        #endregion // Data Members
    }


    /// <summary>
    /// A four-color set for a button: background, glow, stroke and text. The colors are read
    /// through get-only properties, so callers cannot change them.
    /// </summary>
    [System.Serializable]
    public sealed class ButtonState
    {
        #region Properties

        public Color Background
        {
            get { return _background; }
        }


        public Color Glow
        {
            get { return _glow; }
        }


        public Color Text
        {
            get { return _text; }
        }


        public Color Stroke
        {
            get { return _stroke; }
        }

        #endregion // Properties


        #region Data Members

        /// <summary>
        /// The opaque white initializers apply when Unity creates a fresh instance; a value already
        /// saved in an asset replaces them when it loads.
        /// </summary>
        [SerializeField] private Color _background = Color.white;
        [SerializeField] private Color _glow = Color.white;
        [SerializeField] private Color _stroke = Color.white;
        [SerializeField] private Color _text = Color.white;

        #endregion // Data Members
    }


    /// <summary>
    /// Eight colors for one rarity's weapon card. Unlike ButtonState, the fields are public and can
    /// be changed, and each starts as transparent black.
    /// </summary>
    [System.Serializable]
    public sealed class WeaponCardPalette
    {
        [SerializeField] public Color WeaponName;
        [SerializeField] public Color NameBar;
        [SerializeField] public Color Stroke;
        [SerializeField] public Color TriHexBackground;
        [SerializeField] public Color TriHexStroke;
        [SerializeField] public Color TriHexGlow;
        [SerializeField] public Color CounterTriHexBackground;
        [SerializeField] public Color ModName;
    }

    /// <summary>
    /// Text and backing colors for one store entry, stored in public fields that can be changed.
    /// </summary>
    [System.Serializable]
    public class StoreEntryPalette
    {
        [SerializeField]
        public Color TextColor;

        [SerializeField]
        public Color BackingColor;
    }

    /// <summary>
    /// A serializable struct pairing text and background colors for a player name tag, with private
    /// fields behind read-only properties.
    /// </summary>
    [System.Serializable]
    public struct AliasPalette
    {
        #region Properties

        public Color Text
        {
            get { return _text; }
        }

        public Color Background
        {
            get { return _bakground; }
        }

        #endregion // Properties

        #region Data Members

        [SerializeField] private Color _text;
        /// <summary>
        /// Background returns _bakground, and Unity keys this field's saved value on that exact
        /// spelling.
        /// </summary>
        [SerializeField] private Color _bakground;

        #endregion // Data Members
    }
}
