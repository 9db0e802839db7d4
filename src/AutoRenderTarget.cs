using System;
using UnityEngine;

/// <summary>
/// A render texture made on first use at the screen size times m_Scale, and made again when that
/// size changes.
/// </summary>
[Serializable]
public class AutoRenderTarget
{
	public float m_Scale = 1.0f;
	public int m_DepthBits = 0;

	[NonSerialized]
	RenderTexture m_Target;

	public RenderTexture Target
	{
		get
		{
			int width = Mathf.Max(1, (int)(Screen.width * m_Scale));
			int height = Mathf.Max(1, (int)(Screen.height * m_Scale));
			if (m_Target == null || m_Target.width != width || m_Target.height != height)
			{
				m_Target = new RenderTexture(width, height, m_DepthBits);
			}
			return m_Target;
		}
	}
}
