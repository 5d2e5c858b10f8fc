/*
 * Fixed indices for the intro, loop and outro parts of a looping track.
 */
namespace Source.Core.Audio
{
    static class LoopTrackIDs
    {
        public const int Intro = 0;
        public const int Loop = 1;
        public const int Outro = 2;
    }
}
