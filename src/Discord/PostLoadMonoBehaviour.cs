// A behaviour SceneLoader tells once its scene has loaded and its nested prefabs are built.
using System.Collections;
using UnityEngine;

namespace Discord
{
	public class PostLoadMonoBehaviour : ExtendedMonoBehaviour
	{
		public virtual void OnPostLoad() { }

		/// <summary>
		/// Calls OnPostLoad on every PostLoadMonoBehaviour under root, inactive ones included.
		/// </summary>
		public static IEnumerator HandlePostLoad(GameObject root)
		{
			foreach (PostLoadMonoBehaviour item in root.GetComponentsInChildren<PostLoadMonoBehaviour>(true))
			{
				item.OnPostLoad();
			}
			yield break;
		}
	}
}
