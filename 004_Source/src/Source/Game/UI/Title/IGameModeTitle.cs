using UnityEngine;

namespace Source.Game.UI.Title
{
    /// <summary>
    /// Shows the game mode's name and icon.
    /// </summary>
    public interface IGameModeTitle : IDisplayable
    {
        void Set(string modeName, Sprite sprite);
    }
}
