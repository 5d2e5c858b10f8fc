/*
 * Console commands let an operator change a running match directly: scores, time scale, force
 * scale, the tutorial step, cheat flags and per-player values. The engine's command system picks
 * up each [Command] method when the core calls Engine.BindCommands, and the context flags set
 * whether a command runs on the server, the client or both. Most commands take a player ID and
 * resolve it through FindPlayerByID against the shared player map. They return quietly when no
 * player matches, then write to the controller or to its controlled entity cast to
 * CharacterEntity. InvokeRoomCommand passes a text command on to any OnExecuteCommand subscriber.
 */
using Neon;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Server;
using Neon.Core.IO;
using Neon.Core.GameEngine;
using Neon.Core.Entities;
using Neon.Core.Server.CommandSystem;

namespace NorviRio.Core
{
	public partial class NorviRioCore
	{
        /// <summary>
        /// Sets the scores.
        /// </summary>
        /// <param name="team1Score">Team 1 score.</param>
        /// <param name="team2Score">Team 2 score.</param>
		[Command("sv_set_scores", CommandContext.Server)]
		public void CmdSetScores(int team1Score, int team2Score)
		{
			// Both values are stored on the active mode exactly as given, with no clamping, so
			// negative or out-of-order scores are accepted.
			GameMode.Team1Score = team1Score;
			GameMode.Team2Score = team2Score;
		}

        /// <summary>
        /// Does an airstrike.
        /// </summary>
        /// <param name="playerID">Player identifier.</param>
        /// <param name="weaponID">Weapon identifier.</param>
		[Command("sv_airstrike", CommandContext.Server)]
		public void CmdDoAirstrike(ushort playerID, int weaponID)
		{
			BasePlayerController instigator = this.FindPlayerByID(playerID);
			if (instigator == null)
				return;

			// This overload checks whether the current mode is GameModeFTUE and narrows the strike
			// span if so. The strike is then queued for Tick and announced to clients.
			StartAirstrike(instigator, weaponID);
		}

        /// <summary>
        /// Sets the minimum player health.
        /// </summary>
        /// <param name="playerID">Player identifier.</param>
        /// <param name="minHP">Minimum health.</param>
		[Command("sv_min_hp", CommandContext.Server)]
		public void CmdMinHP(ushort playerID, int minHP)
		{
			BasePlayerController player = this.FindPlayerByID(playerID);
			if (player == null)
				return;

			// The value is stored on the current pawn, not on the controller, so it applies to
			// that CharacterEntity object only.
			if (player.ControlledEntity != null)
			{
				(player.ControlledEntity as CharacterEntity).MinHealth = minHP;
			}
		}

		[Command("sv_set_timescale", CommandContext.Server)]
		public void CmdSetTimescale(float timescale)
		{
			// A zero tween duration and zero reverse delay make this a hard switch. On the server,
			// sendToClient defaults to true, so the new scale is also broadcast in a SetTimeScale
			// message.
			ChangeTimeScale(timescale, 0.0f, 0.0f);
		}

		[Command("sv_set_velocity", CommandContext.Client | CommandContext.Server)]
		public void CmdSetVelocity(ushort playerID, float velX, float velY)
		{
			BasePlayerController player = this.FindPlayerByID(playerID);
			if (player == null)
				return;

			// velX and velY become the pawn's velocity vector as a whole, replacing the current
			// motion rather than adding to it.
			if (player.ControlledEntity != null)
			{
				(player.ControlledEntity as CharacterEntity).Velocity = new Vector2D(velX, velY);
			}
		}

        /// <summary>
        /// Sets infinite jetpack fuel.
        /// </summary>
        /// <param name="playerID">Player identifier.</param>
        /// <param name="enable">If set to <c>true</c>, enable.</param>
		[Command("sv_infinite_jetpack", CommandContext.Client | CommandContext.Server)]
		public void CmdInfiniteJetpack(ushort playerID, bool enable)
		{
			BasePlayerController player = this.FindPlayerByID(playerID);
			if (player == null)
				return;

			// Only a player who currently controls a pawn is affected; the flag lives on that
			// CharacterEntity.
			if (player.ControlledEntity != null)
			{
				(player.ControlledEntity as CharacterEntity).InfiniteJetpack = enable;
			}
		}

		[Command("cl_freeze_input", Neon.Core.Server.CommandSystem.CommandContext.Client)]
		public void CmdFreezeInput(ushort playerID, bool freeze)
		{
			BasePlayerController player = this.FindPlayerByID(playerID);
			if (player == null)
				return;

			if (player.ControlledEntity != null)
			{
				// Unlike the other per-player commands, this writes DisableInputs on the
				// controlled entity itself, so it needs no CharacterEntity cast and works for any
				// pawn type.
				player.ControlledEntity.DisableInputs = freeze;
			}
		}

		[Command("cl_request_spectate", Neon.Core.Server.CommandSystem.CommandContext.Client)]
		public void CmdRequestSpectate()
		{
			// The ClientToggleSpectate message carries only its type with no payload, and it goes
			// on the unreliable channel, so a dropped packet means the request is not made.
			var msg = Engine.ClientContext.BeginMessage((ushort)GameMessageType.ClientToggleSpectate);
			Engine.ClientContext.EndMessage(msg, QoSChannel.Unreliable);
		}

        /// <summary>
        /// Sets whether the knockback ability is disabled for a player.
        /// </summary>
        /// <param name="playerID">Player identifier.</param>
        /// <param name="disabled">If set to <c>true</c> disabled.</param>
		[Command("sv_disable_extforce", CommandContext.Client | CommandContext.Server)]
		private void CmdDisableExtforce(ushort playerID, bool disabled)
		{
			BasePlayerController player = this.FindPlayerByID(playerID);
			if (player == null)
				return;

			if (player.ControlledEntity != null)
			{
				CharacterEntity character = player.ControlledEntity as CharacterEntity;
				// The flag is stored on the pawn, so it covers the current character only.
				character.DisableAddForce = disabled;
			}
		}

        /// <summary>
        /// Sets the weapon multiplier.
        /// </summary>
        /// <param name="playerID">Player identifier.</param>
        /// <param name="multiplier">Multiplier.</param>
        /// <param name="secondary">If set to <c>true</c> secondary.</param>
		[Command("sv_set_multiplier", CommandContext.Client | CommandContext.Server)]
		private void CmdSetWeaponMultiplier(ushort playerID, float multiplier, bool secondary)
		{
			BasePlayerController player = this.FindPlayerByID(playerID);
			if (player == null)
				return;

			if (player.ControlledEntity != null)
			{
				CharacterEntity character = player.ControlledEntity as CharacterEntity;
				// The secondary flag picks which weapon context gets the multiplier, and the other
				// context keeps its value.
				if (secondary)
				{
					character.SecondaryWeaponContext.Multiplier = multiplier;
				}
				else
				{
					character.PrimaryWeaponContext.Multiplier = multiplier;
				}
			}
		}

        /// <summary>
        /// Sets the jetpack fuel.
        /// </summary>
        /// <param name="playerID">Player identifier.</param>
        /// <param name="fuel">Fuel.</param>
		[Command("sv_set_fuel", CommandContext.Client | CommandContext.Server)]
		private void CmdSetFuel(ushort playerID, float fuel)
		{
			BasePlayerController player = this.FindPlayerByID(playerID);
			// The null-conditional covers both a missing player and a player without a pawn in a
			// single check.
			if (player?.ControlledEntity != null)
			{
				CharacterEntity character = player.ControlledEntity as CharacterEntity;
				character.SetFuel(fuel);
			}
		}

        /// <summary>
        /// Sets the weapon's active secondary charge to max.
        /// </summary>
        /// <param name="playerID">Player identifier.</param>
		[Command("sv_refresh_secondary", CommandContext.Server)]
		private void RefreshSecondary(ushort playerID)
		{
			BasePlayerController player = this.FindPlayerByID(playerID);
			if (player?.ControlledEntity != null)
			{
				CharacterEntity character = player.ControlledEntity as CharacterEntity;
				// This is server-only, unlike sv_set_fuel above, which is also allowed in client
				// context.
				character.ResetSecondaryWeaponCharge();
			}
		}

        /// <summary>
        /// Sets the weapon regen multiplier.
        /// </summary>
        /// <param name="playerID">Player identifier.</param>
        /// <param name="multiplier">Multiplier.</param>
        /// <param name="secondary">If set to <c>true</c> secondary.</param>
		[Command("sv_set_regen_multiplier", CommandContext.Client | CommandContext.Server)]
		private void CmdSetWeaponRegenMultiplier(ushort playerID, float multiplier, bool secondary)
		{
			BasePlayerController player = this.FindPlayerByID(playerID);
			if (player == null)
				return;

			if (player.ControlledEntity != null)
			{
				CharacterEntity character = player.ControlledEntity as CharacterEntity;
				if (secondary)
				{
					// This picks the context the same way as sv_set_multiplier but writes
					// RegenMultiplier instead of Multiplier.
					character.SecondaryWeaponContext.RegenMultiplier = multiplier;
				}
				else
				{
					character.PrimaryWeaponContext.RegenMultiplier = multiplier;
				}
			}
		}

		[Command("sv_force_scale", CommandContext.Server)]
		public void CmdSetPlayerForceScale(float scale)
		{
			// The value goes into the room config object that the whole match reads, so it affects
			// every player, not one.
			Config.PlayerForceScale = scale;
		}

		[Command("sv_bot_target", CommandContext.Server)]
		public void CmdBotTarget(ushort playerID)
		{
			var player = FindPlayerByID(playerID);
			// The reference is built even when the ID matches nobody, in which case it wraps a
			// null player.
			_cheatSettings.BotTargetOverride = new Neon.Core.GameEngine.GameEntityReference<BasePlayerController>(player);
		}

		[Command("sv_god", CommandContext.Server)]
		public void CmdGod(ushort playerID, bool enabled)
		{
			var player = FindPlayerByID(playerID);
			if (player != null)
			{
				// The flag is stored on the controller rather than on the pawn.
				player.GodMode = enabled;
			}
		}

		[Command("sv_quad_dmg", CommandContext.Server)]
		public void CmdQuadDamage(ushort playerID, bool enabled)
		{
			var player = FindPlayerByID(playerID);
			if (player != null)
			{
				player.QuadDamage = enabled;
			}
		}

		[Command("sv_give_xp", CommandContext.Server)]
		public void CmdGiveXP(ushort playerID, int score)
		{
			var player = FindPlayerByID(playerID);
			if (player != null)
			{
				// The same amount goes to score and to perk charge. For example, 100 adds 100 to
				// each. Here the charge gets the raw amount, while NotifyPlayerDeath scales it by
				// PerkChargeMultiplier.
				player.Score += score;
				player.AddPerkCharge(score);
			}
		}

		[Command("sv_force_jetpackdeath", CommandContext.Server)]
		public void CmdForceJetpackDeath()
		{
			// The command toggles rather than sets, so running it twice restores each character's
			// previous flag. It walks every registered player.
			foreach(var player in _playerMap.Values)
			{
				var character = player.ControlledEntity as CharacterEntity;
				character.ForceJetpackDeath = !character.ForceJetpackDeath;
			}
		}

		[Command("sv_fire_fuel_cells", CommandContext.Server)]
		public void CmdFireFuelCells(ushort playerID)
		{
			var player = FindPlayerByID(playerID);
			if (player != null)
			{
				// This also toggles per call, so repeating the command with the same ID switches
				// the debug flag back.
				player.DebugFireFuelCells = !player.DebugFireFuelCells;
			}
		}

		/// <summary>
		/// InitGameMode refuses any mode template that is not an ILogicalEntity, so this cast holds
		/// for every mode it installed.
		/// </summary>
		[Command("sv_set_ftue_step", CommandContext.Client | CommandContext.Server)]
		public void CmdSetFTUEStep(int step)
		{
			((ILogicalEntity)this.GameMode).SendMessage(new FTUEStepMessageData() { StepIndex = step });
		}

		[Command("sv_set_perk_charge_multiplier", CommandContext.Client | CommandContext.Server)]
		public void CmdSetPerkChargeMultiplier(ushort playerID, float value)
		{
			var player = FindPlayerByID(playerID);
			if (player != null)
			{
				// The multiplier is stored on the controller, so it outlives the current pawn.
				player.PerkChargeMultiplier = value;
			}
		}

		public void InvokeRoomCommand(string command)
		{
			// Nothing happens when no handler has subscribed. Otherwise the subscriber gets the
			// raw command string unchanged.
			if (OnExecuteCommand == null)
			{
				return;
			}

			OnExecuteCommand(command);
		}
	}
}
