/*
 * Serializable tier made of three ints: Min, Max and Amount.
 */
using System;
using UnityEngine;

namespace Source.Game.Settings
{
    [Serializable]
    public struct EmissionRateTier
    {
        public int Min;
        public int Max;
        public int Amount;
    }
}
