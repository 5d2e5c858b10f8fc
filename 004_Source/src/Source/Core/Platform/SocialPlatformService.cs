/*
 * Reports the platform user through Unity's Social.localUser. The constructor starts
 * authentication at once with a callback that only logs the outcome. IsAuthenticated and UserID
 * read Social.localUser each time they are called, so they reflect its current state. PlatformType
 * always returns "gp".
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using GooglePlayGames;

namespace Source.Core.Platform
{
    public sealed class SocialPlatformService : IPlatformService
    {
        private ISBMLog _logger;

        /// <summary>
        /// Authentication starts during construction, so the logger must be assigned first because
        /// the callback uses it.
        /// </summary>
        public SocialPlatformService(ISBMLog logger)
        {
            _logger = logger;
            SetupLocalAuthentication();
        }

        /// <summary>
        /// Not cached: each read queries Social.localUser again.
        /// </summary>
        public bool IsAuthenticated
        {
            get { return Social.localUser.authenticated; }
        }

        public string UserID
        {
            get { return Social.localUser.id; }
        }

        public string PlatformType
        { 
            get 
            {
                return "gp";
            }
        }

        /// <summary>
        /// Logs the user's name, id and underage flag on success. Failure is only logged, with no
        /// retry and no signal.
        /// </summary>
        private void SetupLocalAuthentication()
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    _logger.Log("Platform authentication successful");
                    string logMessage = $"Username: {Social.localUser.userName}\nUser ID: {Social.localUser.id}\nIsUnderage: {Social.localUser.underage}";
                    _logger.Log(logMessage);
                }
                else
                {
                    _logger.Log("Platform authentication failed");
                }
            });
        }
    }
}
