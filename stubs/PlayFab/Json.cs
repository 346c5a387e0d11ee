// Stand-in for the backend client library's JSON helper (not the real one): objects and arrays as
// dictionaries and lists; whole numbers read back as ulong (long when negative), others as double.
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

namespace PlayFab.Json
{
	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString()
		{
			return PlayFabSimpleJson.SerializeObject(this);
		}
	}

	public class JsonArray : List<object>
	{
		public override string ToString()
		{
			return PlayFabSimpleJson.SerializeObject(this);
		}
	}

	public static class PlayFabSimpleJson
	{
		public static string SerializeObject(object json)
		{
			return JsonConvert.SerializeObject(json);
		}

		public static bool TryDeserializeObject(string json, out object obj)
		{
			obj = null;
			if (json == null)
			{
				return false;
			}

			try
			{
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					if (!reader.Read())
					{
						return false;
					}

					object value = ReadValue(reader);
					if (reader.Read())
					{
						return false;
					}

					obj = value;
					return true;
				}
			}
			catch (JsonException)
			{
				return false;
			}
		}

		static object ReadValue(JsonTextReader reader)
		{
			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
					JsonObject obj = new JsonObject();
					while (reader.Read() && reader.TokenType != JsonToken.EndObject)
					{
						string key = (string)reader.Value;
						reader.Read();
						obj[key] = ReadValue(reader);
					}
					return obj;

				case JsonToken.StartArray:
					JsonArray array = new JsonArray();
					while (reader.Read() && reader.TokenType != JsonToken.EndArray)
					{
						array.Add(ReadValue(reader));
					}
					return array;

				case JsonToken.Integer:
					if (reader.Value is BigInteger big)
					{
						return big >= 0 && big <= ulong.MaxValue ? (object)(ulong)big : (double)big;
					}
					long whole = (long)reader.Value;
					return whole >= 0 ? (object)(ulong)whole : whole;

				case JsonToken.String:
				case JsonToken.Float:
				case JsonToken.Boolean:
				case JsonToken.Null:
					return reader.Value;

				default:
					throw new JsonReaderException("Unexpected token " + reader.TokenType);
			}
		}
	}
}
