/*
 * Holds one settings flag, usePostProcessing, which starts out true.
 */
namespace Source.Core.ThirdParty
{
    public class LiveTuneSettings
    {
        public bool usePostProcessing = true;
    }
}
