// Writes a PlayerData to a named save file under Application.persistentDataPath.
using System.IO;

namespace Discord
{
	public class SaveJob
	{
		private string m_Name;
		private PlayerData m_Source;

		public SaveJob(string name, PlayerData source)
		{
			m_Name = name;
			m_Source = source;
		}

		public void Save()
		{
			// The path comes from LoadJob.GetPath, so saves land where loads look; CreateDirectory
			// does nothing when the folder already exists, and WriteAllBytes replaces an older
			// file.
			string path = LoadJob.GetPath(m_Name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (Serializer serializer = new Serializer(Serializer.Mode.Writing))
			{
				m_Source.OnSerialize(serializer);
				File.WriteAllBytes(path, serializer.Bytes);
			}
		}
	}
}
