// Reads a named save file under Application.persistentDataPath into a PlayerData.
using UnityEngine;
using System.IO;

namespace Discord
{
	public class LoadJob
	{
		private string m_Name;
		private PlayerData m_Target;

		public LoadJob(string name, PlayerData target)
		{
			m_Name = name;
			m_Target = target;
		}

		/// <summary>
		/// Path of the file a SaveJob of that name writes.
		/// </summary>
		public static string GetPath(string name)
		{
			return Path.Combine(Application.persistentDataPath, name + ".sav");
		}

		/// <summary>
		/// False, with the target untouched, when no file of that name exists.
		/// </summary>
		public bool Load()
		{
			string path = GetPath(m_Name);
			if (!File.Exists(path))
			{
				return false;
			}
			using (Serializer serializer = new Serializer(Serializer.Mode.Reading))
			{
				serializer.Bytes = File.ReadAllBytes(path);
				m_Target.OnSerialize(serializer);
			}
			return true;
		}
	}
}
