/*
 * Creates its child as a sibling under its own parent rather than under itself. For that reason it
 * keeps the created object in a field, which both the built check and Unbuild rely on.
 */
using UnityEngine;

namespace Discord
{
	[AddComponentMenu( "Discord/Nested UI Prefab" )]
	public class NestedUIPrefab : NestedPrefabBase
	{
		public GameObject m_Prefab;
		public string m_Rename;
		public bool m_EnabledWhenSpawned = true;
		
		/// <summary>
		/// Unity does not serialize this private field, so after a reload Built reads false until
		/// the object is rebuilt.
		/// </summary>
		private GameObject m_BuiltObject = null;
		
		public override bool Built
		{
			get { return m_BuiltObject != null && !Building; }
		}
		
		public override void OnBuild( IJobInterface buildJob )
		{
			GameObject child = CreateChild( transform.parent.gameObject, m_Prefab );
			child.SetActive( m_EnabledWhenSpawned );
			child.name = m_Rename;
			
			m_BuiltObject = child;
			buildJob.Finish();
		}
		
		public override bool Unbuild()
		{
			if (Built)
			{
				CorrectDestroy( m_BuiltObject );
				return true;
			}
			
			return false;
		}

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
