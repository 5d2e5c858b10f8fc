namespace Source.Core.FTUE
{
    /// <summary>
    /// None is zero, so an unset field means no transition.
    /// </summary>
    public enum FTUETransitionType
    {
        None,
        TextBoxOnly, //Hide/show the instructions and allow the player to input while the canvas at 0,0,0 is active - we can still set it once, even if it isn't visible
        Full //Hide/show the instructions + no input allowed during the temporary disable that hides and shows it all
    }
}
