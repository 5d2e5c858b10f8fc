using System;

namespace Source.Game.UI.PlayerHealth
{
    /// <summary>
    /// Disposable, so owners must dispose it when the view is torn down.
    /// </summary>
    public interface IPlayerHealthView : IDisposable
    {
        /// <summary>
        /// Updates the health display
        /// </summary>
        /// <param name="percentage"></param>
        void UpdateHealthDisplay(int percentage);

        /// <summary>
        /// Shows the health display
        /// </summary>
        /// <param name="tween"></param>
        void ShowAllDisplays(bool tween);

        /// <summary>
        /// Hides the health display
        /// </summary>
        /// <param name="tween"></param>
        void HideAllDisplays( bool tween );

        /// <summary>
        /// Hides the specific target display
        /// </summary>
        /// <param name="targetHud"></param>
        /// <param name="tween"></param>
        void HideTargetDisplay( int targetHud, bool tween);

        /// <summary>
        /// Resets the display
        /// </summary>
        void Reset();
    }
}
