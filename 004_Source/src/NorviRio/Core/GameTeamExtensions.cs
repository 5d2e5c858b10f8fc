/*
 * Teams match when their bitwise AND differs from GameTeam.None, treating teams as overlapping
 * flags.
 */
using System.Runtime.CompilerServices;

namespace NorviRio.Core
{
    public static class GameTeamExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Compare(this GameTeam lhs, GameTeam rhs) => (lhs & rhs) != GameTeam.None;
    }
}
