// Stand-in for SimpleJSON: JSONNode, a node of a parsed JSON answer.
// Read leniently, as the game's callers expect: a missing key or index gives a node that compares
// equal to null, whose Value is "" (string conversion gives null), whose As* give 0 / false, and whose
// AsArray is an empty array.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		public virtual JSONNode this[string aKey] { get { return new JSONMissing(); } }
		public virtual JSONNode this[int aIndex] { get { return new JSONMissing(); } }

		// The text of a string, number or bool; "" for arrays, objects and missing nodes.
		public virtual string Value { get { return string.Empty; } }

		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
					return i;
				double d;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return (int)d;
				return 0;
			}
		}

		public float AsFloat
		{
			get
			{
				float f;
				return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
			}
		}

		// "true"/"false", or a number that is not 0.
		public bool AsBool
		{
			get
			{
				bool b;
				if (bool.TryParse(Value, out b))
					return b;
				return AsFloat != 0f;
			}
		}

		public static implicit operator string(JSONNode d)
		{
			return d == null ? null : d.Value;
		}

		// A missing node equals null.
		public static bool operator ==(JSONNode a, object b)
		{
			if ((object)a == null || a is JSONMissing)
				return b == null || b is JSONMissing;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal static JSONNode FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JSONClass obj = new JSONClass();
					foreach (JsonProperty p in e.EnumerateObject())
						obj.m_dict[p.Name] = FromElement(p.Value);
					return obj;
				case JsonValueKind.Array:
					JSONArray arr = new JSONArray();
					foreach (JsonElement item in e.EnumerateArray())
						arr.m_list.Add(FromElement(item));
					return arr;
				case JsonValueKind.String:
					return new JSONData(e.GetString());
				case JsonValueKind.Null:
					return new JSONData(string.Empty);
				default:
					// numbers, true, false: their text as written
					return new JSONData(e.GetRawText());
			}
		}
	}

	// A key or index that is not in the answer.
	internal class JSONMissing : JSONNode
	{
		public override JSONArray AsArray { get { return new JSONArray(); } }
	}
}
