/*
 * Holds the current photo subject and blueprint flag in static properties shared by all code.
 */
using SYBEVAN;
using UnityEngine;

namespace Source.Game.PhotoStudio
{
    public sealed class PhotoSubject : SYBEVANBehaviour
    {
        public static GameObject    Subject { get; set; }
        
        public static bool          IsBlueprint { get; set; }
    }
}
