// Part of the serializer stand-in (the engine is not served by any registry): reads an engine object reference, written as the asset's Resources path, through Resources.Load.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
	internal sealed class ResourcePathConverter : JsonConverter
	{
		public static readonly ResourcePathConverter Instance = new ResourcePathConverter();

		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

		/// <summary>
		/// A path loads the asset of the field's type; anything else leaves the field as it was.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.String)
			{
				return Resources.Load((string)reader.Value, objectType);
			}
			reader.Skip();
			return existingValue;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
