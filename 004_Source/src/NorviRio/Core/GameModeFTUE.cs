/*
 * Runs a scripted tutorial match with one human on Team1 and bots on Team2. FTUEStepMessageData
 * messages set the current step and, on the server, reshape the scene: they replace bots through
 * room commands, move the player and adjust perk charge. The human is stored in _player when
 * added, and several steps dereference it, so the human must join before those steps arrive.
 * OnServerUpdate moves Idle to Skirmish once a client is connected; only SpawnFreePlayEnemiesStep
 * starts Progress and zeroes the scores. From then on deaths after KillBountyStep score, and the
 * game ends at Team1Score 2.
 */
using NorviRio.Data;
using Neon.Core;
using Source.Core.FTUE;

namespace NorviRio.Core
{
    public class GameModeFTUE : GameModeTeamBase<GameModeFTUE, GameModeNetState>, IMessageHandler<FTUEStepMessageData>
    {
        /// <summary>
        /// Anchor names passed to /sv_create_bot_at; each step picks some of these by index.
        /// </summary>
        private static readonly string[] BotSpawns = new string[] { "Team1Spawn (4)", "Team1Spawn (6)", "Team1Spawn (3)" };
        /// <summary>
        /// The anchor that GetSpawnWeight gives zero weight.
        /// </summary>
        private const string PlayerStart = "Team2Spawn (8)";

        /// <summary>
        /// The single human player; null until a human is added, and replaced if another human
        /// joins.
        /// </summary>
        private BasePlayerController _player;
        /// <summary>
        /// Last step received, reset to UnInitialized in Start. OnPlayerDied compares it with
        /// KillBountyStep by enum order.
        /// </summary>
        private FTUEStepIndex _step;

        public GameModeFTUE()
            : base()
        {
        }

        public override bool SkipsStarting => true;
        public override bool AutoStartFromSkirmish => false;
        public override bool OverridesLoadouts => true;
        public override bool AutoSpawnBots => false;
        /// <summary>
        /// False when the service instance is missing, because the null-conditional result is
        /// compared with true.
        /// </summary>
        public bool IsFreezingAmmoRegen => FTUEService.Instance?.IsFreezingAmmoRegen == true;

        public override void Start()
        {
            base.Start();
            _step = FTUEStepIndex.UnInitialized;
        }

        /// <summary>
        /// base.OnServerUpdate is not called. With AutoStartFromSkirmish false, Progress is reached
        /// only through the SpawnFreePlayEnemiesStep message.
        /// </summary>
        public override void OnServerUpdate(float deltaTime)
        {
            if (State == GameState.Idle && Engine.ServerContext.Clients.Count > 0)
            {
                BeginSkirmish();
            }
            if (State == GameState.Progress && IsGoalReached())
            {
                EndGame();
            }
        }
        /// <summary>
        /// Every player, human or bot, gets weight 0 at the PlayerStart anchor and 1 at every other
        /// anchor.
        /// </summary>
        public override float GetSpawnWeight(BasePlayerController player, PlayerSpawnAnchor spawnAnchor)
        {
            //player doesn't spawn on the trainer start
            if (spawnAnchor.Name == PlayerStart)
            {
                return 0f;
            }

            //bots just spawn normally
            //this function isn't used for the initial spawn on the training map since there is only one
            return 1f;
        }

        /// <summary>
        /// The step is recorded in every context, but scene changes run only on the server.
        /// </summary>
        public void ReceiveMessage(FTUEStepMessageData data)
        {
            _step = (FTUEStepIndex)data.StepIndex;

            if (Context == GameContext.Server)
            {
                switch (_step)
                {
                    case FTUEStepIndex.SpendAllAmmoStep:
                        EnsureFiringStepPosition();
                        break;
                    case FTUEStepIndex.EnemyNameColorInfo:
                        // All current bots are removed first, so each step begins from only the
                        // bots it creates.
                        GameInstance.RemoveBots(GameInstance.Bots.Count);
                        GameInstance.InvokeRoomCommand($"/sv_create_bot_at \"{BotSpawns[2]}\" false 50 false true true Enemy");
                        GameInstance.InvokeRoomCommand("/sv_bot_difficulty still");
                        break;
                    case FTUEStepIndex.GetFragGrenadeKillStep:
                        GameInstance.RemoveBots(GameInstance.Bots.Count);
                        GameInstance.InvokeRoomCommand($"/sv_create_bot_at \"{BotSpawns[0]}\" false 50 false true true Enemy");
                        GameInstance.InvokeRoomCommand("/sv_bot_difficulty still");
                        break;
                    case FTUEStepIndex.SpawnAirstrikeTargetsStep:
                        EnsureFiringStepPosition();

                        _player.AddPerkCharge(0.5f);

                        GameInstance.RemoveBots(GameInstance.Bots.Count);
                        GameInstance.InvokeRoomCommand($"/sv_create_bot_at \"{BotSpawns[0]}\" false 50 false true true Enemy");
                        GameInstance.InvokeRoomCommand($"/sv_create_bot_at \"{BotSpawns[1]}\" false 50 false true true Enemy");
                        GameInstance.InvokeRoomCommand($"/sv_create_bot_at \"{BotSpawns[2]}\" false 50 false true true Enemy");
                        GameInstance.InvokeRoomCommand("/sv_bot_difficulty still");
                        break;
                    case FTUEStepIndex.TriggerAirstrikeStep:
                        // PerkChargeMultiplier is raised for this step and set back to 1 at
                        // GetAirstrikeKillsStep. OnPlayerPawnCreated sets it to 0 on each human
                        // pawn, so a respawn overrides either value.
                        _player.PerkChargeMultiplier = 100f;
                        break;
                    case FTUEStepIndex.GetAirstrikeKillsStep:
                        _player.PerkChargeMultiplier = 1f;
                        break;
                    case FTUEStepIndex.SpawnFreePlayEnemiesStep:
                        // Zeroing both scores here makes free play count from 0 toward the
                        // Team1Score of 2 that IsGoalReached needs.
                        BeginProgress();
                        GameInstance.RemoveBots(GameInstance.Bots.Count);
                        Team1Score = 0;
                        Team2Score = 0;
                        GameInstance.InvokeRoomCommand($"/sv_create_bot_at \"{BotSpawns[0]}\" false 50 false true true Enemy");
                        GameInstance.InvokeRoomCommand($"/sv_create_bot_at \"{BotSpawns[2]}\" false 50 false true true Enemy");
                        GameInstance.InvokeRoomCommand("/sv_bot_difficulty still");
                        break;
                    case FTUEStepIndex.KillBountyStep:
                        // The human's player ID is inserted into the room command.
                        GameInstance.InvokeRoomCommand($"/sv_force_bounty_infinite {_player.PlayerID}");
                        break;
                    case FTUEStepIndex.FreePlayStep:
                        GameInstance.InvokeRoomCommand("/sv_bot_difficulty tutorial");
                        break;
                }
            }
        }

        /// <summary>
        /// The player is moved only when farther than 2 units from the target; comparing squared
        /// distances against 4 avoids a square root. At 1.5 units away, 2.25 is not above 4, so the
        /// player stays put.
        /// </summary>
        private void EnsureFiringStepPosition()
        {
            var targetPosition = FTUEService.FiringStepPosition;

            var playerEntity = _player.ControlledEntity;
            if ((playerEntity.Position - targetPosition).SquareMagnitude > 2.0f * 2.0f)
            {
                (playerEntity as CharacterEntity).SetPosition(targetPosition);
            }
        }

        /// <summary>
        /// Humans join Team1 and become _player under the name "Recruit", while everyone else joins
        /// Team2. Every player, human or bot, gets loadout 0 through a room command.
        /// </summary>
        public override void OnPlayerAdded(BasePlayerController player)
        {
            base.OnPlayerAdded(player);
            if (player.IsHuman)
            {
                player.Team = GameTeam.Team1; // player always on same team
                _player = player;
                _player.Name = "Recruit";
            }
            else
            {
                player.Team = GameTeam.Team2; // bots always on opposite team
            }
            GameInstance.InvokeRoomCommand($"/sv_set_loadout {player.PlayerID} 0");
        }

        /// <summary>
        /// Runs on every pawn creation, so each respawn of the human restores MinHealth 10 and a
        /// multiplier of 0.
        /// </summary>
        public override void OnPlayerPawnCreated(BasePlayerController player, IPlayableEntity pawn)
        {
            base.OnPlayerPawnCreated(player, pawn);
            if (player.IsHuman)
            {
                (pawn as CharacterEntity).MinHealth = 10;
                _player.PerkChargeMultiplier = 0f;
            }
        }

        /// <summary>
        /// After the base setup, the human gets three loadouts, and only the first holds an item:
        /// weapon 21 in the second slot, the same entry bots carry there. Loadout 0 is selected.
        /// Bots get three identical loadouts.
        /// </summary>
        public override void InitLoadouts(BasePlayerController player)
        {
            base.InitLoadouts(player);
            if (player.IsHuman)
            {
                var loadout = GameInstance.GameData.GetWeapon(21);
                player.Loadouts.Clear();
                player.Loadouts.Add(new LoadoutInfo(null, loadout));
                player.Loadouts.Add(new LoadoutInfo(null, null));
                player.Loadouts.Add(new LoadoutInfo(null, null));
                player.SelectLoadout(0);
                player.AvatarID = 1;
                player.SkinID = 73;
                player.JetpackID = 1;
            }
            else
            {
                var weapon = GameInstance.GameData.GetWeapon(2);
                var grenade = GameInstance.GameData.GetWeapon(21);
                player.Loadouts.Clear();
                player.Loadouts.Add(new LoadoutInfo(weapon, grenade));
                player.Loadouts.Add(new LoadoutInfo(weapon, grenade));
                player.Loadouts.Add(new LoadoutInfo(weapon, grenade));
                player.AvatarID = 4;
                player.SkinID = 76;
                player.JetpackID = 1;
            }
        }

        public override bool IsGoalReached()
        {
            // Requires that a human has joined and that Team1 has at least 2 points.
            return _player != null && Team1Score >= 2;
        }

        public override void OnPlayerDied(PlayerDeathInfo info)
        {
            base.OnPlayerDied(info);
            // Deaths up to and including KillBountyStep never change the score.
            if (_step <= FTUEStepIndex.KillBountyStep)
            {
                return;
            }
            if (State != GameState.Skirmish)
            {
                // Outside Skirmish, a kill by an opposing instigator scores for the instigator's
                // team. A death with no instigator costs the victim's team a point, and same-team
                // kills change nothing.
                if (info.Instigator != null)
                {
                    if (!info.Instigator.CompareTeam(info.Victim))
                    {
                        AddScore(info.Instigator.Team);
                    }
                }
                else
                {
                    RemoveScore(info.Victim.Team);
                }
            }
        }
    }
}
