namespace Source.Game.UI.Menus.Lobby
{
    /// <summary>
    /// The lobby buttons: Lobby, Summary and Scoreboard.
    /// </summary>
    public enum LobbyButtonType
    {
        Lobby, 
        Summary,
        Scoreboard
    }
}
