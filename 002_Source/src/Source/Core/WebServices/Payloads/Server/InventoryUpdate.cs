/*
 * One inventory change: a path and an amount typed object, so any JSON value fits.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Payloads.Server
{
	public struct InventoryUpdate
	{
        [JsonProperty("path")]
        public string Path;
        [JsonProperty("amount")]
        public object Amount;

	}
}
