/*
 * Abstract visual info base that adds a variant ID, serialized with default 0 and settable at
 * runtime.
 */
using UnityEngine;

namespace Source.Game.Data
{
    public abstract class VisualDetailInfo : VisualInfo
    {
        [SerializeField]
        protected int           _variantID = 0;

        public int VariantID
        {
            get { return _variantID; }
            set { _variantID = value; }
        }
    }
}
