/*
 * Shows a named integer each frame, taken from a player's data, or from the pending session data
 * while no player is found.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Discord{
	public class UIPendingInt : MonoBehaviour{

		public string m_DataName;
		public string m_Format = "0";

		private Text m_Text;
		private int m_Value = int.MaxValue;
		private PlayerSession m_player;

		void Start(){
			if(BootLoader.Booted){
				m_Text = GetComponent<Text>();
				//This is unsafe, but will do for now
				MenuHandler handler = GetComponentInParent<MenuHandler>();
				m_player = handler.Player;
			}
		}

		void Update(){
			if(m_player == null){
				// Retried every frame while no player is set, falling back to player 0.
				m_player = PlayerSessionManager.GetPlayer(0);
			}
			if(m_Text != null && !string.IsNullOrEmpty(m_DataName)){
				if(m_player != null){
					SetValue(m_player.Data.GetInt(m_DataName));
				}else{
					SetValue(PlayerSessionManager.GetPendingDataInt(m_DataName));
				}
			}
		}

		void SetValue(int newValue){
			int oldval = 0;
			// With the default "0" format, integers round-trip, so the parse check only rewrites
			// text that was changed elsewhere.
			if(m_Value != newValue || (int.TryParse(m_Text.text,out oldval) && oldval != newValue)){
				m_Text.text = newValue.ToString(m_Format);
				m_Value = newValue;
			}
		}
	}
}
