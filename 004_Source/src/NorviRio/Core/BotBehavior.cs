using NorviRio.Core;

namespace NorviRio.Core
{
	/// <summary>
	/// Difficulty levels for the bots
	/// </summary>
	public enum BotBehavior
	{
		/// <summary>
		/// Values are implicit, from Tutorial = 0 to Jumping = 6. Inserting a member renumbers
		/// every member after it.
		/// </summary>
		Tutorial,
		Easy,
		Medium,
		Hard,
		Still,
		Quiet,
		Jumping
	}
}
