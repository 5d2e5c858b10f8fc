namespace NorviRio.Core
{
	/// <summary>
	/// The action an action score was given for.
	/// </summary>
	public enum ScoreActionType : byte
	{
		None = 0,
		Kill = 1,
		Assist = 2,
		Avenger = 3,
		Savior = 4,
		RobotKill = 5,
	}
}
