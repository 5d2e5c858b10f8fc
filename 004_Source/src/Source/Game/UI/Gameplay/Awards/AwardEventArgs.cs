/*
 * Immutable payload for one award, either a kill line or a medal, passed through the award event
 * queues. Two short constructors fill the unused half with Invalid or empty values and delegate to
 * the full constructor.
 */
using System;
using UnityEngine;
using NorviRio.Core;

namespace Source.Game.UI.Gameplay.Awards
{
    public class AwardEventArgs
    {
        /// <summary>
        /// Kill form. The medal type is Invalid, and suicide moves to the last argument of the full
        /// constructor.
        /// </summary>
        public AwardEventArgs(AwardKillType killType, int score, bool suicide, string alias, Color victimColor)
            : this(killType, AwardMedalType.Invalid, score, alias, victimColor, suicide)
        { }

        /// <summary>
        /// Medal form. The kill type is Invalid, the alias is empty, suicide is false and the
        /// colour is default, with all components zero.
        /// </summary>
        public AwardEventArgs(AwardMedalType medalType, int score)
            : this(AwardKillType.Invalid, medalType, score, string.Empty, new Color(), false)
        { }

        public AwardEventArgs(AwardKillType killType, AwardMedalType medalType, int score, string alias, Color victimColor, bool suicide)
        {
            AwardKillType = killType;
            Score = score;
            AwardMedalType = medalType;
            Alias = alias;
            Suicide = suicide;
            VictimColor = victimColor;
        }

        public AwardKillType AwardKillType { get; private set; }

        public int Score { get; private set; }

        public AwardMedalType AwardMedalType { get; private set; }

        public bool Suicide { get; private set; }

        public string Alias { get; private set; }

        public Color VictimColor { get; private set; }

        /// <summary>
        /// Used for logging. VictimColor is left out.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Kills: {0} Medals: {1} Score: {2} Alias: {3} Suicide: {4}", AwardKillType, AwardMedalType, Score, Alias, Suicide);
        }
    }
}
