/*
 * Writes a key and a value into two Text targets; when a target carries a MenuLocaliser, the new
 * string is also handed to it as its original text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Discord{
	public class UIKeyValueTextSetter : MonoBehaviour
	{
		public Text m_KeyTarget;
		public Text m_ValueTarget;
		
		public void Set(string key, string value)
		{
			SetKey (key);
			SetValue (value);
		}

		public void SetKey(string value)
		{
			this.m_KeyTarget.text = value;
			MenuLocaliser localizer = this.m_KeyTarget.GetComponent<MenuLocaliser>();
			// Unity's bool conversion also treats a destroyed localiser as absent.
			if (localizer)
			{
				localizer.SetOriginalText(value);
			}
		}

		public void SetValue(string value)
		{           
			this.m_ValueTarget.text = value;
			MenuLocaliser localizer = this.m_ValueTarget.GetComponent<MenuLocaliser>();
			if (localizer)
			{
				localizer.SetOriginalText(value);
			}
		}
	}
}
