// Stand-in for the third-party MiniJSON (Json.Serialize / Json.Deserialize), written from its callers on System.Text.Json.
// Deserialize gives Dictionary<string,object>, List<object>, long, double, string, bool or null (null for text that is not JSON).
// Serialize writes dictionaries, lists, strings, numbers, bools and null; anything else (enums, Guid, ...) as its ToString().
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (var doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject())
					{
						dict[p.Name] = ToObject(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in e.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l))
					{
						return l;
					}
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object obj)
		{
			if (obj == null) { w.WriteNullValue(); return; }
			if (obj is string) { w.WriteStringValue((string)obj); return; }
			if (obj is bool) { w.WriteBooleanValue((bool)obj); return; }
			var dict = obj as IDictionary;
			if (dict != null)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
				return;
			}
			var list = obj as IEnumerable;
			if (list != null)
			{
				w.WriteStartArray();
				foreach (var item in list)
				{
					Write(w, item);
				}
				w.WriteEndArray();
				return;
			}
			// A NaN or infinite float or double makes Utf8JsonWriter throw ArgumentException here,
			// where MiniJSON appends the number's text.
			if (obj is float) { w.WriteNumberValue((float)obj); return; }
			if (obj is double) { w.WriteNumberValue((double)obj); return; }
			if (obj is decimal) { w.WriteNumberValue((decimal)obj); return; }
			if (obj is ulong) { w.WriteNumberValue((ulong)obj); return; }
			if (obj is sbyte || obj is byte || obj is short || obj is ushort || obj is int || obj is uint || obj is long) { w.WriteNumberValue(Convert.ToInt64(obj)); return; }
			w.WriteStringValue(obj.ToString());
		}
	}
}
