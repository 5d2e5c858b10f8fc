/*
 * Pairs a CurrencyType value with an integer amount, read from the type and amount keys.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public sealed class CurrencyData
    {
        [JsonProperty("type")]
        public CurrencyType Type { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }
    }
}
