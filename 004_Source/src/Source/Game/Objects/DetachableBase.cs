/*
 * Template for objects that leave their parent and return to it: Detach unparents while keeping
 * the world position, Attach reparents while keeping local values, and each then calls its
 * subclass hook.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Game.Objects
{
    public abstract class DetachableBase : SYBEVANBehaviour
    {
        protected abstract void DetachImplementation();
        protected abstract void AttachImplementation(Transform t);
    
        public void Detach()
        {
            _transform.SetParent(null, true);
            DetachImplementation();
        }
    
        public void Attach(Transform t)
        {
            _transform.SetParent(t, false);
            AttachImplementation(t);
        }
    }
}
