namespace Source.Core.WebServices.Responses.Data
{
    /// <summary>
    /// The answer of an API* call: its typed data, the HTTP status, and the error when it failed.
    /// </summary>
    public class APIResponse<T> where T : class
    {
        /// <summary>
        /// The response data, or null when the call failed
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// HTTP status code
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// True when the call succeeded
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Error message of a failed call
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Server stack trace of a failed call, when it sends one
        /// </summary>
        public string StackTrace { get; set; }
    }
}
