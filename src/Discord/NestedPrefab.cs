using UnityEngine;

namespace Discord
{
	/// <summary>
	/// Nested prefab.
	/// A prefab instance that stores the reference to what prefab it was instantiated from
	/// and contains the logic to rebuild said instance should that prefab change at edit time.
	/// </summary>
	[AddComponentMenu( "Discord/Nested Prefab" )]
	public class NestedPrefab : NestedPrefabBase
	{
		public GameObject m_Prefab;
		public bool m_EnabledWhenSpawned = true;
		
		public override void OnBuild( IJobInterface buildJob )
		{
			// A null prefab still finishes the job, so an empty nested prefab builds to nothing
			// without stalling the queue.
			if (m_Prefab != null)
			{
				GameObject child = CreateChild( m_Prefab );
				child.SetActive( m_EnabledWhenSpawned );
			}
			
			buildJob.Finish();
		}

		/// <summary>
		/// Converts an object into a nested prefab instance.
		/// Note: This method does not nest the original object into the new nested object. Nor does it set the original object to be deactivated.
		/// </summary>
		/// <returns>The from object.</returns>
		/// <param name="obj">The object to convert from. Will be created as a child of this new nested objects parent.</param>
		/// <param name="prefab">The prefab to nest to.</param>
		public static GameObject ConvertFromObject( GameObject obj, GameObject prefab )
		{
			// The new object copies the source's parent, local transform, sibling order, layer and
			// active state, so it sits where the source was.
			GameObject nested = new GameObject( obj.name + "_NP" );
			nested.transform.SetParent( obj.transform.parent );
			nested.transform.localPosition = obj.transform.localPosition;
			nested.transform.localRotation = obj.transform.localRotation;
			nested.transform.localScale = obj.transform.localScale;
			nested.transform.SetSiblingIndex( obj.transform.GetSiblingIndex() );
			nested.gameObject.layer = obj.layer;
			nested.gameObject.SetActive( obj.activeSelf );

			NestedPrefab nestedPrefab = nested.AddComponent<NestedPrefab>();
			nestedPrefab.m_Prefab = prefab;
			// Builds at once in the same call, so the returned object already has its child.
			BuildNestedState( nested );

			return nested;
		}

		void OnDrawGizmos()
		{
			if (!Built)
			{
				Gizmos.color = Color.white;
				// Drawing in local space makes the unit cube follow position, rotation and scale.
				Gizmos.matrix = transform.localToWorldMatrix;
				Gizmos.DrawCube( VectorUtils.zero3, VectorUtils.one3 );

				Gizmos.color = Color.red;
				// Short coloured stubs just past the cube face mark the local X, Y and Z axes.
				Gizmos.DrawLine( VectorUtils.right3 * 0.5f, VectorUtils.right3 * 0.6f );
				Gizmos.color = Color.green;
				Gizmos.DrawLine( VectorUtils.up3 * 0.5f, VectorUtils.up3 * 0.6f );
				Gizmos.color = Color.blue;
				Gizmos.DrawLine( VectorUtils.forward3 * 0.5f, VectorUtils.forward3 * 0.6f );

				// Gizmos.matrix is shared state; reset it so later gizmo code draws in world
				// space.
				Gizmos.matrix = Matrix4x4.identity;
			}
		}
	}
}
