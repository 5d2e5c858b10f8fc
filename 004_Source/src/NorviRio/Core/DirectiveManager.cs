/*
 * Advances per-round directive progress for human players when a player dies, receives a medal,
 * gets an assist or finishes a round. Each handler walks the player's RoundDirectiveProgresses. It
 * skips slots whose DirectiveID is -1 and entries of another archetype. It then switches on the
 * subtype to decide whether the event satisfies the entry's RequirementID, and adds one to
 * Progress on a match. Archetype and subtype pairs that cannot fit the event are logged as errors
 * and not counted. Every public handler returns at once for custom games, so they never record
 * progress.
 */
using Neon.Core.GameEngine;
using SYBEVAN.WebServices.Data;
using System;

namespace NorviRio.Core
{
    public static class DirectiveManager
    {
        /// <summary>
        /// Function - OnPlayerDied, raise the progress value for relevant directives on player death.
        /// </summary>
        /// <param name="gameInstance"></param>
        /// <param name="deathInfo"></param>
        public static void OnPlayerDied(NorviRioCore gameInstance, PlayerDeathInfo deathInfo)
        {
            // Death -> Only valid for "You Die" and maybe other custom directives added in the future.
            BasePlayerController player = deathInfo.Instigator;

            // Progress is read from deathInfo.Instigator. Custom games, a null instigator and
            // non-human instigators all leave every directive untouched.
            if (gameInstance.IsCustom || (player is null || !player.IsHuman))
                return;

            var progressArray = player.RoundDirectiveProgresses;
            for (int i = 0; i < progressArray.Length; i++)
            {
                // If it's not a valid Directive, ignore.
                if (progressArray[i].DirectiveID == -1 || progressArray[i].Archetype != DirectiveArchetype.You)
                    continue;
                // This starts false, so logged subtypes and unmet requirements leave Progress as
                // it was.
                bool canIncrement = false;
                switch (progressArray[i].Subtype)
                {
                    // Die (globally)
                    case DirectiveSubtype.None:
                        canIncrement = true;
                        break;
                    // Die (to/in) specific game mode
                    case DirectiveSubtype.GameMode:
                        // Counts only when the running mode matches. For example, RequirementID 3
                        // counts deaths only while ModeInfo.ID is 3.
                        canIncrement = gameInstance.GameMode.ModeInfo.ID == progressArray[i].RequirementID;
                        break;
                    // Die (to) weapon type (handgun/primary)
                    case DirectiveSubtype.DieToWeaponClass:
                        // RequirementID 1 selects primary weapons. Any other value, such as 0,
                        // selects non-primary weapons.
                        bool isPrimary = progressArray[i].RequirementID == 1;
                        // The null-conditional chain gives null when the weapon info or its type
                        // is missing. Null never equals a bool, so such deaths never count for
                        // this subtype.
                        if (deathInfo.WeaponInfo?.WeaponType?.IsPrimary == isPrimary)
                        {
                            canIncrement = true;
                        }
                        break;
                    // Die (to) specific weapon
                    case DirectiveSubtype.DieToWeapon:
                        // A missing WeaponInfo yields null, which never equals the integer
                        // RequirementID, so the death is not counted.
                        if (deathInfo.WeaponInfo?.WeaponTypeID == progressArray[i].RequirementID)
                        {
                            canIncrement = true;
                        }
                        break;
                    // Get medal 
                    case DirectiveSubtype.Medal:
                        // A death cannot satisfy a medal requirement, so this pairing is reported
                        // and nothing is counted.
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(player, progressArray[i].Archetype, progressArray[i].Subtype));
                        break;
                    default:
                        // Unknown subtypes are logged with the type and member names so the bad
                        // entry can be traced, and progress stays unchanged.
                        gameInstance.Engine.Logger.LogError($"{typeof(RoundDirectiveProgress)}.{nameof(RoundDirectiveProgress.Subtype)} is unrecognized: {progressArray[i].Subtype}");
                        break;
                }
                if (canIncrement == true)
                {
                    progressArray[i].Progress += 1;
                }
            }
        }

        /// <summary>
        /// Function - OnMedalGiven, raise the progress value for medal directive on.
        /// </summary>
        public static void OnMedalGiven(NorviRioCore gameInstance, BasePlayerController medalAwardee, AwardMedalType medal)
        {
            // Medal Received -> ONLY valid for "Medal" type.
            if (gameInstance.IsCustom || !medalAwardee.IsHuman)
                return;

            // The awardee must be non-null, because IsHuman is read above without a null check.
            var progressArray = medalAwardee.RoundDirectiveProgresses;

            for (int i = 0; i < progressArray.Length; i++)
            {
                // If it's not a valid Directive, ignore.
                if (progressArray[i].DirectiveID == -1 || progressArray[i].Archetype != DirectiveArchetype.Medal)
                    continue;
                bool canIncrement = false;
                // Only None (any medal) and Medal (one specific medal) can count here. Every other
                // subtype is an invalid pairing with the Medal archetype and is logged.
                switch (progressArray[i].Subtype)
                {
                    // Get any medal
                    case DirectiveSubtype.None:
                        canIncrement = true;
                        break;
                    // Specific game mode
                    case DirectiveSubtype.GameMode:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(medalAwardee, progressArray[i].Archetype, progressArray[i].Subtype));
                        break;
                    // Die (to) weapon type (handgun/primary)
                    case DirectiveSubtype.DieToWeaponClass:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(medalAwardee, progressArray[i].Archetype, progressArray[i].Subtype));
                        break;
                    // Die (to) specific weapon
                    case DirectiveSubtype.DieToWeapon:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(medalAwardee, progressArray[i].Archetype, progressArray[i].Subtype));
                        break;
                    // Get medal 
                    case DirectiveSubtype.Medal:
                        // Compares the medal's underlying integer with RequirementID. For example,
                        // a medal whose enum value is 4 advances only entries with RequirementID
                        // 4.
                        canIncrement = (int)medal == progressArray[i].RequirementID;
                        break;
                    default:
                        gameInstance.Engine.Logger.LogError($"{typeof(RoundDirectiveProgress)}.{nameof(RoundDirectiveProgress.Subtype)} is unrecognized: {progressArray[i].Subtype}");
                        break;
                }
                if (canIncrement == true)
                {
                    progressArray[i].Progress += 1;
                }
            }
        }

        /// <summary>
        /// Function - OnAssist, raise the progress value for assist directives when bonus is awarded to # of players.
        /// </summary>
        /// <param name="gameInstance"></param>
        /// <param name="assistant"></param>
        public static void OnAssist(NorviRioCore gameInstance, BasePlayerController assistant)
        {
            // Same early exits as the other handlers: custom games and non-human assistants are
            // ignored. The assistant must not be null.
            if (gameInstance.IsCustom || !assistant.IsHuman)
                return;

            var progressArray = assistant.RoundDirectiveProgresses;

            for (int i = 0; i < progressArray.Length; i++)
            {
                // If it's not a valid Directive, ignore.
                if (progressArray[i].DirectiveID == -1 || progressArray[i].Archetype != DirectiveArchetype.Assist)
                    continue;
                bool canIncrement = false;
                // Assist entries accept only the None subtype, so each assist adds exactly one.
                // Every other subtype is logged as an invalid pairing.
                switch (progressArray[i].Subtype)
                {
                    // Any assist
                    case DirectiveSubtype.None:
                        canIncrement = true;
                        break;
                    // Specific game mode
                    case DirectiveSubtype.GameMode:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(assistant, progressArray[i].Archetype, progressArray[i].Subtype));
                        break;
                    // Die (to) weapon type (handgun/primary)
                    case DirectiveSubtype.DieToWeaponClass:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(assistant, progressArray[i].Archetype, progressArray[i].Subtype));
                        break;
                    // Die (to) specific weapon
                    case DirectiveSubtype.DieToWeapon:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(assistant, progressArray[i].Archetype, progressArray[i].Subtype));
                        break;
                    // Get medal 
                    case DirectiveSubtype.Medal:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(assistant, progressArray[i].Archetype, progressArray[i].Subtype));
                        break;
                    default:
                        gameInstance.Engine.Logger.LogError($"{typeof(RoundDirectiveProgress)}.{nameof(RoundDirectiveProgress.Subtype)} is unrecognized: {progressArray[i].Subtype}");
                        break;
                }
                if (canIncrement == true)
                {
                    progressArray[i].Progress += 1;
                }
            }
        }

        /// <summary>
        /// Works out the round's winner once, then evaluates each player's Play and Score
        /// directives against it.
        /// </summary>
        public static void OnRoundOver(NorviRioCore gameInstance)
        {
            if (gameInstance.IsCustom)
                return;

            IGameMode mode = gameInstance.GameMode;
            bool isTeamBased = mode.IsTeamBased;
            // Team modes fill winningTeam and leave winningPlayer null. Other modes fill
            // winningPlayer and use GameTeam.None, so only one of the two is used later.
            GameTeam winningTeam = isTeamBased ? mode.GetWinningTeam() : GameTeam.None;
            BasePlayerController winningPlayer = isTeamBased ? null : mode.GetWinningPlayer(out _);

            var players = gameInstance.Players;
            // Every player is passed, bots included. The per-player method drops non-humans
            // itself.
            for (int i = 0; i < players.Count; i++)
            {
                OnRoundOverForPlayer(gameInstance, players[i], mode, isTeamBased, winningTeam, winningPlayer);
            }
        }

        /// <summary>
        /// Play entries advance for every human player each round. Score entries also need that
        /// player or their team to have won.
        /// </summary>
        private static void OnRoundOverForPlayer(NorviRioCore gameInstance, BasePlayerController player, IGameMode gameMode, bool isTeamBased, GameTeam winningTeam, BasePlayerController winningPlayer)
        {
            // Bots never gain progress. Custom games were already filtered out in OnRoundOver.
            if (!player.IsHuman)
                return;

            var progressArray = player.RoundDirectiveProgresses;
            for (int i = 0; i < progressArray.Length; i++)
            {
                // If it's not a valid Directive, ignore.
                if (progressArray[i].DirectiveID == -1)
                    continue;

                DirectiveArchetype directiveType = progressArray[i].Archetype;
                DirectiveSubtype directiveSubtype = progressArray[i].Subtype;

                // If we aren't valid directive types to increment, ignore.
                if (directiveType != DirectiveArchetype.Play
                    && directiveType != DirectiveArchetype.Score)
                    continue;

                bool canIncrement = false;
                // One switch decides whether either archetype is eligible. The Score win check is
                // applied only afterwards.
                switch (directiveSubtype)
                {
                    // Any round
                    case DirectiveSubtype.None:
                        canIncrement = true;
                        break;
                    // Specific game mode
                    case DirectiveSubtype.GameMode:
                        // Mode-bound entries count only when the ID of the mode that just ended
                        // equals RequirementID.
                        canIncrement = gameMode.ModeInfo.ID == progressArray[i].RequirementID;
                        break;
                    // Die (to) weapon type (handgun/primary)
                    case DirectiveSubtype.DieToWeaponClass:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(player, directiveType, directiveSubtype));
                        break;
                    // Die (to) specific weapon
                    case DirectiveSubtype.DieToWeapon:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(player, directiveType, directiveSubtype));
                        break;
                    // Get medal 
                    case DirectiveSubtype.Medal:
                        gameInstance.Engine.Logger.LogError(GenerateIncompatibleTypesMessage(player, directiveType, directiveSubtype));
                        break;
                    default:
                        gameInstance.Engine.Logger.LogError($"{typeof(RoundDirectiveProgress)}.{nameof(RoundDirectiveProgress.Subtype)} is unrecognized: {directiveSubtype}");
                        break;
                }
                if (canIncrement == true)
                {
                    // If it is a Score directive, we need to check if the given player is on the winning team.
                    if (directiveType == DirectiveArchetype.Score)
                    {
                        // In team modes CompareTeam against the winning team decides. Otherwise
                        // the player must be winningPlayer itself, compared with ==.
                        if (isTeamBased ? player.CompareTeam(winningTeam) : player == winningPlayer)
                        {
                            progressArray[i].Progress += 1;
                        }
                    }
                    else
                    {
                        // Play entries advance whenever the subtype matched, win or lose.
                        progressArray[i].Progress += 1;
                    }
                }
            }
        }

        private static string GenerateIncompatibleTypesMessage(BasePlayerController player, DirectiveArchetype archetype, DirectiveSubtype subtype)
        {
            // Shared text for impossible archetype and subtype pairs. The UserID shows which
            // player's directive data is inconsistent.
            return $"Player {player.UserID} has incompatible type pair: {nameof(DirectiveArchetype)}.{archetype} and {nameof(DirectiveSubtype)}.{subtype}";
        }
    }
}
