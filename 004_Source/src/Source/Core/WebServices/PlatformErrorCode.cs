namespace Source.Core.WebServices
{
    /// <summary>
    /// Platform codes the backend gives a request it refuses, compared with ErrorResponse.PlatformCode.
    /// </summary>
    public static class PlatformErrorCode
    {
        public const int NotEnoughParagon = 1001;
    }
}
