/*
 * Read-only arena look: parallax layers as a List and a background Color.
 */
using Source.Game.Atlases;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Arenas
{
    public interface IArena
    {
        List<ArenaParallaxObject> ParallaxLayers { get; }
        Color BackgroundColor { get; }
    }
}
