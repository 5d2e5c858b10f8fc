using Source.Core.WebServices.Payloads.Authentication;
using UnityEngine;

namespace Source.Core.Util
{
    /// <summary>
    /// What the running device and platform are, as the backend and the content services name them.
    /// </summary>
    public static class PlatformUtility
    {
        /// <summary>
        /// The device's own identifier; a guest account is tied to it.
        /// </summary>
        public static string GetDeviceID()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        /// The sign-in platform the backend is told about: the mobile stores, or the game's own
        /// accounts everywhere else.
        /// </summary>
        public static AuthenticationType GetAuthenticationPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return AuthenticationType.android;
                case RuntimePlatform.IPhonePlayer:
                    return AuthenticationType.ios;
                default:
                    return AuthenticationType.Standard;
            }
        }

        /// <summary>
        /// The platform folder the asset bundles are built into on the CDN.
        /// </summary>
        public static string GetCurrentPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return "Windows";
                default:
                    return "Linux";
            }
        }
    }
}
