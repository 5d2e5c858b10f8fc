using SYBEVAN;
using UnityEngine;

namespace Source.Game.Arenas
{
    /// <summary>
    /// A background layer of the arena that the camera moves and scales by its speed: 0 stays with
    /// the world, 1 moves with the camera.
    /// </summary>
    public class ArenaParallaxObject : SYBEVANBehaviour
    {
        [SerializeField, Range(0.0f, 1.0f)] private float _speed;

        public float Speed => _speed;
        public Vector3 OriginalPosition { get; private set; }
        public Vector3 OriginalScale { get; private set; }

        /// <summary>
        /// Records the layout of the layer as placed in the scene, which the parallax offsets start from.
        /// </summary>
        public void Setup()
        {
            OriginalPosition = _transform.localPosition;
            OriginalScale = _transform.localScale;
        }
    }
}
