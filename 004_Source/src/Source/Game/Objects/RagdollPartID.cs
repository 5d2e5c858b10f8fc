/*
 * Six part IDs run from 0 to 5, and GibCount equals 6, their number.
 */
namespace Source.Game.Objects
{
    public enum RagdollPartID
    {
        Torso = 0,
        Head = 1,
        LeftArm = 2,
        LeftLeg = 3,
        RightLeg = 4,
        RightArm = 5,
        GibCount = 6
    }
}
