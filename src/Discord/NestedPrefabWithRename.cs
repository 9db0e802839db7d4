/*
 * Builds one child from the prefab in a single call, then sets its active state and always applies
 * the stored name. PrefabInfo holds per-slot rename, prefab and active settings.
 */
using UnityEngine;

namespace Discord
{
	[System.Serializable]
	public class PrefabInfo
	{
		public string m_Rename;
		public GameObject m_Prefab;
		public bool m_EnableWhenSpawned = true;
	}

	[AddComponentMenu( "Discord/Nested Prefab + Rename" )]
	public class NestedPrefabWithRename : NestedPrefabBase
	{
		public GameObject m_Prefab;
		public string m_Rename;
		public bool m_EnabledWhenSpawned = true;
		
		public override void OnBuild( IJobInterface buildJob )
		{
			GameObject child = CreateChild( m_Prefab );
			child.SetActive( m_EnabledWhenSpawned );
			child.name = m_Rename;
			
			buildJob.Finish();
		}
		
		/// <summary>
		/// While unbuilt, draws a white cube the size of the object's world scale.
		/// </summary>
		void OnDrawGizmos()
		{
			if (!Built)
			{
				Gizmos.color = Color.white;
				Gizmos.DrawCube( transform.position, transform.lossyScale );
			}
		}
	}
}
