// Stand-in for the Unity engine: AudioSource and AudioClip (the clip is kept, nothing is heard; the game's sound goes through Wwise).
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_Clip;

		[System.NonSerialized] private bool m_IsPlaying;

		public AudioClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public bool isPlaying { get { return m_IsPlaying; } }

		public void Play()
		{
			m_IsPlaying = true;
		}
	}
}
