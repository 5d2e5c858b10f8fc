/*
 * Declares read-only end-of-round data: stats, a new bounty slot, level, XP, valor, weapon types,
 * loadouts, and the local player's avatar, skin and weapon IDs.
 */
using NorviRio.Core;
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public interface IEndRoundRewardsViewModel
    {
        Source.Core.ArmajetClientService.RoundEndStats RoundEndStats { get; }

        BountySlot NewBounty { get; }

        int LevelID { get; }

        int XP { get; }
        
        int Valor { get; }

        PlayerWeaponType[] WeaponTypes { get; }

        int LocalPlayerAvatarID { get; }
        
        int LocalPlayerSkinID { get; }

        int LocalPlayerWeaponID { get; }

        LoadoutInfo[] Loadouts { get; }
    }
}
