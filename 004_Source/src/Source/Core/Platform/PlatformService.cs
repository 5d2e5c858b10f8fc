/*
 * Wraps the local user of Unity's Social API. The constructor starts authentication at once; when
 * it completes, the callback logs the result and, on success, the user's name, id and underage
 * flag. IsAuthenticated and UserID read the local user directly, so they show only what
 * authentication has reached at the moment they are read.
 */
using UnityEngine.SocialPlatforms;
using SYBEVAN.Logging;

namespace Source.Core.Platform
{
    public sealed class PlatformService
    {
        private ISBMLog _logger;
        
        public PlatformService(ISBMLog logger)
        {
            _logger = logger;
            SetupLocalAuthentication();
        }

        public bool IsAuthenticated => UnityEngine.Social.localUser.authenticated;
        public string UserID => UnityEngine.Social.localUser.id;

        /// <summary>
        /// Fixed string, returned whatever platform the code is running on.
        /// </summary>
        public string PlatformType => "gp";
        
        void SetupLocalAuthentication()
        {
            UnityEngine.Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    _logger.Log("Platform authentication successful");
                    string authenticateInfo =
                        "Username: " + UnityEngine.Social.localUser.userName +
                        "\nUser ID: " + UnityEngine.Social.localUser.id +
                        "\nIsUnderage: " + UnityEngine.Social.localUser.underage;
                    _logger.Log(authenticateInfo);
                }
                else
                {
                    _logger.Log("Platform authentication failed");
                }
            });
        }
    }
}
