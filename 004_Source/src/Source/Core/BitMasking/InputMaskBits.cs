/*
 * Assigns each player input and the on-floor state its own bit index, for use as positions in an
 * input bit mask.
 */
using UnityEngine;

namespace Source.Core.BitMasking
{
    public class InputMaskBits
    {
        public const int MoveJump = 0;
        public const int MoveUp = 1;
        public const int MoveLeft = 2;
        public const int MoveRight = 3;
        public const int Shoot = 4;
        public const int Weapon = 5;
        public const int MoveSpecial = 6;
        public const int OnFloor = 7;

        /// <summary>
        /// Count of the indices above, 0 through 7, so a full mask fits in eight bits.
        /// </summary>
        public const int MaxBits = 8;
    }
}
