using UnityEngine;

using System.Collections.Generic;

using Discord;

/// <summary>
/// Send the tracking Unity event when we collide with an object, giving the interaction position
/// and the tag of the object we've collided with.
/// </summary>
public class TrackingOnCollision : MonoBehaviour {

	public List<string> m_Tags = null;
	public string m_Event = null;

	void OnCollisionEnter(Collision other) {
		// Does nothing with no event name, no tag list, or no Tracking singleton.
		if (!string.IsNullOrEmpty(m_Event) && m_Tags != null && Singleton<Tracking>.Exists) {
			foreach (var tag in m_Tags) {
				if (other.gameObject.CompareTag(tag)) {
					// Only the first contact point is reported, and only the first matching tag is
					// sent.
					Singleton<Tracking>.Instance.SendEvent(m_Event, other.contacts[0].point, tag);
					break;
				}
			}
		}
	}
}
