/*
 * Defines screen IDs with explicit values, along with screen transition kinds and screen
 * placements. Because Back is 0, any ScreenId left unset reads as Back.
 */
namespace Source.Game.UI.Menus
{
    public enum ScreenId
    {
        /// <summary>
        /// Denotes special back screen
        /// </summary>
        Back = 0,
        
        Home = 1, 

        Armory = 2, 
        Store = 3, 
        Clan = 4,  
        Profile = 5,
        Lobby = 6,

        /// <summary>
        /// The values skip 7 here and 9 and 10 below, so a new screen needs an unused number and
        /// must not reuse one of these.
        /// </summary>
        ModSelection = 8,        
        EndRoundRewards = 11,        
        BountyBoxOpen = 12,  
        CustomGames = 13,
        BlueprintComplete = 14,
        Leaderboard = 15,
        SeasonStart = 16,
        SeasonResults = 17,
        Settings = 18,
        Medals = 19,
        Badges = 20,
        Challenges = 21,
        ClanSearch = 22,
        ClanEdit = 23,
        ClanTagEdit = 24,
        ClanNameChange = 25,
        ClanRoster = 26,
        ArmoryWeaponList = 27,
        ArmoryPilot = 28,
    }

    /// <summary>
    /// Push is the zero value, so an unset transition reads as Push.
    /// </summary>
    public enum ScreenTransitionType
    {
        Push,
        Pop,
        Scroll   
    }
    
    /// <summary>
    /// InView is the zero value, so a MenuChangeData whose FromPlacement is never set reads as
    /// InView.
    /// </summary>
    public enum ScreenPlacement
    {
        InView,
        Above,
        Right,
        Below,
        Left
    }    
}
