// Stand-in for the Unity engine: Light, Skybox and RenderSettings keep their values (no lighting is computed).
namespace UnityEngine
{
	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public class Light : Behaviour
	{
		[SerializeField] Color m_Color = new Color(1f, 1f, 1f, 1f);
		[SerializeField] float m_Intensity = 1f;
		[SerializeField] float m_Range = 10f;

		public Color color { get { return m_Color; } set { m_Color = value; } }
		public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
		public float range { get { return m_Range; } set { m_Range = value; } }
	}

	public class Skybox : Behaviour
	{
		[SerializeField] Material m_Material;

		public Material material { get { return m_Material; } set { m_Material = value; } }
	}

	/// <summary>
	/// These values are shared by the whole process here, while Unity keeps these settings per
	/// scene.
	/// </summary>
	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static FogMode fogMode { get; set; }
		public static float fogDensity { get; set; }

		internal static void ResetAll()
		{
			fog = false;
			fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			fogMode = FogMode.ExponentialSquared;
			fogDensity = 0.01f;
		}

		static RenderSettings() { ResetAll(); }
	}
}
