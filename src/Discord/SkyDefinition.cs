/*
 * Holds sky and fog settings and writes them to a camera and to the global render settings.
 */
using UnityEngine;

namespace Discord
{
	public class SkyDefinition : MonoBehaviour
	{
		public Material m_SkyBox;

		public bool m_FogEnabled;
		public Color m_SolidColour = Color.black;
		public Color m_FogColour = Color.gray;
		public float m_FogDensity = 0.001f;

		public void Apply (Camera target)
		{
			target.backgroundColor = m_SolidColour;

			Skybox sb = ExtendedMonoBehaviour.CheckForOrAddComponent <Skybox> (target.gameObject, true);

			if (m_SkyBox != null)
			{
				sb.material = m_SkyBox;
				target.clearFlags = CameraClearFlags.Skybox;
			}
			else
			{
				// Without a skybox material the Skybox component is removed and the camera clears
				// to the solid colour; fog mode is always exponential.
				Object.Destroy (sb);
				target.clearFlags = CameraClearFlags.SolidColor;
			}

			RenderSettings.fog = m_FogEnabled;
			RenderSettings.fogColor = m_FogColour;
			RenderSettings.fogMode = FogMode.Exponential;
			RenderSettings.fogDensity = m_FogDensity;
		}
	}
}
