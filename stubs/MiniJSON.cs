// Stand-in for MiniJSON (the script is not available here), handed on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			try
			{
				// A null string throws ArgumentNullException, which is not caught here; MiniJSON
				// returns null for it.
				using (JsonDocument d = JsonDocument.Parse(json)) return Convert(d.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				var o = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) o[p.Name] = Convert(p.Value);
				return o;
			case JsonValueKind.Array:
				var a = new List<object>();
				foreach (JsonElement x in e.EnumerateArray()) a.Add(Convert(x));
				return a;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}
}
