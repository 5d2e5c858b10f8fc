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
        Assists,

        // The names the match rules count by, one for each requirement type above.
        You = Kills,
        Medal = MedalsEarned,
        Assist = Assists,
        Play = RoundsPlayed,
        Score = RoundsWon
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
        Medal,

        // The names the match rules count deaths by: a weapon class (slot) or one weapon.
        DieToWeaponClass = WeaponSlot,
        DieToWeapon = Weapon
    }
}
