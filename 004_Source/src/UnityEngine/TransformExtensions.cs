/*
 * Extension helpers for Unity transforms. They reparent a transform with an explicit local pose,
 * reset a local pose to identity, and assign one layer to a whole hierarchy. The first two ignore
 * a null transform, while SetLayerRecursively logs an error for a null root.
 */
using UnityEngine;

namespace UnityEngine
{
    public static class TransformExtensions
    {
        public static void Parent(this Transform transform, Transform parent)
        {
            // The short form places the child at the parent's origin, with no rotation and unit
            // scale.
            transform.Parent(parent, Vector3.zero, Quaternion.identity, Vector3.one);
        }
        
        public static void Parent(this Transform transform,
            Transform parent,
            Vector3 localPosition,
            Quaternion localRotation,
            Vector3 localScale)
        {
            if (transform != null)
            {
                // SetParent keeps the world pose by default, but the three local assignments that
                // follow overwrite it, so the final pose is relative to the new parent. A null
                // parent moves the transform to the scene root.
                transform.SetParent(parent);
                transform.localPosition = localPosition;
                transform.localRotation = localRotation;
                transform.localScale = localScale;
            }
        }
        
        public static void Reset(this Transform transform)
        {
            if (transform != null)
            {
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale = Vector3.one;
            }
        }
        
        public static void SetLayerRecursively(this Transform root, int layer)
        {
            if (root == null)
            {
                Debug.LogError("Null transform encountered. Aborting SetLayerRecursively");
                return;
            }

            // Depth-first: the node's own layer is set before its children, and each child
            // recurses through this same method.
            root.gameObject.layer = layer;

            int childCount = root.childCount;
            for (int i = 0; i < childCount; i++)
            {
                SetLayerRecursively(root.GetChild(i), layer);
            }
        }
    }
}
