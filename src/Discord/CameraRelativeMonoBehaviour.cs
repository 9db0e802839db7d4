// A behaviour that updates itself for each camera just before that camera draws it.
using UnityEngine;

namespace Discord
{
	public class CameraRelativeMonoBehaviour : ExtendedMonoBehaviour
	{
		public virtual void OnEnable() { }

		protected virtual void BeforeDraw(Camera camera) { }

		void OnWillRenderObject()
		{
			BeforeDraw(Camera.current);
		}
	}
}
