using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Discord
{
	/// <summary>
	/// The empty menu path keeps this base class out of the component menu.
	/// </summary>
	[AddComponentMenu( "" )]
	public class NestedPrefabBase : ExtendedMonoBehaviour
	{
		private bool m_Building = false;

		/// <summary>
		/// Counts any child as built output; subclasses with other children override this.
		/// </summary>
		public virtual bool Built
		{
			get { return transform.childCount > 0 && !m_Building; }
		}
		
		public bool Building
		{
			get { return m_Building; }
		}

		public virtual void OnBuild( IJobInterface buildJob ) {}

		/// <summary>
		/// Destroys all child nested prefabs.
		/// </summary>
		/// <returns>
		/// The number of nested prefability objects that were destroyed.
		/// </returns>
		public static int UnbuildNestedState( GameObject obj )
		{
			// Only roots are unbuilt directly; destroying a root's children removes any nested
			// prefabs under them.
			NestedPrefabBase[] nested = obj.GetComponentsInChildren<NestedPrefabBase>( true );
			
			// Find the root nested objects
			List<NestedPrefabBase> roots = new List<NestedPrefabBase>();
			int count = 0;
			foreach (NestedPrefabBase nestedP in nested)
			{
				if (nestedP.IsRootNestedPrefab())
				{
					roots.Add( nestedP );
				}
			}

			// Unbuild each one
			// This path also unbuilds child nested prefabs
			foreach (NestedPrefabBase nestedP in roots)
			{
				if (nestedP.Unbuild())
				{
					++count;
				}
			}

			return count;
		}

		/// <summary>
		/// Processes any unbuilt nested prefabs on the given object.
		/// </summary>
		/// <returns>
		/// Returns true if any nested objects *were* built, false if no nested objects were built.
		/// </returns>
		public static bool BuildNestedState( GameObject obj )
		{
			bool built = false;

			NestedPrefabBase[] nested = obj.GetComponentsInChildren<NestedPrefabBase>( true );
			foreach (NestedPrefabBase nestedP in nested)
			{
				// Skipping objects in the middle of a build stops inspector redraws from starting
				// a second build.
				if (!nestedP.Built && !nestedP.Building)
				{
					built = true;
					nestedP.BuildNow();
				}
			}

			return built;
		}

		protected GameObject CreateChild( GameObject folder, GameObject prefab )
		{
			return CreateObject( folder, prefab, transform.position, transform.rotation, 1.0f );
		}

		protected GameObject CreateChild( GameObject prefab )
		{
			return CreateObject( gameObject, prefab, transform.position, transform.rotation, 1.0f );
		}
		
		protected GameObject CreateChild( GameObject prefab, Vector3 position, Quaternion rotation, float localScale = 1.0f )
		{
			return CreateObject( gameObject, prefab, position, rotation, localScale );
		}

		protected GameObject CreateObject( GameObject parentObject, GameObject prefab, Vector3 position, Quaternion rotation, float localScale = 1.0f )
		{
			// Created inactive and activated only at the end, once scale, flags and collider
			// refresh are done.
			GameObject child = parentObject.transform.InstantiateDisabled( prefab, position, rotation );
			
			child.transform.localScale = new Vector3( localScale, localScale, localScale );
			
			// Built children are never saved; they are recreated from the nested prefab
			child.hideFlags = HideFlags.DontSave;

			// Force re-cache of child collider transforms
			MeshCollider[] colliders = GetComponentsInChildren<MeshCollider>();
			for (int n = colliders.Length - 1; n >= 0; --n)
			{
				Collider collider = colliders[n];
				if (collider.enabled)
				{
					collider.enabled = false;
					collider.enabled = true;
				}
			}

			child.SetActive( true );

			return child;
		}
		
		public bool IsRootNestedPrefab()
		{
			Transform current = transform.parent;
			
			bool isRoot = true;
			while (isRoot && current != null)
			{
				if (current.GetComponent<NestedPrefabBase>() != null)
				{
					isRoot = false;
				}
				else
				{
					current = current.parent;
				}
			}
			
			return isRoot;
		}
		
		/// <summary>
		/// Walks to the top and keeps the last nested prefab found, so the outermost one wins over
		/// closer ones.
		/// </summary>
		public NestedPrefabBase GetRootNestedPrefab()
		{
			NestedPrefabBase root = this;
			Transform current = transform.parent;
			while (current != null)
			{
				NestedPrefabBase nested = current.GetComponent<NestedPrefabBase>();
				if (nested != null)
					root = nested;

				current = current.parent;
			}
			
			return root;
		}

		public void BuildNow()
		{
			// A fresh builder with no time cap runs the whole job chain, including jobs queued
			// during it, within this call.
			NestedPrefabBuilder builder = new NestedPrefabBuilder();
			builder.AddJob( BuildThis );
			builder.DoSomeJobs( int.MaxValue );
			builder.Complete();
		}

		public void Build()
		{
			if (Application.isPlaying)
			{
				// In play mode the build is spread over frames at about 20 ms each; in the editor
				// it finishes at once.
				StartCoroutine( DoPartialBuild() );
			}
			else
			{
				BuildNow();
			}
		}

		public virtual bool Unbuild()
		{
			if (Built)
			{
				// Children are copied out first because destroying while indexing could shift the
				// later ones.
				Transform[] children = new Transform[transform.childCount];
				int count = transform.childCount;

				for (int n = 0; n < count; ++n)
				{
					children[n] = transform.GetChild( n );
				}

				for (int n = 0; n < count; ++n)
				{
					CorrectDestroy( children[n].gameObject );
				}

				return true;
			}

			return false;
		}

		protected void AddBuildJob( JobDelegate call, NestedPrefabBuilder builder )
		{
			builder.AddJob( call );
		}

		protected void AddChildJob( NestedPrefabBase child, NestedPrefabBuilder builder )
		{
			AddBuildJob( child.BuildThis, builder );
		}
		
		/// <summary>
		/// Queues only the nested prefabs directly below this one; each BuildThis then queues its
		/// own children, so deeper ones are built once.
		/// </summary>
		private void AddChildJobs( IJobInterface job )
		{
			NestedPrefabBase[] childPrefabs = GetComponentsInChildren<NestedPrefabBase>( true );
			foreach (NestedPrefabBase child in childPrefabs)
			{
				if (child != this && GetParentNestedPrefab( child ) == this)
					AddBuildJob( child.BuildThis, job.Builder );
			}
		}

		private static NestedPrefabBase GetParentNestedPrefab( NestedPrefabBase child )
		{
			Transform current = child.transform.parent;
			while (current != null)
			{
				NestedPrefabBase nested = current.GetComponent<NestedPrefabBase>();
				if (nested != null)
					return nested;

				current = current.parent;
			}

			return null;
		}
		
		private void InformFixupObjectsOfJobComplete()
		{
			NestedFixupMonoBehaviour[] fixups = GetComponentsInChildren<NestedFixupMonoBehaviour>( true );
			NestedFixupMonoBehaviour own = GetComponent<NestedFixupMonoBehaviour>();
			
			int count = fixups.Length;
			for (int n = 0; n < count; ++n)
			{
				if (fixups[n] != own)
					fixups[n].OnBuildComplete();
			}
		}
		
		private void CompleteFixup( IJobInterface buildJob )
		{
			// Only queued when BuildThis found a fixup on this object, so the lookup is expected
			// to succeed.
			GetComponent<NestedFixupMonoBehaviour>().OnBuildComplete();

			m_Building = false;
			InformFixupObjectsOfJobComplete();
			buildJob.Finish();
		}

		private void CompleteBuild( IJobInterface buildJob )
		{
			m_Building = false;
			InformFixupObjectsOfJobComplete();
			buildJob.Finish();
		}

		public void BuildThis( IJobInterface buildJob )
		{
			// m_Building is to inform anyone who cares that the logic has already been called. This is so nested prefabascan be built during OnInspectorGUI
			m_Building = true;

			NestedFixupMonoBehaviour fixup = GetComponent<NestedFixupMonoBehaviour>();
			// An unfinished job is invoked again; the fixup hears of the start only once.
			if (fixup && buildJob.CallCount() == 0)
			{
				fixup.OnBuildStarted();
			}

			OnBuild( buildJob );
			// Children and completion are queued only once OnBuild finishes; an unfinished job
			// gets called again on a later pass.
			if (buildJob.IsFinished())
			{
				AddChildJobs( buildJob );
				if (fixup)
				{
					AddBuildJob( CompleteFixup, buildJob.Builder );
				}
				else
				{
					AddBuildJob( CompleteBuild, buildJob.Builder );
				}
			}
		}
		
		public IEnumerator DoPartialBuild()
		{
			// Existing output is cleared first so the build starts from no children.
			Unbuild();

			NestedPrefabBuilder builder = new NestedPrefabBuilder();
			builder.AddJob( BuildThis );
			while (builder.DoSomeJobs( 20 ))
			{
				yield return null;
			}

			builder.Complete();
		}
	}
}
