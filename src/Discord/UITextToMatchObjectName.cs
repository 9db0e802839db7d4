/*
 * After a build step, shows this GameObject's name in m_Target.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Discord{
	public class UITextToMatchObjectName : NestedFixupMonoBehaviour
	{
		public Text m_Target;
		
		public override void OnBuildComplete()
		{
			MenuLocaliser localizer = m_Target.GetComponent<MenuLocaliser>();
			// With a localiser present, only its original text is set, and m_Target.text is not
			// written here.
			if (localizer)
			{
				localizer.SetOriginalText(gameObject.name);
			}
			else
			{
				m_Target.text = gameObject.name;
			}
		}
	}
}
