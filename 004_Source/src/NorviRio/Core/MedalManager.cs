/*
 * Awards medals on the server. OnPlayerDied inspects one PlayerDeathInfo and grants medals through
 * the game instance: first blood, kill and assist streak milestones, long shots, sticky and
 * multi-kill projectile shots, posthumous kills, repeated suicides, nemesis rivalries, quick
 * re-deaths and incendiary triples. It also broadcasts alerts when kill sprees start and end.
 * CheckAndAwardConsecutiveKills is called on its own with a kill count and last kill time, and
 * gives the multi-kill medal once the interval has passed. Besides the game reference, the one
 * flag kept across calls is first blood, cleared by Reset. The lists are reused buffers, cleared
 * before each fill.
 */
using System.Collections.Generic;
using Neon.Core;
using Neon.Core.GameEngine;
using Neon.Core.IO;

namespace NorviRio.Core {
  public sealed class MedalManager {
    /// <summary>
    /// The time that must pass since the last kill before a consecutive kill count is settled and
    /// awarded.
    /// </summary>
    private const float ConsecutiveKillInterval = 2.5f;
    /// <summary>
    /// This is compared against the squared distance a projectile travelled, so a long shot needs
    /// at least 28 units of travel (784 squared).
    /// </summary>
    private const float LongshotDistanceSqr = 28 * 28;
    private NorviRioCore _gameInstance;

    // Temporary lists; the Medal Manager should never make assumptions about random states (i.e. not have the Update() function).
    private List<BasePlayerController> _tempRecentKillers;
    private List<BasePlayerController> _tempRecentAssistants;
    private List<PlayerKillInfo> _tempRecentKills;

    /// <summary>
    /// This is set by the first qualifying kill and stays set until Reset, so first blood is
    /// awarded once per reset.
    /// </summary>
    private bool _firstBlood;

    public MedalManager(NorviRioCore game) {
      _gameInstance = game;

      // Misc data structures.
      _tempRecentKillers = new List<BasePlayerController>();
      _tempRecentAssistants = new List<BasePlayerController>();
      _tempRecentKills = new List<PlayerKillInfo>();

      _firstBlood = false;
    }

    public void Reset() {
      _firstBlood = false;
    }

    public void OnPlayerDied(PlayerDeathInfo info) {
      // A projectile whose weapon type ID is 0 counts as self-inflicted here, which blocks the
      // longshot, sticky and multi-kill medals below.
      bool isSuicide = false;
      if (info.Projectile != null) {
        isSuicide= info.Projectile.WeaponInfo.WeaponTypeID == 0;
      }

      // First blood awards.
      if (_gameInstance.GameMode.State.IsInProgress()) {
        // A death with no instigator does not use up first blood; the flag waits for a real kill
        // while the game is in progress.
        if(!_firstBlood && info.Instigator != null) {
          _firstBlood = true;
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.FirstBlood);
          _gameInstance.GiveMedal(info.Victim, AwardMedalType.BadLuck);
        }
      }

      // Killstreak awards. 
      if(info.Instigator != null) {
        // The spree alert goes out once, when the streak first reaches 3 or more; IsOnKillSpree
        // blocks repeats until the player's own spree is ended by a death.
        if (!info.Instigator.IsOnKillSpree && info.Instigator.KillStreak >= 3) {
          info.Instigator.IsOnKillSpree = true;

          var killStreakAlert = _gameInstance.Engine.ServerContext.BeginMessage((ushort)AlertMessages.OnKillStreak);
          killStreakAlert.WriteUInt16(info.Instigator.PlayerID);
          killStreakAlert.WriteByte((byte)info.Instigator.KillStreak);
          _gameInstance.Engine.ServerContext.EndMessage(killStreakAlert, QoSChannel.Unreliable);
        }

        // Milestones test exact equality, so each medal is given only on the kill that reaches
        // that count; for example, the seventh kill gives nothing.
        if(info.Instigator.KillStreak == 3) {
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.KillingSpree);
        } else if(info.Instigator.KillStreak == 6) {
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Rampage);
        } else if (info.Instigator.KillStreak == 10) {
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Unstoppable);
        } else if (info.Instigator.KillStreak == 15) {
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Massacre);
        } else if (info.Instigator.KillStreak == 20) {
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Supernatural);
        } else if (info.Instigator.KillStreak == 25) {
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Doomslayer);
        }
      }
      // Killjoy.
      if (info.Victim.IsOnKillSpree) {
        // The end-of-spree alert writes a bool and then the killer's ID only when there is an
        // instigator, so readers must check the bool before reading the ID.
        info.Victim.IsOnKillSpree = false;

        var killStreakEndedAlert = _gameInstance.Engine.ServerContext.BeginMessage((ushort)AlertMessages.OnKillStreakEnded);
        killStreakEndedAlert.WriteUInt16(info.Victim.PlayerID);
        if (info.Instigator != null) {
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Killjoy);
          killStreakEndedAlert.WriteBool(true);
          killStreakEndedAlert.WriteUInt16(info.Instigator.PlayerID);
        } else {
          killStreakEndedAlert.WriteBool(false);
        }
        _gameInstance.Engine.ServerContext.EndMessage(killStreakEndedAlert, QoSChannel.Unreliable);
      }

      // Longshot.
      if (info.Projectile != null && info.Instigator != null && !isSuicide) {
        // Since LongshotDistanceSqr measures the squared distance in terms of units, we can directly compare it with the squared
        // distance between the start and end locs of the projectile, which are measured in terms of grid cells.
        float actualDistance = (info.Projectile.StartPos - info.Projectile.Position).SquareMagnitude;
        // Example: a projectile fired from (0,0) that kills at (20,20) has travelled 800 squared,
        // above 784, so it earns HailMary if it explodes and Longshot otherwise.
        if (actualDistance >= LongshotDistanceSqr) {
          if (info.Projectile.WeaponInfo.IsExploding) {
            _gameInstance.GiveMedal(info.Instigator, AwardMedalType.HailMary);
          } else {
            _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Longshot);
          }
        }
      }

      // Assists streak.
      _tempRecentAssistants.Clear();
      // Recent damagers of the victim, other than the killer and null entries, get assist medals
      // when their streak is exactly 3, 6 or 10; any other value gives nothing.
      info.Victim.GetDamagers(_tempRecentAssistants, 2f);
      for (int i = 0; i < _tempRecentAssistants.Count; i++) {
        var player = _tempRecentAssistants[i];
        if (player == null || player == info.Instigator) {
          continue;
        }
        switch (player.AssistStreak) {
          case 3:
            _gameInstance.GiveMedal(player, AwardMedalType.Assistant);
            break;

          case 6:
            _gameInstance.GiveMedal(player, AwardMedalType.Accomplice);
            break;

          case 10:
            _gameInstance.GiveMedal(player, AwardMedalType.FriendsWithBenefits);
            break;

          default:
            break;
        }
      }

      /////////////////////////
      // Weapon-related medals
      /////////////////////////

      // Stickos
      if (info.Projectile != null && info.Instigator != null && !isSuicide) {
        // The sticky must be stuck to the victim's own controlled entity, not merely sticky and
        // fatal.
        if (info.Projectile.WeaponInfo.IsSticky && info.Projectile.StuckEntity == info.Victim.ControlledEntity) {
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Stuck);
        }
      }

      // TrickShot, Clusterluck, Skewered
      if(info.Instigator != null && info.Projectile != null && !isSuicide) {
        // Only a projectile's second kill awards these; a sticky weapon takes precedence over a
        // penetrating one, and anything else counts as Clusterluck.
        if(info.Projectile.KillCount == 2) {
          if (info.Projectile.WeaponInfo.IsSticky) {
            _gameInstance.GiveMedal(info.Instigator, AwardMedalType.TrickShot);
          } else if (info.Projectile.WeaponInfo.IsPenetrating) {
            _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Skewered);
          } else {
            _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Clusterluck);
          }
        }
      }


      /////////////////////////
      // Weapon-related medals
      /////////////////////////


      // Hot Potato.
      if (info.Projectile != null && info.Projectile.WeaponInfo.IsSticky) {
        // TL;DR: giveaway is the owner of the character the sticky's stuck to; recipient is the owner of the sticky.
        if (info.Projectile.StuckEntity is CharacterEntity enemyCharacter) {
          // The medal goes to the owner of the character carrying the sticky, and only when that
          // owner differs from the sticky's owner. It is HotPotato when the sticky's owner is the
          // victim, and AssistedSuicide when the sticky belongs to that owner's teammate.
          if (enemyCharacter.Owner != info.Projectile.Owner) {
            if (info.Projectile.Owner == info.Victim) {
              // Sticky is owned by the victim.
              _gameInstance.GiveMedal(enemyCharacter.Owner, AwardMedalType.HotPotato);
            } else if (info.Projectile.Owner.CompareTeam(enemyCharacter.Owner)) {
              // Sticky is owned by an ally.
              _gameInstance.GiveMedal(enemyCharacter.Owner, AwardMedalType.AssistedSuicide);
            }
          }
        }
      }

      // From the Grave.
      if (info.Instigator != null && info.Instigator.ControlledEntity != null && !(info.Instigator.ControlledEntity as IDamageable).IsAlive) {
        // The killer's character must already be dead, and must have died no more than 0.25 of
        // network time before this kill.
        if(_gameInstance.Engine.NetworkTime - (info.Instigator.ControlledEntity as IDamageable).TimeDied <= 0.25) {
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.FromTheGrave);
        }
      }

      // Mind the Gap.
      if(info.Instigator == null && info.Victim.ConsecutiveSuicides == 3) {
        // This needs no instigator and an exact count of 3, so it is given on the kill where
        // ConsecutiveSuicides is exactly 3.
        _gameInstance.GiveMedal(info.Victim, AwardMedalType.MindTheGap);
      }

      // Bad Blood.
      if(info.Victim != null && info.Instigator != null) {
        _tempRecentKillers.Clear();
        info.Victim.GetRecentKillers(_tempRecentKillers);
        // The first three recent killers must all be this instigator, and someone who is already
        // the victim's nemesis is not awarded again.
        if(_tempRecentKillers.Count >= 3 && info.Instigator != info.Victim.Nemesis) {
          if(info.Instigator == _tempRecentKillers[0] && _tempRecentKillers[0] == _tempRecentKillers[1] && _tempRecentKillers[1] == _tempRecentKillers[2]) {
            _gameInstance.GiveMedal(info.Victim, AwardMedalType.BadBlood);
            _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Nemesis);
            info.Victim.Nemesis = info.Instigator;
          }
        }

        // Killing your own nemesis clears that rivalry and awards Payback.
        if(info.Instigator.Nemesis == info.Victim) {
          // Payback!
          info.Instigator.Nemesis = null;
          _gameInstance.GiveMedal(info.Instigator, AwardMedalType.Payback);
        }
      }

      // TooSoon.
      if (info.Instigator != null) {
          var characterEntity = info.Victim.ControlledEntity as CharacterEntity;
        if (characterEntity != null) {
          double serverTime = _gameInstance.Engine.NetworkTime;
          double lastDespawnTime = characterEntity.ScheduleRespawnTime;
          // The victim gets TooSoon when this death comes less than 4 of network time after its
          // character's ScheduleRespawnTime.
          if (serverTime - lastDespawnTime < 4.0) {
            _gameInstance.GiveMedal(info.Victim, AwardMedalType.TooSoon);
          }
        }
      }

      // Pork Chop Sandhwhiches.
      if (info.Instigator != null) {
        _tempRecentKills.Clear();
        info.Instigator.GetKills(_tempRecentKills, 2f);
        // Exactly three recent kills by the instigator (window argument 2) must each have a
        // non-null incendiary weapon; a null weapon fails the whole check.
        if (_tempRecentKills.Count == 3) {
          bool areAllIncendiary = true;
          for (int i = 0; i < _tempRecentKills.Count; i++) {
            if (_tempRecentKills[i].Weapon != null) {
              if (_tempRecentKills[i].Weapon.IsIncendiary) {
                continue;
              }
            }
            areAllIncendiary = false;
            break;
          }
          if (areAllIncendiary) {
            _gameInstance.GiveMedal(info.Instigator, AwardMedalType.PorkChopSandwhiches);
          }
        }
      }
    }

    /// <summary>
    /// Encapsulates logic related to processing the medal counts, for when a player is responsible for the spawn time of
    /// something.
    /// </summary>
    /// <returns>Whether the kill count has been reset.</returns>
    public bool CheckAndAwardConsecutiveKills(BasePlayerController player, int killCount, double lastKillTime) {
      // This result is returned even when killCount is 0 or outside 2..7, so callers can reset
      // their count whenever the interval has passed, whether or not a medal was given.
      bool conditionMet = _gameInstance.Engine.NetworkTime - lastKillTime >= ConsecutiveKillInterval;
      if (killCount > 0 && conditionMet) {
        // Example: 3 kills with the last one 3.0 ago gives TripleKill and returns true; a count of
        // 8 returns true with no medal.
        switch (killCount) {
          case 2:
            _gameInstance.GiveMedal(player, AwardMedalType.DoubleKill);
            break;

          case 3:
            _gameInstance.GiveMedal(player, AwardMedalType.TripleKill);
            break;

          case 4:
            _gameInstance.GiveMedal(player, AwardMedalType.UltraKill);
            break;

          case 5:
            _gameInstance.GiveMedal(player, AwardMedalType.Bloodbath);
            break;

          case 6:
            _gameInstance.GiveMedal(player, AwardMedalType.Medieval);
            break;

          case 7:
            _gameInstance.GiveMedal(player, AwardMedalType.Grindhouse);
            break;
        }
      }
      return conditionMet;
    }
  }
}
