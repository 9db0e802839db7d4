using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Discord
{
    #region ObjectPool

    /// <summary>
    /// Attached to gameObjects in an object pool.
    /// </summary>
    [AddComponentMenu ("")]
    public class ObjectPoolMarker : MonoBehaviour
    {
		/// <summary>
		/// The object pool that holds this instance.
		/// </summary>
		public GameObjectPool m_ObjectPool;

		public ObjectPoolMarker ()
		{}

		/// <summary>
		/// Adds this instance back to its pool.
		/// </summary>
		public void ReturnToPool ()
		{
			// m_ObjectPool must be assigned, normally by the pool when it creates the object;
			// otherwise this throws NullReferenceException.
			m_ObjectPool.Push (this.gameObject);
		}
    }
    #endregion ObjectPool

    #region ObjectUtils
    /// <summary>
    /// Tells CodeStandards script to ignore the item this is attached to.
    /// </summary>
    [AttributeUsage (AttributeTargets.All)]
	public class CodeStandardsIgnore : Attribute
    {}

    public class ObjectUtils : MonoBehaviour
    {

		/// <summary>
		/// Finds all root objects available, optimised for Unity 5.4+.
		/// </summary>
		/// <returns>The all root objects.</returns>
		public static List<GameObject> FindAllRootObjects ()
		{
			List<GameObject> combined = new List<GameObject> ();

			// Covers every loaded scene, including additive ones, because GetRootGameObjects works
			// per scene.
			for (int i = 0; i < SceneManager.sceneCount; ++i) {
				combined.AddRange (SceneManager.GetSceneAt (i).GetRootGameObjects ());
			}

			return combined;
		}

		/// <summary>
		/// Find all instances of type T that can be seen by this instance.
		/// </summary>
		public static List<T> FindAllObjects<T> (bool includeInactive)
		{
			List<T> output = new List<T> ();
			foreach (GameObject obj in FindAllRootObjects ()) {
				// Each root is searched with its children, so every matching component in a loaded
				// scene is returned once. includeInactive also reaches disabled subtrees.
				output.AddRange (obj.GetComponentsInChildren<T> (includeInactive));
			}
			return output;
		}

		/// <summary>
		/// Determines whether this instance compare tags of the specified gameObject and tags resultIfEmpty.
		/// </summary>
		/// <returns><c>true</c> if this instance compare tags the specified gameObject tags resultIfEmpty; otherwise, <c>false</c>.</returns>
		public static bool CompareTags (GameObject gameObject, string[] tags, bool resultIfEmpty)
		{
			// A null or empty tag list means "no filter" and returns resultIfEmpty; a non-empty
			// list returns true on the first tag that matches.
			if (tags != null) {

				int count = tags.Length;

				if (count > 0) {

					// If this component meets a tag in the list, we can collect it!
					for (int i = 0; i < count; ++i) {
						if (gameObject.CompareTag (tags [i])) {
							return true;
						}
					}

					// We were unable to find a tag in list
					return false;
				}
			}

			// If none specified in list, return the default
			return resultIfEmpty;
		}
    }
    #endregion ObjectUtils

    #region OnTriggerCollected
    /// <summary>
    /// Component that is added to any GameObject that collides with a Collector. This instance can be queried to ascertain whether it has been collected, and by which collector. Allows collectables to be easily picked up, regardless of collider layers.
    /// </summary>
    public class OnTriggerCollected : MonoBehaviour
	{
		/// <summary>
		/// A list of collectors that this object currently belongs to.
		/// </summary>
		IndexedSet<OnTriggerCollector> m_Collectors = new IndexedSet<OnTriggerCollector> ();

		public OnTriggerCollected ()
		{}

		/// <summary>
		/// Adds this instance of GameObject to the specified collector.
		/// </summary>
		/// <param name="collector">Collector.</param>
		public void Collect (OnTriggerCollector collector)
		{
			// AddUnique keeps a collector from being recorded twice when the trigger enters more
			// than once.
			m_Collectors.AddUnique (collector);
		}

		/// <summary>
		/// Removes this instance of GameObject from the specified collector.
		/// </summary>
		/// <param name="collector">Collector.</param>
		public void Squander (OnTriggerCollector collector)
		{
			m_Collectors.Remove (collector);
		}

		/// <summary>
		/// Makes sure the GameObject is squandered when this component is disabled.
		/// </summary>
		void OnDisable ()
		{
			// Force squander on every collector currently holding this object
			for (int i = m_Collectors.Count - 1; i >= 0; i--)
			{
				// The Unity null check skips collectors that were already destroyed.
				if (m_Collectors[i])
				{
					m_Collectors[i].Squander(this.gameObject);
				}
			}

			// Cleared afterwards for any entries the callbacks did not remove, such as destroyed
			// collectors.
			m_Collectors.Clear();
		}

		void OnColliderDestroyed() {
			for (int i = m_Collectors.Count - 1; i >= 0; i--) {
				
				// Collection pattern should call method internally between itself and target GameObject
				m_Collectors[i].Squander(gameObject);
			}
		}
	}
    #endregion OnTriggerCollected

    #region OnTriggerCollector

    /// <summary>
    /// Collects GameObjects when they collide with objects of a certain tag or with a certain component type.
    /// </summary>
    public class OnTriggerCollector : ExtendedMonoBehaviour
	{
		/// <summary>
		/// A list of tags that are collected.
		/// </summary>
		public StringSet m_TagsToCollect = new StringSet ();

		/// <summary>
		/// A list of component names that are collected.
		/// </summary>
		public StringSet m_ComponentsToCollect = new StringSet ();

		/// <summary>
		/// Stores the collection of GameObjects collected by this collector.
		/// </summary>
		GameObjectIndexedSet m_Collection = new GameObjectIndexedSet ();

		/// <summary>
		/// Gets the collection.
		/// </summary>
		public GameObjectIndexedSet Collection {
			get { return m_Collection; }
		}

		public OnTriggerCollector ()
		{}

		/// <summary>
		/// Makes sure objects are squandered when this component gets deactivated.
		/// </summary>
		void OnDisable ()
		{
			// Force squander on all collected items
			for (int i = 0, count = m_Collection.Count; i < count; ++i) {

				OnTriggerCollected collectedComponent = CheckForOrAddComponent<OnTriggerCollected> (m_Collection [i], false);

				// Collection pattern should call method internally between itself and target GameObject
				collectedComponent.Squander (this);
			}

			// Clears without firing OnSquander messages, so listeners get no per-object notice on
			// disable.
			m_Collection.Clear();
		}

		/// <summary>
		/// Collects the specified GameObject. This adds it to a list of saved items, and sends an event to this instance.
		/// </summary>
		/// <param name="obj">Object to collect.</param>
		public void Collect (GameObject obj)
		{
			// The component handshake and the messages run only on the first add; repeat enter
			// events are ignored.
			if (m_Collection.AddUnique (obj)) {

				// Add collected component and deal with automatic removal
				OnTriggerCollected collectedComponent = CheckForOrAddComponent<OnTriggerCollected> (obj, true);

				// Collection pattern should call method internally between itself and target GameObject
				collectedComponent.Collect (this);

				// OnCollectionChanged is sent before OnCollect, so receivers see the changed set
				// before the per-object event.
				SendMessage ("OnCollectionChanged", SendMessageOptions.DontRequireReceiver);
				SendMessage ("OnCollect", obj, SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// Squanders the specified GameObject. This removes it from the saved list of items, and sends an event to this instance.
		/// </summary>
		/// <param name="obj">Object to squander.</param>
		public void Squander (GameObject obj)
		{
			// Removal happens first, so re-entrant calls from OnTriggerCollected.OnDisable find
			// the object gone and stop there.
			if (m_Collection.Remove (obj)) {

				OnTriggerCollected component = CheckForOrAddComponent<OnTriggerCollected> (obj, false);

				// Collection pattern should call method internally between itself and target GameObject
				component.Squander (this);

				SendMessage ("OnCollectionChanged", SendMessageOptions.DontRequireReceiver);
				SendMessage ("OnSquander", obj, SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// Handles entrance on PhysicsTriggerEnter.
		/// </summary>
		/// <param name="collider">Colliding object.</param>
		void OnTriggerEnter (Collider collider)
		{
			int componentsToCollectCount = m_ComponentsToCollect.Count;

			// Add all
			if (m_TagsToCollect.IsEmpty && componentsToCollectCount == 0) {
				Collect (collider.gameObject);
			}

			// Add via tag
			else if (m_TagsToCollect.Contains (collider.gameObject.tag)) {
				Collect (collider.gameObject);
			}

			// Add via component
			else if (componentsToCollectCount > 0) {

				// GetComponent(string) looks up by type name. The loop stops at the first match,
				// so the object is collected once.
				foreach (var type in m_ComponentsToCollect) {
					var component = collider.gameObject.GetComponent (type);
					if (component != null) {
						Collect (collider.gameObject);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Handles exit on PhysicsTriggerExit.
		/// </summary>
		/// <param name="collider">Colliding object.</param>
		void OnTriggerExit (Collider collider)
		{
			int componentsToCollectCount = m_ComponentsToCollect.Count;

			// Remove all
			if (m_TagsToCollect.IsEmpty && componentsToCollectCount == 0) {
				Squander (collider.gameObject);
			}

			// Remove via tag
			else if (m_TagsToCollect.Contains (collider.gameObject.tag)) {
				Squander (collider.gameObject);
			}

			// Remove via component
			else if (componentsToCollectCount > 0) {

				foreach (var type in m_ComponentsToCollect) {
					var component = collider.gameObject.GetComponent (type);
					if (component != null) {
						Squander (collider.gameObject);
						break;
					}
				}
			}
		}
    }
    #endregion OnTriggerCollector
}
