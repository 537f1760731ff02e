// A plain stand-in for Unity's engine (UnityEngine.WWW and WWWForm): a real HTTP request made in the
// background with System.Net.Http; isDone turns true when it has finished, error is null on success.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();

		// Requests still out; while any is, a frame takes its real time (Engine.Step).
		internal static int s_pending;

		volatile bool m_isDone;
		string m_error;
		byte[] m_bytes = new byte[0];

		public WWW(string url) { Send(url, null); }

		public WWW(string url, WWWForm form) { Send(url, form); }

		void Send(string url, WWWForm form)
		{
			System.Threading.Interlocked.Increment(ref s_pending);
			Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage response = form == null
						? await s_client.GetAsync(url)
						: await s_client.PostAsync(url, new FormUrlEncodedContent(form.m_fields));
					m_bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e)
				{
					m_error = e.Message;
				}
				m_isDone = true;
				System.Threading.Interlocked.Decrement(ref s_pending);
			});
		}

		public bool isDone { get { return m_isDone; } }
		public string error { get { return m_isDone ? m_error : null; } }
		public string text { get { return m_isDone ? Encoding.UTF8.GetString(m_bytes) : ""; } }

		public void Dispose() { }
	}

	public partial class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}
}
