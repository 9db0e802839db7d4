/*
 * Sets a Text's string on request; m_ParameterName is the key that MenuSubHandler.FindTextSetter
 * matches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Discord{
	public class UITextSetter : MonoBehaviour{

		public Text m_Target;
		public string m_ParameterName;

		public void SetText(string value){
			if(m_Target == null){
				// Found on first use; GetComponentInChildren also checks this object itself.
				m_Target = GetComponentInChildren<Text>();
			}
			if(m_Target){
				m_Target.text = value;
				MenuLocaliser localizer = m_Target.GetComponent<MenuLocaliser>();
				if (localizer)
				{
					localizer.SetOriginalText(value);
				}
			}
		}
	}
}
