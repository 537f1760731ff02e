// Stand-in for SimpleJSON: JSONData, a string, number or bool value.
namespace SimpleJSON
{
	public class JSONData : JSONNode
	{
		string m_data;

		public JSONData(string aData)
		{
			m_data = aData;
		}

		public override string Value { get { return m_data; } }
	}
}
