/*
 * Caches one remote user's profile with a flag saying whether it is the full profile, while
 * presence can be set directly by callers.
 */
using Source.Core.WebServices.Data;

namespace Source.Core.Caches
{
	public sealed class RemoteUserData
	{
		#region Public Properties

		public bool IsFullProfile { get; private set; }
		public ProfileData Profile { get; private set; }
		public UserPresenceData Presence { get; set; }

		#endregion // Public Properties

		#region Public Methods

		public void SetProfile( ProfileData profile, bool isFullProfile )
		{
			Profile = profile;
			IsFullProfile = isFullProfile;
		}

		#endregion // Public Methods
	}
}
