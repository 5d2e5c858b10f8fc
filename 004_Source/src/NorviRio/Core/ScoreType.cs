namespace NorviRio.Core
{
	/// <summary>
	/// What a score reward was given for; sent to clients as a byte.
	/// </summary>
	public enum ScoreType : byte
	{
		Action = 0,
		Medal = 1,
	}
}
