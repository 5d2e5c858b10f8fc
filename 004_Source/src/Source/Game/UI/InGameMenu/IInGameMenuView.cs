/*
 * Declares an in-game menu view that can be initialized and displayed, raises chat, emoji and
 * scoreboard button events and turns chat on or off.
 */
using SYBEVAN.DependencyInjection;

namespace Source.Game.UI.InGameMenu
{
    public interface IInGameMenuView : IInitialize, IDisplayable
    {
        event UIPressedButtonHandler ChatButtonPressed;
        event UIPressedButtonHandler EmojiButtonPressed;
        event UIPressedButtonHandler ScoreboardButtonPressed;

        void SetChat(bool enabled);
    }
}
