using System;
using System.Collections.Generic;
using System.Globalization;
using Neon.Core;
using Neon.Core.IO;
using NorviRio.Core;
using Source.Core.WebServices.Data;

namespace NorviRio.Server
{
    /// <summary>
    /// The room's commands: the "/sv_..." text that admins send as chat and that the game hands
    /// on through NorviRioCore.InvokeRoomCommand, for what no [Command] of the game itself does.
    /// Arguments arrive as text; a missing or malformed one throws, and the caller logs it.
    /// </summary>
    public sealed partial class ArmajetRoom
    {
        private void BindCommands()
        {
            AddCommandListener("sv_add_bot", CmdAddBot);
            AddCommandListener("sv_remove_bot", CmdRemoveBot);
            AddCommandListener("sv_create_bot_at", CmdCreateBotAt);
            AddCommandListener("sv_bot_difficulty", CmdBotDifficulty);
            AddCommandListener("sv_start_game", CmdStartGame);
            AddCommandListener("sv_end_game", CmdEndGame);
            AddCommandListener("sv_add_time", CmdAddTime);
            AddCommandListener("sv_change_map", CmdChangeMap);
            AddCommandListener("sv_kill", CmdKill);
            AddCommandListener("sv_give_weapon", CmdGiveWeapon);
            AddCommandListener("sv_change_perk", CmdChangePerk);
            AddCommandListener("sv_max_perk_charge", CmdMaxPerkCharge);
            AddCommandListener("sv_set_loadout", CmdSetLoadout);
            AddCommandListener("sv_force_bounty", args => ForceBounty(ParsePlayer(args, 0), BOUNTY_DURATION));
            AddCommandListener("sv_force_bounty_infinite", args => ForceBounty(ParsePlayer(args, 0), double.PositiveInfinity));
        }

        /// <summary>
        /// /sv_add_bot count
        /// </summary>
        private void CmdAddBot(List<string> args)
        {
            AddBots(ParseInt(args, 0));
        }

        /// <summary>
        /// /sv_remove_bot count; more than there are removes them all.
        /// </summary>
        private void CmdRemoveBot(List<string> args)
        {
            _game.RemoveBots(ParseInt(args, 0));
        }

        /// <summary>
        /// /sv_create_bot_at "spawn anchor" godMode health preventRespawn allowHealthRecharge
        /// disableSelfDamage team, where team is Enemy or Ally (of the human players) or a team
        /// name. The bot's character appears at the named anchor.
        /// </summary>
        private void CmdCreateBotAt(List<string> args)
        {
            string anchorName = args[0];
            bool godMode = ParseBool(args, 1);
            int health = ParseInt(args, 2);
            bool preventRespawn = ParseBool(args, 3);
            bool allowRechargeHP = ParseBool(args, 4);
            bool disableSelfDamage = ParseBool(args, 5);
            GameTeam team = ParseTeam(args[6]);

            PlayerSpawnAnchor anchor = null;
            List<PlayerSpawnAnchor> anchors = new List<PlayerSpawnAnchor>();
            _game.GameArena.FindAnchorsOfType(anchors);
            for (int i = 0; i < anchors.Count; i++)
            {
                if (anchors[i].Name == anchorName)
                {
                    anchor = anchors[i];
                    break;
                }
            }
            if (anchor == null)
            {
                DebugLogger.LogWarning("sv_create_bot_at: no spawn anchor named {0}", anchorName);
            }

            BotPlayerController bot = CreateBot(team);
            if (bot == null)
            {
                DebugLogger.LogWarning("sv_create_bot_at: no bot left to create");
                return;
            }
            bot.GodMode = godMode;
            if (bot.SelectedLoadoutIndex < 0)
            {
                bot.SelectLoadout(0);
            }
            _game.CreatePawn(bot, anchor, health, preventRespawn, allowRechargeHP, disableSelfDamage);
        }

        /// <summary>
        /// /sv_bot_difficulty tutorial|easy|medium|hard|still|quiet|jumping, for every bot.
        /// </summary>
        private void CmdBotDifficulty(List<string> args)
        {
            BotBehavior behavior = (BotBehavior)Enum.Parse(typeof(BotBehavior), args[0], true);
            for (int i = 0; i < _game.Bots.Count; i++)
            {
                _game.Bots[i].Behavior = behavior;
            }
        }

        /// <summary>
        /// /sv_start_game: the countdown to the match starts now.
        /// </summary>
        private void CmdStartGame(List<string> args)
        {
            GameState state = _game.GameMode.State;
            if (state == GameState.Idle || state == GameState.Skirmish || state == GameState.GameOver)
            {
                _game.GameMode.BeginStarting();
            }
        }

        /// <summary>
        /// /sv_end_game: the match is over now.
        /// </summary>
        private void CmdEndGame(List<string> args)
        {
            if (_game.GameMode.State != GameState.GameOver)
            {
                _game.GameMode.EndGame();
            }
        }

        /// <summary>
        /// /sv_add_time seconds; negative takes time off.
        /// </summary>
        private void CmdAddTime(List<string> args)
        {
            _game.GameMode.AddGameTime(ParseFloat(args, 0));
        }

        /// <summary>
        /// /sv_change_map mapID: the match starts over on that map, in the same mode.
        /// </summary>
        private void CmdChangeMap(List<string> args)
        {
            int mapID = ParseInt(args, 0);
            if (_game.GameData.GetMap(mapID) == null)
            {
                DebugLogger.LogWarning("sv_change_map: unknown map {0}", mapID);
                return;
            }

            GameMode modeInfo = _game.GameMode.ModeInfo;
            _game.ClearAllPawns();
            _game.ClearAllOwnables();
            _game.GameMode.Teardown();
            // The map is loaded before the mode because InitGameMode reads the current map.
            _game.LoadMap(mapID);
            _game.InitGameMode(modeInfo);
            ReportState();
        }

        /// <summary>
        /// /sv_kill playerID
        /// </summary>
        private void CmdKill(List<string> args)
        {
            CharacterEntity character = ParsePlayer(args, 0)?.ControlledEntity as CharacterEntity;
            if (character != null)
            {
                character.ReceiveMessage(new DamageMessage(9999, 0f, 0f, false, null, null, null, Vector2D.Zero));
            }
        }

        /// <summary>
        /// /sv_give_weapon playerID weaponID: the weapon takes its slot (primary or secondary) in
        /// the player's active loadout.
        /// </summary>
        private void CmdGiveWeapon(List<string> args)
        {
            BasePlayerController player = ParsePlayer(args, 0);
            Weapon weapon = _game.GameData.GetWeapon(ParseInt(args, 1));
            if (player == null || weapon == null || player.Loadouts.Count == 0)
            {
                return;
            }

            int index = player.SelectedLoadoutIndex >= 0 && player.SelectedLoadoutIndex < player.Loadouts.Count ? player.SelectedLoadoutIndex : 0;
            LoadoutInfo current = player.Loadouts[index];
            bool isPrimary = weapon.WeaponType == null || weapon.WeaponType.IsPrimary;
            LoadoutInfo loadout = isPrimary ? new LoadoutInfo(weapon, current.SecondaryWeapon) : new LoadoutInfo(current.PrimaryWeapon, weapon);
            player.Loadouts[index] = loadout;

            CharacterEntity character = player.ControlledEntity as CharacterEntity;
            if (character != null && index == player.SelectedLoadoutIndex)
            {
                character.SetLoadout(loadout);
            }

            SendLoadouts(null, new List<BasePlayerController>() { player });
        }

        /// <summary>
        /// /sv_change_perk playerID perkID
        /// </summary>
        private void CmdChangePerk(List<string> args)
        {
            BasePlayerController player = ParsePlayer(args, 0);
            Perk perk = _game.GameData.GetPerk(ParseInt(args, 1));
            if (player != null && perk != null)
            {
                player.EquippedPerk = perk;
            }
        }

        /// <summary>
        /// /sv_max_perk_charge playerID
        /// </summary>
        private void CmdMaxPerkCharge(List<string> args)
        {
            BasePlayerController player = ParsePlayer(args, 0);
            if (player != null)
            {
                player.AddPerkCharge(_game.Config.PerkChargeMax);
            }
        }

        /// <summary>
        /// /sv_set_loadout playerID loadoutIndex
        /// </summary>
        private void CmdSetLoadout(List<string> args)
        {
            BasePlayerController player = ParsePlayer(args, 0);
            if (player != null)
            {
                player.SelectLoadout(ParseInt(args, 1));
            }
        }

        /// <summary>
        /// Gives the player a bounty on a random opponent, for the given seconds, and tells the
        /// player's client who the target is.
        /// </summary>
        private void ForceBounty(BasePlayerController hunter, double duration)
        {
            if (hunter == null)
            {
                return;
            }

            List<BasePlayerController> candidates = new List<BasePlayerController>();
            for (int i = 0; i < _game.Players.Count; i++)
            {
                BasePlayerController other = _game.Players[i];
                if (other != hunter && (!_game.GameMode.IsTeamBased || !other.CompareTeam(hunter)))
                {
                    candidates.Add(other);
                }
            }
            if (candidates.Count == 0)
            {
                DebugLogger.LogWarning("No bounty target for player {0}", hunter.Name);
                return;
            }

            BasePlayerController target = candidates[_game.RNG.Next(0, candidates.Count)];
            hunter.BountyTarget = target;
            hunter.BountyTargetExpireTime = _game.Engine.NetworkTime + duration;
            hunter.WaitingToAssignBounty = false;

            if (hunter.OwnerClient != null)
            {
                DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgBountyAvailable);
                msg.WriteUInt16(target.PlayerID);
                msg.WriteVarInt32(0); // pack
                msg.WriteDouble(hunter.BountyTargetExpireTime);
                msg.WriteVarInt16(0); // balance
                EndMessage(hunter.OwnerClient, msg, QoSChannel.Reliable);
            }
        }

        #region Arguments

        private BasePlayerController ParsePlayer(List<string> args, int index)
        {
            return _game.FindPlayerByID(ushort.Parse(args[index], CultureInfo.InvariantCulture));
        }

        private static int ParseInt(List<string> args, int index)
        {
            return int.Parse(args[index], CultureInfo.InvariantCulture);
        }

        private static float ParseFloat(List<string> args, int index)
        {
            return float.Parse(args[index], CultureInfo.InvariantCulture);
        }

        private static bool ParseBool(List<string> args, int index)
        {
            return bool.Parse(args[index]);
        }

        /// <summary>
        /// Enemy and Ally are relative to the human players; anything else names a team.
        /// </summary>
        private GameTeam ParseTeam(string text)
        {
            GameTeam humanTeam = GameTeam.None;
            for (int i = 0; i < _game.Players.Count; i++)
            {
                if (_game.Players[i].IsHuman)
                {
                    humanTeam = _game.Players[i].Team;
                    break;
                }
            }

            if (string.Equals(text, "Ally", StringComparison.OrdinalIgnoreCase))
            {
                return humanTeam;
            }
            if (string.Equals(text, "Enemy", StringComparison.OrdinalIgnoreCase))
            {
                return humanTeam == GameTeam.Team1 ? GameTeam.Team2 : GameTeam.Team1;
            }
            return (GameTeam)Enum.Parse(typeof(GameTeam), text, true);
        }

        #endregion
    }
}
