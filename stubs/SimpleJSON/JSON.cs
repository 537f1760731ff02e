// Stand-in for SimpleJSON: JSON.Parse, the reader web.cs uses for the server's answers.
// The parsing is handed to System.Text.Json; the answer is copied into JSONNode trees.
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		// Gives null for empty or malformed text (Web treats a query without json as failed).
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrEmpty(aJSON))
				return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(aJSON))
				{
					return JSONNode.FromElement(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}
}
