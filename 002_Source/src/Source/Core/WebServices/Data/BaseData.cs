/*
 * Gives each derived record an integer ID, read from the JSON id key.
 */
using System;
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    [Serializable]
    public abstract class BaseData 
    {
        [JsonProperty("id")]
        public int ID { get; set; }
    }
}
