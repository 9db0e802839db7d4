/*
 * Polls every frame for a named string and shows it in the sibling Text. It reads the owning menu
 * player's data when the object sits under a MenuHandler, and the pending session data otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Discord{
	public class UIAutoString : MonoBehaviour{

		public string m_SourceValue;

		private Text m_Text;
		/// <summary>
		/// Starting value; the text is written only when the fetched value differs from the last
		/// one written.
		/// </summary>
		private string m_Value = "<nothing>";
		private MenuHandler m_Handler;

		void Start(){
			m_Handler = GetComponentInParent<MenuHandler> ();
			m_Text = GetComponent<Text>();
		}

		void Update(){
			if(m_Text != null && !string.IsNullOrEmpty(m_SourceValue)){
				//find string data from the handlers player data by string name
				string newValue = null;
				if (m_Handler != null) {
					PlayerSession player = m_Handler.Player;
					if (player != null) {
						newValue = player.Data.GetString (m_SourceValue);
					}
				} else {
					// With no MenuHandler parent, pending data is read; a handler without a player
					// leaves newValue null, and null is then written to the text.
					newValue = PlayerSessionManager.GetPendingDataString (m_SourceValue);
				}
				if(newValue != m_Value){
					m_Text.text = newValue;
					m_Value = newValue;
				}
			}
		}
	}
}
