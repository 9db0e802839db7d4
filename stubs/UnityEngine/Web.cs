// Stand-in for the Unity engine: WWW and WWWForm; nothing goes over the network, every request fails at once with "offline".
using System.Collections.Generic;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
		internal readonly List<KeyValuePair<string, byte[]>> m_Files = new List<KeyValuePair<string, byte[]>>();

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { m_Files.Add(new KeyValuePair<string, byte[]>(fieldName, contents)); }
	}

	/// <summary>Done as soon as made, with error "offline" and empty text.</summary>
	public class WWW : CustomYieldInstruction
	{
		public WWW(string url)
		{
			this.url = url;
		}

		public WWW(string url, WWWForm form) : this(url)
		{
		}

		public string url { get; private set; }
		public bool isDone { get { return true; } }
		public string error { get { return "offline"; } }
		public string text { get { return ""; } }
		public override bool keepWaiting { get { return !isDone; } }
	}
}
