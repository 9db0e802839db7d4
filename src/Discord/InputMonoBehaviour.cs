// A player-specific behaviour that InputSystem drives while it is registered and enabled.
using UnityEngine;

namespace Discord
{
	public class InputMonoBehaviour : PlayerSpecificMonoBehaviour
	{
		private DObjRefNode<InputMonoBehaviour> m_Linkage = new DObjRefNode<InputMonoBehaviour>();
		private PlayerDelegate m_OnClaimed = null;
		private VoidDelegate m_OnReleased = null;

		/// <summary>
		/// Node InputSystem keeps in its inactive or active list.
		/// </summary>
		public DObjRefNode<InputMonoBehaviour> Linkage { get { return m_Linkage; } }
		public bool Registered { get { return m_Linkage.InList; } }

		public virtual void OnEnable()
		{
			InputSystem.Register(this);
		}

		public virtual void OnDisable()
		{
			InputSystem.UnRegister(this);
		}

		public virtual void InputUpdate() { }
		public virtual void OnInputEnable() { }
		public virtual void OnInputDisable() { }
		public virtual void OnFilterChange() { }

		/// <summary>
		/// onClaimed runs now when already claimed, and on every later claim; onReleased on release.
		/// </summary>
		public void AddPlayerCallbacks(PlayerDelegate onClaimed, VoidDelegate onReleased)
		{
			m_OnClaimed += onClaimed;
			m_OnReleased += onReleased;
			if (IsClaimed && onClaimed != null)
			{
				onClaimed(Player);
			}
		}

		internal override void ClaimBy(PlayerSession player)
		{
			bool changed = Player != player;
			base.ClaimBy(player);
			if (changed && m_OnClaimed != null)
			{
				m_OnClaimed(player);
			}
		}

		internal override void Release()
		{
			bool wasClaimed = IsClaimed;
			base.Release();
			if (wasClaimed && m_OnReleased != null)
			{
				m_OnReleased();
			}
		}
	}
}
