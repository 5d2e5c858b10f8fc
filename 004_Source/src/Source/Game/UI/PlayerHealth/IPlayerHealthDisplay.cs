namespace Source.Game.UI.PlayerHealth
{
    /// <summary>
    /// Show and hide each take a flag choosing tweened or instant change.
    /// </summary>
    public interface IPlayerHealthDisplay
    {
        /// <summary>
        /// Show this health display
        /// </summary>
        void Show(bool tweens);

        /// <summary>
        /// Hide this health display
        /// </summary>
        void Hide(bool tween);

        /// <summary>
        /// Reset the display back to its full state
        /// </summary>
        void Reset();
    }
}
