using Source.Core.WebServices.Data;

namespace SYBEVAN.WebServices.Data
{
    /// <summary>
    /// Backed by a byte, so values must stay within 0–255.
    /// </summary>
    public enum DirectiveArchetype : byte
    {
        RoundsWon,
        RoundsPlayed,
        MedalsEarned,
        Kills,
        Assists
    }

    /// <summary>
    /// Backed by a byte; None is the zero default.
    /// </summary>
    public enum DirectiveSubtype : byte
    {
        None,
        GameMode,
        WeaponSlot,
        Weapon,
        Medal
    }
}
