/*
 * ILocalUser implementation with fixed profile values: no friends, not underage, a fixed user
 * name, always Online and no image. Only the authenticated flag and id come from the constructor.
 * FakeSocial creates one as its local user.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Source.Core.Platform
{
    public sealed class FakeLocalUser : ILocalUser
    {
        #region ILocalUser
        public IUserProfile[] friends
        {
            get { return null; }
        }

        public bool authenticated { get; private set; }

        public bool underage
        {
            get { return false; }
        }
        #endregion

        #region IUserProfile
        public string userName
        {
            get { return "superbitman"; }
        }

        public string id { get; private set; }

        public bool isFriend
        {
            get { return false; }
        }

        public UserState state
        {
            get { return UserState.Online; }
        }

        public Texture2D image
        {
            get { return null; }
        }
        #endregion

        /// <summary>
        /// Sets the only two members that vary between instances.
        /// </summary>
        public FakeLocalUser(bool authenticate, string userID)
        {
            authenticated = authenticate;
            id = userID;
        }

        #region ILocalUser
        /// <summary>
        /// These methods do nothing and never invoke their callbacks, so code waiting on a callback
        /// from them never continues.
        /// </summary>
        public void Authenticate(Action<bool> callback) { }

        public void Authenticate(Action<bool, string> callback) { }

        public void LoadFriends(Action<bool> callback) { }
        #endregion
    }
}
