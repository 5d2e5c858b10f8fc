/*
 * Abstract base that gives derived behaviours a Renderer assigned in the inspector.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Objects
{
    public abstract class VisualAsset : SYBEVANBehaviour
    {
        [SerializeField]
        protected Renderer      _renderer;

        protected VisualAsset() { }

        public Renderer Renderer => _renderer;
    }
}
