/*
 * Exposes a serialized FixedJoint reference through a property that other code can read or
 * replace.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Objects
{
    public class JetpackDeath : SYBEVANBehaviour
    {
        #region Fields
        [SerializeField]
        private FixedJoint _joint;
        #endregion

        #region Properties
        public FixedJoint Joint { get => _joint; set => _joint = value; }
        #endregion
    }
}
