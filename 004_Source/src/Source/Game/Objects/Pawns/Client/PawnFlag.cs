/*
 * Lists pawn states as a plain enum numbered 0 to 16, not a [Flags] type. The values are
 * sequential rather than powers of two, so OR-ing them does not combine states.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public enum PawnFlag
    {
        Still,
        MoveLeft,
        MoveRight,
        Jetpacking,
        Jump,
        Grounded,
        WeaponCharging,
        WeaponOverheating,
        IsInvisible,
        IsDoubleDamage,
        OnFire,
        IsStunned,
        IsSuperSpeed,
        IsSuperShield,
        IsSelfHeal,
        IsTriggerHappy,
        IsCarryingBomb,
    }
}
