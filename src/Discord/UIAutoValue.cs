/*
 * Shows a named player value as a formatted number, looked up each frame first as a bool (1 or 0),
 * then as a float, then as an int.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Discord{
	public class UIAutoValue : MonoBehaviour{

		public string m_SourceValue;
		public string m_Format = "0";

		private Text m_Text;
		/// <summary>
		/// MaxValue makes the first read normally differ, so the text gets written.
		/// </summary>
		private float m_Value = float.MaxValue;
		private PlayerSession m_player;

		void Start(){
			// Before boot, m_Text stays null and Update does nothing.
			if(BootLoader.Booted){
				m_Text = GetComponent<Text>();
				//This is unsafe, but will do for now
				MenuHandler handler = GetComponentInParent<MenuHandler>();
				m_player = handler.Player;
			}
		}

		void Update(){
			PlayerData data = m_player != null ? m_player.Data : null;
			if(m_Text != null && data != null && !string.IsNullOrEmpty(m_SourceValue)){
				if(data.ContainsBool(m_SourceValue)){
					SetValue(data.GetBool(m_SourceValue) != false ? 1.0f : 0.0f);
				}else if(data.ContainsFloat(m_SourceValue)){
					SetValue(data.GetFloat(m_SourceValue));
				}else{
					SetValue(data.GetInt(m_SourceValue));
				}
			}
		}

		void SetValue(float newValue){
			float oldval = 0f;
			// Also rewrites when the shown text parses to a different number. With m_Format "0",
			// 2.6 shows as "3", which parses to 3, so that text is rewritten every frame.
			if(m_Value != newValue || (float.TryParse(m_Text.text,out oldval) && oldval != newValue)){
				m_Text.text = newValue.ToString(m_Format);
				m_Value = newValue;
			}
		}
	}
}
