// Stand-in for the Unity engine: ParticleSystem keeping its play state and module settings (nothing is simulated or drawn).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		[System.Serializable]
		public struct Burst
		{
			public short minCount;
			public short maxCount;
		}

		/// <summary>A view on the system: its setters write to the system.</summary>
		public struct MainModule
		{
			private readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system) { m_System = system; }

			public float duration
			{
				get { return m_System.m_Duration; }
				set { m_System.m_Duration = value; }
			}

			public float gravityModifier
			{
				get { return m_System.m_GravityModifier; }
				set { m_System.m_GravityModifier = value; }
			}
		}

		/// <summary>A view on the system: its setters write to the system.</summary>
		public struct EmissionModule
		{
			private readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system) { m_System = system; }

			public bool enabled
			{
				get { return m_System.m_EmissionEnabled; }
				set { m_System.m_EmissionEnabled = value; }
			}

			public int burstCount { get { return m_System.m_Bursts.Length; } }

			public void SetBursts(Burst[] bursts)
			{
				m_System.m_Bursts = (Burst[])bursts.Clone();
			}

			/// <summary>Copies the bursts into the array; returns how many were copied.</summary>
			public int GetBursts(Burst[] bursts)
			{
				int count = System.Math.Min(bursts.Length, m_System.m_Bursts.Length);
				System.Array.Copy(m_System.m_Bursts, bursts, count);
				return count;
			}
		}

		[SerializeField] private float m_Duration = 5f;
		[SerializeField] private float m_GravityModifier;
		[SerializeField] private bool m_EmissionEnabled = true;
		[SerializeField] private Burst[] m_Bursts = new Burst[0];

		[System.NonSerialized] private bool m_IsPlaying;

		public MainModule main { get { return new MainModule(this); } }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public bool isPlaying { get { return m_IsPlaying; } }

		/// <summary>Plays this system and the systems below it.</summary>
		public void Play()
		{
			foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
				system.m_IsPlaying = true;
		}

		/// <summary>Stops this system and the systems below it.</summary>
		public void Stop()
		{
			foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
				system.m_IsPlaying = false;
		}
	}
}
