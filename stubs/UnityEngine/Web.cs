// Stand-in for the Unity engine: WWW and WWWForm; a WWW sends its request through System.Net.Http as it is made
// (a GET without a form, a POST of the form as multipart/form-data) and is done once the answer is in.
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly MultipartFormDataContent m_Content = new MultipartFormDataContent();

		public void AddField(string fieldName, string value) { m_Content.Add(new StringContent(value), fieldName); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			ByteArrayContent file = new ByteArrayContent(contents);
			file.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
			m_Content.Add(file, fieldName, fileName);
		}
	}

	/// <summary>Done once the answer is in: its text, or an error for a failed request or a non-success status (null while waiting or on success).</summary>
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient s_Client = new HttpClient();
		readonly Task<string> m_Answer;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			m_Answer = Task.Run(async () =>
			{
				using (HttpResponseMessage response = form == null ? await s_Client.GetAsync(url) : await s_Client.PostAsync(url, form.m_Content))
					return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
			});
		}

		public string url { get; private set; }
		public bool isDone { get { return m_Answer.IsCompleted; } }
		public string error { get { return m_Answer.IsFaulted ? m_Answer.Exception.InnerException.Message : null; } }
		public string text { get { return m_Answer.IsCompletedSuccessfully ? m_Answer.Result : ""; } }
		public override bool keepWaiting { get { return !isDone; } }
	}
}
