/*
 * Hands building to an IProceduralPrefabBuilder found among the parents and finishes the job after
 * that single call. It offers AddChild and AddChildOfType for creating renamed, optionally
 * inactive children.
 */
using UnityEngine;

using Discord;

namespace Discord
{
	[AddComponentMenu( "Discord/Nested Procedural Prefab" )]
	public class NestedProceduralPrefab : NestedPrefabBase
	{
		private IProceduralPrefabBuilder m_Builder = null;

		public IProceduralPrefabBuilder Builder
		{
			get
			{
				if (m_Builder == null)
				{
					// A found builder is cached, but a null result is not, so a missing builder is
					// searched for again on every access.
					m_Builder = this.GetInterfaceInParent<IProceduralPrefabBuilder>();
				}
				return m_Builder;
			}
		}

		public override bool Built
		{
			get { return (transform.childCount > 0 && !Building); }
		}

		public override void OnBuild( IJobInterface buildJob )
		{
			Builder.BuildProceduralPrefab( buildJob, this );
			buildJob.Finish();
		}

		public GameObject AddChild( GameObject prefab, string rename, bool enable )
		{
			GameObject child = CreateChild( prefab );
			if (!string.IsNullOrEmpty( rename ))
			{
				child.name = rename;
			}
			child.SetActive( enable );

			return child;
		}

		public T AddChildOfType<T>( GameObject prefab, string rename, bool enable ) where T : Component
		{
			GameObject child = CreateChild( prefab );
			if (!string.IsNullOrEmpty( rename ))
			{
				child.name = rename;
			}
			child.SetActive( enable );
			
			// GetComponentInChildren searches only active objects by default, so with enable false
			// this returns null.
			return child.GetComponentInChildren<T>();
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
