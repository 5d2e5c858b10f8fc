using UnityEngine;
using Source.Game.UI.PhotoStudio;

namespace Source.Game.PhotoStudio
{
    /// <summary>
    /// Extension methods that copy world position and rotation to and from a SYBEVANOrientation.
    /// Scale is not included.
    /// </summary>
    public static class GameObjectOrientation
    {
        public static SYBEVANOrientation GetSYBEVANOrientation(this GameObject gameObject)
        {
            Transform transform = gameObject.transform;
            return new SYBEVANOrientation()
            {
                Position = transform.position,
                Rotation = transform.rotation
            };
        }
        
        public static void SetSYBEVANOrientation(this GameObject gameObject, SYBEVANOrientation orientation)
        {
            Transform transform = gameObject.transform;
            // Position is set before rotation; both use world space, so parent transforms are
            // respected.
            transform.position = orientation.Position;
            transform.rotation = orientation.Rotation;
        }
    }
}
