/*
 * Holds emoji identifier strings as constants. Several member names differ from their values, for
 * example HappyFace is "EmojiThumbsUp", so search by the string value, not the member name.
 */
namespace Source.Game.UI.InGameMenu
{
    public static class EmojiNames
    {
        public const string AngryFace = "EmojiAngry";
        public const string LaughingFace = "EmojiLaugh";
        public const string LoveFace = "EmojiLove";       
        public const string SadFace = "EmojiSad";
        public const string HappyFace = "EmojiThumbsUp";
        public const string WowFace = "EmojiWow";
        public const string Gold = "EmojiGold";
        public const string Paragon = "EmojiParagon";
        public const string Infinity = "EmojiInfinity";
    }
}
