/*
 * Checks scoring rules in matches run through MatchHarness. Every medal type must add to a
 * player's score under the shipped static data. Kills and assists must update the counters, team
 * score, sent messages, medals and round directives. A suicide counts as a death without a kill,
 * and a teammate's attack does no harm. Kills go through MatchHarness.Kill, which deals the
 * victim's health plus 100.
 */
using System.Collections.Generic;
using NorviRio.Core;
using SYBEVAN.WebServices.Data;
using Xunit;

namespace Game.Tests.NorviRio
{
    public class MatchScoringTests
    {
        /// <summary>
        /// Builds fresh directive progress with no subtype, to go into one slot of a player's round
        /// directives.
        /// </summary>
        private static RoundDirectiveProgress Directive(int id, DirectiveArchetype archetype)
        {
            return new RoundDirectiveProgress { DirectiveID = id, Archetype = archetype, Subtype = DirectiveSubtype.None };
        }

        [Fact]
        public void EveryMedalTheServerAwardsIsFoundInTheShippedStaticDataAndScores()
        {
            // Uses the shipped static data instead of the test file, so a medal that is missing
            // there fails the check.
            MatchHarness match = new MatchHarness(2, staticDataFile: "004_Source/src/Resources/StaticData.json");
            BotPlayerController bot = match.AddBot();
            foreach (AwardMedalType medal in System.Enum.GetValues(typeof(AwardMedalType)))
            {
                int score = bot.Score;
                // Invalid is the one value that is skipped; every other medal must raise the score
                // above the value read just before it.
                if (medal != AwardMedalType.Invalid)
                {
                    match.Game.GiveMedal(bot, medal);
                    Assert.True(bot.Score > score, medal + " scored nothing");
                }
            }
        }

        [Fact]
        public void KillsAndAssistsAreScoredAndCountTowardDirectivesAndMedals()
        {
            MatchHarness match = new MatchHarness(2);
            BasePlayerController human = match.AddHuman(GameTeam.Team1);
            BotPlayerController mate = match.AddBot(GameTeam.Team1);
            BotPlayerController enemy = match.AddBot(GameTeam.Team2);
            match.StartProgress();
            // The mode balances teams on its own; the test puts them back where it needs them.
            human.Team = GameTeam.Team1;
            mate.Team = GameTeam.Team1;
            enemy.Team = GameTeam.Team2;
            match.SpawnHuman(human);
            // Slots 0, 1 and 2 take the You, Assist and Medal archetypes, whose Progress is read
            // below after the kill and after the assist.
            human.RoundDirectiveProgresses[0] = Directive(1, DirectiveArchetype.You);
            human.RoundDirectiveProgresses[1] = Directive(2, DirectiveArchetype.Assist);
            human.RoundDirectiveProgresses[2] = Directive(3, DirectiveArchetype.Medal);
            List<AwardMedalType> medals = new List<AwardMedalType>();
            match.Game.OnScoreAwarded += (player, victim, scoreType, action, itemID) =>
            {
                // Only the human's medals are collected, with itemID carrying the medal type.
                if (player == human && scoreType == ScoreType.Medal) { medals.Add((AwardMedalType)itemID); }
            };
            CharacterEntity victim = (CharacterEntity)enemy.ControlledEntity;
            Assert.True(match.RunUntil(() => victim.CanTakeDamage, 3f));

            // The human's kill: a kill, the first blood medal counted, and progress on the kill and
            // medal directives.
            match.Kill(victim, human);
            Assert.Equal(1, human.Kills);
            Assert.Equal(1, enemy.Deaths);
            Assert.Equal(1, match.Mode.Team1Score);
            Assert.Equal(1, match.Room.SentCount((ushort)GameMessageType.PlayerKilled));
            Assert.True(match.Room.SentCount((ushort)GameMessageType.ScoreReward) >= 1);
            Assert.Contains(AwardMedalType.FirstBlood, medals);
            // Each medal counts toward the round's medals, which the round stats report.
            Assert.Equal(medals.Count, human.MedalsEarned);
            Assert.Equal(1, human.RoundDirectiveProgresses[0].Progress);
            // The medal directive advances once per medal, so it matches the count collected, for
            // example 2 if first blood came with one other medal.
            Assert.Equal(medals.Count, human.RoundDirectiveProgresses[2].Progress);

            // The human hurts the enemy and its teammate makes the kill: an assist for the human.
            Assert.True(match.RunUntil(() => victim.CanTakeDamage, 10f));
            victim.ReceiveMessage(new DamageMessage(10, 0f, false, human, null, match.Data.GetWeapon(MatchHarness.RifleID), Vector2D.Zero));
            match.Kill(victim, mate);
            Assert.Equal(1, human.Assists);
            Assert.Equal(1, mate.Kills);
            // The You directive stays at 1 because the teammate dealt the final blow.
            Assert.Equal(1, human.RoundDirectiveProgresses[0].Progress);
            Assert.Equal(1, human.RoundDirectiveProgresses[1].Progress);
        }

        [Fact]
        public void SuicidesScoreNoKillAndTeammatesDoNoHarm()
        {
            MatchHarness match = new MatchHarness(2);
            BotPlayerController first = match.AddBot(GameTeam.Team1);
            BotPlayerController mate = match.AddBot(GameTeam.Team1);
            match.StartProgress();
            first.Team = GameTeam.Team1;
            mate.Team = GameTeam.Team1;
            CharacterEntity pawn = (CharacterEntity)first.ControlledEntity;
            Assert.True(match.RunUntil(() => pawn.CanTakeDamage, 3f));

            // Killing oneself is a death and a suicide but never a kill; a teammate does no harm.
            match.Kill(pawn, first);
            Assert.Equal(0, first.Kills);
            Assert.Equal(1, first.Suicides);
            Assert.Equal(1, first.Deaths);
            // Waits until the pawn can take damage again, so the teammate's attack below is not
            // stopped by CanTakeDamage alone.
            Assert.True(match.RunUntil(() => pawn.CanTakeDamage, 10f));
            match.Kill(pawn, mate);
            Assert.True(pawn.IsAlive);
            // Deaths stays at the 1 from the suicide.
            Assert.Equal(1, first.Deaths);
            Assert.Equal(0, mate.Kills);
        }
    }
}
