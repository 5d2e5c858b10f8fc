// Stand-in for the game's web backend (not rebuilt here): one player as the backend stand-in keeps them.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Backend
{
	public sealed class BackendUser
	{
		public int UserID { get; set; }
		public string Token { get; set; }
		public string JWT { get; set; }
		public string DeviceID { get; set; }
		public string MidatorID { get; set; }
		public string MidatorToken { get; set; }

		/// <summary>The player's whole state, in the form the client reads as its user data.</summary>
		public JObject Data { get; set; }

		public HashSet<int> Friends { get; } = new HashSet<int>();
		public HashSet<int> FriendRequestsFrom { get; } = new HashSet<int>();

		public JObject Profile => (JObject)Data["profile"];
	}
}
