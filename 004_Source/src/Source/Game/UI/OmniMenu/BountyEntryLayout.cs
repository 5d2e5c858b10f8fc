/*
 * Five layouts for a bounty entry, from Empty and Locked through three decryption stages.
 */
namespace Source.Game.UI.OmniMenu
{
    public enum BountyEntryLayout
    {
        Empty,
        Locked,
        AvailableToDecrypt,
        Decrypting,
        Decrypted
    }
}
