// Stand-in for SimpleJSON: JSONClass, a JSON object. A key that is not there gives a missing node
// (see JSONNode).
using System.Collections.Generic;

namespace SimpleJSON
{
	public class JSONClass : JSONNode
	{
		internal Dictionary<string, JSONNode> m_dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode node;
				return m_dict.TryGetValue(aKey, out node) ? node : new JSONMissing();
			}
		}
	}
}
