// Stand-in for Unity's standard assets: UnityStandardAssets.ImageEffects.PostEffectsBase (support checks; nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
		protected bool isSupported = true;

		/// <summary>Overridden by each effect: checks its shaders and makes its materials.</summary>
		public virtual bool CheckResources()
		{
			return isSupported;
		}

		/// <summary>The stand-in supports every effect; isSupported is set true.</summary>
		protected bool CheckSupport(bool needDepth)
		{
			isSupported = true;
			return true;
		}

		/// <summary>Reuses the material when it already uses the shader, else makes one; a missing shader turns the effect off.</summary>
		protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
		{
			if (s == null)
			{
				Debug.Log("Missing shader in " + ToString());
				isSupported = false;
				enabled = false;
				return null;
			}
			if (m2Create != null && m2Create.shader == s)
				return m2Create;
			return new Material(s);
		}

		protected void ReportAutoDisable()
		{
			Debug.LogWarning("The image effect " + ToString() + " has been disabled as it is not supported here.");
		}
	}
}
