namespace NorviRio.Server
{
    /// <summary>
    /// Why the room answered a join request as it did; a refusal sends one of these as a byte
    /// after the approved flag.
    /// </summary>
    public enum JoinGameStatus : byte
    {
        Accepted,
        RoomFull,
        TeamFull,
        GameOver
    }
}
