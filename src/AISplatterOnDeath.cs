using UnityEngine;
using Discord;

public class AISplatterOnDeath : ExtendedMonoBehaviour
{
	public GameObject m_MoveIntoSceneOnDeath;

	public GameObject m_SplatterTrigger;

	/// <summary>
	/// Unparents first so the object is still in the scene after the gobbler goes, then ejects its
	/// contents, then shows the splatter.
	/// </summary>
	void OnGobblerEaten()
	{
		// first break any connection to the parent 
		if (m_MoveIntoSceneOnDeath != null)
		{
			m_MoveIntoSceneOnDeath.transform.SetParent(null);
		}

		// then eject any bubbles that are contained 
		Stomach stomach = GetComponent<Stomach>();
		if (stomach != null)
		{
			stomach.EjectAll();
		}

		// finally turn on the particles 
		m_SplatterTrigger.SetActive(true);
	}

}
