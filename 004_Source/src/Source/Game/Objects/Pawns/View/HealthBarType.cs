/*
 * Lists health bar styles; Count comes after the real values and equals 3.
 */
namespace Source.Game.Objects.Pawns.View
{
    public enum HealthBarType
    {
        Meter,
        Pill,
        None,
        Count
    }
}
