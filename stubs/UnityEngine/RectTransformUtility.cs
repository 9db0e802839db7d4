// Stand-in for the Unity engine: RectTransformUtility (screen point in rect test) and the driven-rect tracker (a no-op outside the editor).
namespace UnityEngine
{
	[System.Flags]
	public enum DrivenTransformProperties
	{
		None = 0,
		AnchoredPosition = 1 << 1 | 1 << 2,
		AnchorMinX = 1 << 4,
		AnchorMinY = 1 << 5,
		AnchorMaxX = 1 << 6,
		AnchorMaxY = 1 << 7,
		SizeDelta = 1 << 8 | 1 << 9
	}

	/// <summary>Marks rect values as driven by a component; only the editor uses it, so it keeps nothing.</summary>
	public struct DrivenRectTransformTracker
	{
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }

		public void Clear() { }
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// Casts the screen point into the rect's plane (through cam; straight along +z when cam is null,
		/// as for a screen-space overlay canvas whose world units are pixels) and tests the local rect.
		/// </summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector3 origin;
			Vector3 direction;
			if (cam == null)
			{
				origin = new Vector3(screenPoint.x, screenPoint.y, rect.position.z - 1f);
				direction = new Vector3(0f, 0f, 1f);
			}
			else
			{
				Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
				origin = ray.origin;
				direction = ray.direction;
			}

			Vector3 normal = rect.rotation * new Vector3(0f, 0f, 1f);
			float denom = Vector3.Dot(direction, normal);
			if (denom == 0f)
				return false;
			float t = Vector3.Dot(rect.position - origin, normal) / denom;
			if (t < 0f)
				return false;

			Vector3 local = rect.InverseTransformPoint(origin + direction * t);
			Rect r = rect.rect;
			return local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height;
		}
	}
}
