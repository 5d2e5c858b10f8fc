using System.Collections.Generic;
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Arenas
{
    /// <summary>
    /// The arena scene's display settings: its parallax layers and background colour.
    /// </summary>
    public class Arena : SYBEVANBehaviour, IArena
    {
        [SerializeField] private List<ArenaParallaxObject> _parallaxLayers = new List<ArenaParallaxObject>();
        [SerializeField] private Color _backgroundColor = Color.black;

        public List<ArenaParallaxObject> ParallaxLayers => _parallaxLayers;
        public Color BackgroundColor => _backgroundColor;
    }
}
