using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

/// <summary>
/// JSON as the game server and the save data use it. ParseJSON gives objects as
/// IDictionary&lt;string,object&gt; and arrays as List&lt;object&gt;; every scalar comes back as
/// a string ("12", "1.5", "true", "text") and null as null, so callers parse numbers themselves.
/// </summary>
public static class JSON {

	/// <summary>
	/// Text that is not a JSON object (empty, an error page, an array) gives an empty dictionary,
	/// so callers can test ContainsKey or loop over it without a null check.
	/// </summary>
	public static IDictionary<string, object> ParseJSON(string json) {
		if(string.IsNullOrEmpty(json)) return new Dictionary<string, object>();
		try {
			using(JsonDocument doc = JsonDocument.Parse(json)) {
				IDictionary<string, object> result = ToObject(doc.RootElement) as IDictionary<string, object>;
				if(result != null) return result;
			}
		} catch(JsonException) {
		}
		return new Dictionary<string, object>();
	}

	static object ToObject(JsonElement e) {
		switch(e.ValueKind) {
			case JsonValueKind.Object: {
				IDictionary<string, object> dict = new Dictionary<string, object>();
				foreach(JsonProperty p in e.EnumerateObject()) {
					dict[p.Name] = ToObject(p.Value);
				}
				return dict;
			}
			case JsonValueKind.Array: {
				List<object> list = new List<object>();
				foreach(JsonElement item in e.EnumerateArray()) {
					list.Add(ToObject(item));
				}
				return list;
			}
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Null:
			case JsonValueKind.Undefined:
				return null;
			default:
				// numbers, true and false keep the text they were written with
				return e.GetRawText();
		}
	}

	/// <summary>
	/// Writes dictionaries (any key type, written as text) as objects, other collections as arrays,
	/// strings quoted, numbers and bools bare, null as null.
	/// </summary>
	public static string Encode(object obj) {
		StringBuilder sb = new StringBuilder();
		Write(sb, obj);
		return sb.ToString();
	}

	static void Write(StringBuilder sb, object obj) {
		if(obj == null) {
			sb.Append("null");
		} else if(obj is string || obj is char) {
			WriteString(sb, obj.ToString());
		} else if(obj is bool) {
			sb.Append((bool)obj ? "true" : "false");
		} else if(obj is float) {
			sb.Append(((float)obj).ToString("R", CultureInfo.InvariantCulture));
		} else if(obj is double) {
			sb.Append(((double)obj).ToString("R", CultureInfo.InvariantCulture));
		} else if(obj is IConvertible && obj.GetType().IsPrimitive) {
			sb.Append(Convert.ToString(obj, CultureInfo.InvariantCulture));
		} else if(obj is decimal) {
			sb.Append(((decimal)obj).ToString(CultureInfo.InvariantCulture));
		} else if(obj is IDictionary) {
			IDictionary dict = (IDictionary)obj;
			sb.Append('{');
			bool first = true;
			foreach(DictionaryEntry kv in dict) {
				if(!first) sb.Append(',');
				first = false;
				WriteString(sb, Convert.ToString(kv.Key, CultureInfo.InvariantCulture));
				sb.Append(':');
				Write(sb, kv.Value);
			}
			sb.Append('}');
		} else if(obj is IEnumerable) {
			sb.Append('[');
			bool first = true;
			foreach(object item in (IEnumerable)obj) {
				if(!first) sb.Append(',');
				first = false;
				Write(sb, item);
			}
			sb.Append(']');
		} else {
			WriteString(sb, obj.ToString());
		}
	}

	static void WriteString(StringBuilder sb, string s) {
		sb.Append('"');
		foreach(char c in s) {
			switch(c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if(c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
					else sb.Append(c);
					break;
			}
		}
		sb.Append('"');
	}
}
