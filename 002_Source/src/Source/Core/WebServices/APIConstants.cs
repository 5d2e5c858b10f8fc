namespace Source.Core.WebServices
{
    public static class APIConstants
    {
        /// <summary>
        /// The associated constants found in the API. Sync both C# and C++ code for this to work
        /// Most of them are based around HTTP standard codes
        /// </summary>
        public const int StatusOK = 200;
        /// <summary>
        /// Warning is 420, a non-standard code with no HTTP meaning of its own.
        /// </summary>
        public const int BadRequest = 400;
        public const int Unauthorized = 401;
        public const int Warning = 420;
        public const int InternalError = 500;
        public const int ServiceUnavailable = 503;
        /// <summary>
        /// MultipleChoices also serves as the exclusive upper bound of the success range in
        /// IsValidSuccessCode.
        /// </summary>
        public const int MultipleChoices = 300;
        public const int NotFound = 404;

        /// <summary>
        /// Primary way to check for an error in the API from SYBEVAN
        /// </summary>
        /// <param name="statusCode">Status code passed from API</param>
        /// <returns>True if status code indicates an error</returns>
        public static bool IsSYBEVANError(int statusCode) { return statusCode != StatusOK; }

        /// <summary>
        /// There may be cases where there isn't a match with 200, so this is usefull
        /// </summary>
        /// <param name="statusCode">Status code passed from API</param>
        /// <returns>True if status message is sucessful</returns>
        public static bool IsValidSuccessCode(int statusCode)
        {
            // Accepts the whole 2xx range, for example 200, 201 and 299 pass while 300 and 199
            // fail.
            return statusCode >= StatusOK && statusCode < MultipleChoices;
        }
    }
}
