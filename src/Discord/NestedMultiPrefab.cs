/*
 * Creates one child per filled prefab slot in a single build call, then applies each slot's
 * optional name and active state.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Discord
{
	[AddComponentMenu( "Discord/Nested Multi Prefab" )]
	public class NestedMultiPrefab : NestedPrefabBase
	{
		[System.Serializable]
		public class PrefabSlot
		{
			public string m_Rename;
			public GameObject m_Prefab;
			public bool m_EnableWhenSpawned = true;
		}

		public List<PrefabSlot> m_Prefabs = new List<PrefabSlot>();

		public override bool Built
		{
			// Every child is counted against the slot count, so a skipped empty slot keeps this
			// false unless other children make up the number.
			get { return transform.childCount == m_Prefabs.Count && !Building; }
		}
		
		public override void OnBuild( IJobInterface buildJob )
		{
			int count = m_Prefabs.Count;

			for (int n = 0; n < count; ++n)
			{
				if (m_Prefabs[n].m_Prefab == null)
				{
					continue;
				}
				GameObject child = CreateChild( m_Prefabs[n].m_Prefab );
				if (!string.IsNullOrEmpty( m_Prefabs[n].m_Rename ))
				{
					child.name = m_Prefabs[n].m_Rename;
				}
				child.SetActive( m_Prefabs[n].m_EnableWhenSpawned );
			}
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
