/*
 * Holds one cheat option: a player reference used as the bot target override.
 */
using Neon.Core.GameEngine;

namespace NorviRio.Core
{
	public sealed class CheatSettings
	{	
		public GameEntityReference<BasePlayerController> BotTargetOverride;
	}
}
