namespace Source.Core.FTUE
{
    /// <summary>
    /// External is zero, so an unset trigger type reads as External.
    /// </summary>
    public enum FTUEExitTriggerType
    {
        External,
        Timed,
        Distance,
        PressAnywhere, //Once pressed anywhere, it will check if it can pass and then unlock the pointer
    }
}
