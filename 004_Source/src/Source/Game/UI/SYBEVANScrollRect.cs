/*
 * A ScrollRect subclass holding scroll multiplier constants of 32 for Windows and 8 for Mac, whose
 * Awake runs the base ScrollRect setup.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public sealed class SYBEVANScrollRect : ScrollRect
    {
        // https://forum.unity.com/threads/mousewheel-scrolling-slow-in-2020.1470104/#post-9642413
        private const int WindowsScrollMultiplier = 32;
        private const int MacScrollMultiplier = 8;

        protected override void Awake()
        {
            base.Awake();
            
            if (Application.isPlaying)
            {
            }
        }
    }
}
