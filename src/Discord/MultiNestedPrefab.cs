/*
 * Spawns one copy of the prefab each time the same build job is called, adding the call count to
 * each copy's name.
 */
using UnityEngine;

namespace Discord
{
	[AddComponentMenu( "Discord/Multi Nested Prefab" )]
	public class MultiNestedPrefab : NestedPrefab
	{
		public int m_Instances = 0;

		public override void OnBuild( IJobInterface buildJob )
		{
			if (m_Prefab != null)
			{
				int callCount = buildJob.CallCount();

				GameObject child = CreateChild( m_Prefab );
				child.name = child.name + callCount;
				child.SetActive( m_EnabledWhenSpawned );

				// Call counts start at 0, so m_Instances 3 makes copies 0, 1 and 2, while 0 or 1
				// still makes a single copy.
				if (callCount >= m_Instances - 1)
				{
					buildJob.Finish();
				}
			}
			else
			{
				buildJob.Finish();
			}
		}
	}
}
