// Stand-in for the Unity engine: Camera settings and real perspective projections (nothing is drawn).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's Camera. The settings are plain fields. The viewport, screen and ray
	/// conversions use only a perspective projection built from fieldOfView, the viewport rect
	/// clamped to 0..1 and Screen's size. Nothing is ever rendered.
	/// </summary>
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		[SerializeField] float m_FieldOfView = 60f;
		[SerializeField] float m_NearClipPlane = 0.3f;
		[SerializeField] float m_FarClipPlane = 1000f;
		[SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] int m_CullingMask = -1;
		[SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		[SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;

		/// <summary>The camera being rendered (set by the loop around OnPreCull / OnWillRenderObject).</summary>
		public static Camera current { get; internal set; }

		/// <summary>First enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera cam in Object.FindObjectsOfType<Camera>())
				{
					if (cam.isActiveAndEnabled && cam.CompareTag("MainCamera")) return cam;
				}
				return null;
			}
		}

		public static int allCamerasCount
		{
			get
			{
				int n = 0;
				foreach (Camera cam in Object.FindObjectsOfType<Camera>())
				{
					if (cam.isActiveAndEnabled) n++;
				}
				return n;
			}
		}

		/// <summary>Vertical field of view in degrees.</summary>
		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		/// <summary>Viewport rectangle, in 0..1 of the screen.</summary>
		public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
		public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }

		float PixelX { get { return Clamp01(m_Rect.xMin) * Screen.width; } }
		float PixelY { get { return Clamp01(m_Rect.yMin) * Screen.height; } }
		float PixelWidth { get { return Math.Max(1f, (Clamp01(m_Rect.xMin + m_Rect.width) - Clamp01(m_Rect.xMin)) * Screen.width); } }
		float PixelHeight { get { return Math.Max(1f, (Clamp01(m_Rect.yMin + m_Rect.height) - Clamp01(m_Rect.yMin)) * Screen.height); } }
		float Aspect { get { return PixelWidth / PixelHeight; } }
		float TanHalfFov { get { return (float)Math.Tan(m_FieldOfView * Math.PI / 360.0); } }
		static float Clamp01(float v) { return Math.Max(0f, Math.Min(1f, v)); }

		/// <summary>The point in camera space: x right, y up, z forward.</summary>
		internal Vector3 ToCameraSpace(Vector3 world)
		{
			return Quaternion.Inverse(transform.rotation) * (world - transform.position);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = ToCameraSpace(position);
			float z = Math.Abs(p.z) < 1e-7f ? 1e-7f : p.z;
			float t = TanHalfFov;
			return new Vector3(0.5f + 0.5f * p.x / (z * t * Aspect), 0.5f + 0.5f * p.y / (z * t), p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(PixelX + v.x * PixelWidth, PixelY + v.y * PixelHeight, v.z);
		}

		/// <summary>Ray from the near plane through the viewport point (0..1).</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			float t = TanHalfFov;
			Vector3 local = new Vector3((position.x * 2f - 1f) * t * Aspect, (position.y * 2f - 1f) * t, 1f);
			Vector3 dir = transform.rotation * local;
			Ray ray = new Ray();
			ray.origin = transform.position + dir * m_NearClipPlane;
			ray.direction = dir.normalized;
			return ray;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(new Vector3((position.x - PixelX) / PixelWidth, (position.y - PixelY) / PixelHeight, position.z));
		}

		/// <summary>True when the sphere touches the view frustum.</summary>
		internal bool SphereInFrustum(Vector3 centre, float radius)
		{
			Vector3 p = ToCameraSpace(centre);
			if (p.z < m_NearClipPlane - radius || p.z > m_FarClipPlane + radius) return false;
			float ty = TanHalfFov, tx = ty * Aspect;
			float nx = (float)Math.Sqrt(1f + tx * tx), ny = (float)Math.Sqrt(1f + ty * ty);
			if ((Math.Abs(p.x) - tx * p.z) / nx > radius) return false;
			if ((Math.Abs(p.y) - ty * p.z) / ny > radius) return false;
			return true;
		}
	}
}
