/*
 * ISocialPlatform implementation whose local user is a FakeLocalUser built from the constructor
 * arguments. The two Authenticate overloads answer immediately, and the Create methods return
 * null. All load, report and show methods do nothing and never call their callbacks.
 */
using System;
using UnityEngine.SocialPlatforms;

namespace Source.Core.Platform
{
    public sealed class FakeSocial : ISocialPlatform
    {
        public ILocalUser localUser { get; private set; }

        public FakeSocial(bool authenticated, string userID)
        {
            localUser = new FakeLocalUser(authenticated, userID);
        }

        public void Authenticate(ILocalUser user, Action<bool> callback)
        {
            // Reports the user's own authenticated flag. A FakeLocalUser built with false gets
            // false here.
            callback?.Invoke(user.authenticated);
        }

        public void Authenticate(ILocalUser user, Action<bool, string> callback)
        {
            // Always reports success with the user's id, even when the user's authenticated flag
            // is false.
            callback?.Invoke(true, user.id);
        }

        /// <summary>
        /// Returns null, and so does CreateLeaderboard, so callers must handle a missing object.
        /// </summary>
        public IAchievement CreateAchievement()
        {
            return null;
        }

        public ILeaderboard CreateLeaderboard()
        {
            return null;
        }

        public bool GetLoading(ILeaderboard board)
        {
            return false;
        }

        /// <summary>
        /// This and the remaining methods are empty. Any callback passed in is never invoked.
        /// </summary>
        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {

        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {

        }

        public void LoadFriends(ILocalUser user, Action<bool> callback)
        {

        }

        public void LoadScores(string leaderboardID, Action<IScore[]> callback)
        {

        }

        public void LoadScores(ILeaderboard board, Action<bool> callback)
        {

        }

        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {

        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {

        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {

        }

        public void ShowAchievementsUI()
        {

        }

        public void ShowLeaderboardUI()
        {

        }
    }
}
