/*
 * Serves as the base class for the API responses: JSON fills the success flag and the error, and
 * the caller sets the status code and data presence through Initialize.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses
{
    public class Response
    {
        [JsonIgnore]
        public string ResponseText { get; set; }

        /// <summary>
        /// Success needs all three conditions. For example, success true with status 201 still
        /// yields false, because IsSYBEVANError treats anything but 200 as an error.
        /// </summary>
        [JsonIgnore]
        public bool Success => APISuccess && HasData && !APIConstants.IsSYBEVANError(StatusCode);

        [JsonIgnore]
        public int StatusCode { get; private set; }

        [JsonIgnore]
        public bool HasData { get; private set; }

        [JsonProperty("success")]
        public bool APISuccess { get; set; }

        [JsonProperty("error")]
        public ErrorResponse Error { get; set; }

        /// <summary>
        /// Until this runs, HasData is false and StatusCode is 0, so Success reads false.
        /// </summary>
        public void Initialize(bool hasData, int statusCode)
        {
            HasData = hasData;
            StatusCode = statusCode;
        }

        public override string ToString() { return ResponseText ?? "NULL"; }
    }

}
