using System;
using Neon.Core;


namespace NorviRio.Core
{
	/// <summary>
	/// Event triggered when a player gets a score
	/// </summary>
	/// <param name="player">Player that got a score</param>
	/// <param name="scoreType">Type of score received</param>
	public delegate void AwardScoreHandler(BasePlayerController player, BasePlayerController victim, ScoreType scoreType, ScoreActionType scoreActionType, int itemID);
}
