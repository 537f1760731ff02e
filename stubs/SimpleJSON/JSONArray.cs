// Stand-in for SimpleJSON: JSONArray. An index out of range gives a missing node (see JSONNode).
using System.Collections.Generic;

namespace SimpleJSON
{
	public class JSONArray : JSONNode
	{
		internal List<JSONNode> m_list = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_list.Count)
					return new JSONMissing();
				return m_list[aIndex];
			}
		}

		public int Count { get { return m_list.Count; } }
	}
}
