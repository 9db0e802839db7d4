// A behaviour that belongs to one player once PlayerSession.AssignGameObject claims its object.
using UnityEngine;

namespace Discord
{
	public class PlayerSpecificMonoBehaviour : ExtendedMonoBehaviour
	{
		private PlayerSession m_Player = null;

		/// <summary>
		/// Null until claimed.
		/// </summary>
		public PlayerSession Player { get { return m_Player; } }
		public int PlayerID { get { return m_Player != null ? m_Player.PlayerID : -1; } }
		public bool IsClaimed { get { return m_Player != null; } }

		protected virtual void OnClaimedByPlayer(PlayerSession player) { }
		protected virtual void OnReleasedByPlayer(int playerID) { }

		/// <summary>
		/// Called by PlayerSession; a claim by another player releases the old one first.
		/// </summary>
		internal virtual void ClaimBy(PlayerSession player)
		{
			if (m_Player != player)
			{
				Release();
				m_Player = player;
				OnClaimedByPlayer(player);
			}
		}

		internal virtual void Release()
		{
			if (m_Player != null)
			{
				int playerID = m_Player.PlayerID;
				m_Player = null;
				OnReleasedByPlayer(playerID);
			}
		}
	}
}
