using MoreMountains.NiceVibrations;
using UnityEngine;

namespace Source.Core.ThirdParty
{
    /// <summary>
    /// Calls into the device services that sit outside the game.
    /// </summary>
    public sealed class ThirdPartyServices
    {
        /// <summary>
        /// Gives haptic feedback. Only handhelds have a motor, and it runs one fixed pulse whatever
        /// the requested type.
        /// </summary>
        public static void Vibrate(HapticTypes type)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Handheld.Vibrate();
            }
        }
    }
}
