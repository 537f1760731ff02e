// Stand-in for SimpleJSON: JSONArray. An index out of range gives a missing node (see JSONNode).
using System.Collections;
using System.Collections.Generic;

namespace SimpleJSON
{
	public class JSONArray : JSONNode, IEnumerable<JSONNode>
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

		public override int Count { get { return m_list.Count; } }

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return m_list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_list.GetEnumerator();
		}
	}
}
