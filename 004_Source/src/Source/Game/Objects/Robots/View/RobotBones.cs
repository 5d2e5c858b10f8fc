/*
 * Exposes a robot's bone transforms through IPawnBones. Only the two prop transforms are assigned
 * in the inspector, while Hips and Backpack always return null, so anything reading them must
 * handle null.
 */
using SYBEVAN;
using Source.Game.Objects.Pawns.View;
using UnityEngine;

namespace Source.Game.Objects.Robots.View
{
    /// <summary>
    /// Bone transforms of a robot.
    /// </summary>
    public sealed class RobotBones : SYBEVANBehaviour, IPawnBones
    {
        [SerializeField]
        private Transform _prop1 = null;
        [SerializeField]
        private Transform _prop2 = null;

        /// <inheritdoc/>
        public Transform Hips => null;

        /// <inheritdoc/>
        public Transform Prop1 => _prop1;

        /// <inheritdoc/>
        public Transform Prop2 => _prop2;

        /// <inheritdoc/>
        public Transform Backpack => null;
    }
}
