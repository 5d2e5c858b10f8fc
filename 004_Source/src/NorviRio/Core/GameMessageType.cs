namespace NorviRio.Core
{
	/// <summary>
	/// Gameplay messages between the match server and its clients. Each takes the wire code of its
	/// counterpart in ArmajetNetworkMessages, which is what the client listens and sends on.
	/// </summary>
	public enum GameMessageType : ushort
	{
		ClientInput = ArmajetNetworkMessages.MsgPlayerInput,
		ClientToggleSpectate = ArmajetNetworkMessages.MsgRequestSpectate,
		ScoreReward = ArmajetNetworkMessages.MsgGetAward,
		PlayerKilled = ArmajetNetworkMessages.MsgPlayerKill,
		GameplayPlayerDamage = ArmajetNetworkMessages.MsgPlayerDamage,
		AirstrikeInbound = ArmajetNetworkMessages.MsgAirstrikeBegin,
		RequestMapVotes = ArmajetNetworkMessages.MsgRequestMapVoteCandidates,
		ReportMapVotes = ArmajetNetworkMessages.MsgMapVoteCandidateResponse,
		CastMapVote = ArmajetNetworkMessages.MsgMapVote,
		UpdateMapVotes = ArmajetNetworkMessages.MsgMapVotesUpdated,
		BountyComplete = ArmajetNetworkMessages.MsgBountyCompleted,
		BountyCancelled = ArmajetNetworkMessages.MsgBountyLost,
		OutLobbyReadyStateChanged = ArmajetNetworkMessages.MsgPlayerIsReadySet,
		CurrentLoadoutResult = ArmajetNetworkMessages.MsgLoadoutUsed,
		SetTimeScale = ArmajetNetworkMessages.MsgTimeScaleChanged,
	}
}
