/*
 * A mutable holder for a single index value; it has no behaviour.
 */
using UnityEngine;

namespace Source.Game.UI.Menus
{
    public sealed class LastMenuLoadout
    {
        public int Index;
    }
}
