// One local player: its saved data and preferences, its camera focus module and the objects it claims.
using UnityEngine;

namespace Discord
{
	public class PlayerSession : ExtendedMonoBehaviour
	{
		public int m_PlayerID = -1;
		public DInput.PlayerInputDevice m_InputDevice = DInput.PlayerInputDevice.None;

		private PlayerData m_Data = null;
		private PlayerData m_Prefs = null;
		private CameraFocusFollowModule m_FocusFollow = null;
		private GameObject m_PlayerRoot = null;
		private PlayerRootDelegate m_OnNewPlayerRoot = null;

		public int PlayerID { get { return m_PlayerID; } }
		public PlayerData Data { get { return m_Data; } }
		public PlayerData Prefs { get { return m_Prefs; } }
		public CameraFocusFollowModule FocusFollow { get { return m_FocusFollow; } }
		public GameObject PlayerRoot { get { return m_PlayerRoot; } }
		public Vector3 Position { get { return m_FocusFollow.CompletePosition; } }

		/// <summary>
		/// Data and preferences live on the children "Data" and "Prefs"; the focus module on this object.
		/// </summary>
		public void Init()
		{
			m_Data = CheckForOrAddComponent<PlayerData>(CheckForOrAddChild(gameObject, "Data"), true);
			m_Prefs = CheckForOrAddComponent<PlayerData>(CheckForOrAddChild(gameObject, "Prefs"), true);
			m_FocusFollow = CheckForOrAddComponent<CameraFocusFollowModule>(gameObject, true);
		}

		public GameView GetView()
		{
			return Singleton<GameViewManager>.Instance.GetFirstPlayerView(m_PlayerID);
		}

		/// <summary>
		/// Claims every player-specific behaviour on the object and below it, inactive ones included.
		/// </summary>
		public void AssignGameObject(GameObject obj)
		{
			foreach (PlayerSpecificMonoBehaviour item in obj.GetComponentsInChildren<PlayerSpecificMonoBehaviour>(true))
			{
				item.ClaimBy(this);
			}
		}

		public void AssignPlayerRoot(GameObject root)
		{
			AssignGameObject(root);
			m_PlayerRoot = root;
			if (m_OnNewPlayerRoot != null)
			{
				m_OnNewPlayerRoot(root);
			}
		}

		/// <summary>
		/// Releases the behaviours below obj that this player holds.
		/// </summary>
		public void ReleaseGameObject(GameObject obj)
		{
			if (obj == null)
			{
				return;
			}
			foreach (PlayerSpecificMonoBehaviour item in obj.GetComponentsInChildren<PlayerSpecificMonoBehaviour>(true))
			{
				if (item.Player == this)
				{
					item.Release();
				}
			}
			if (m_PlayerRoot == obj)
			{
				m_PlayerRoot = null;
			}
		}

		public void ReleaseAndDestroyGameObject(GameObject obj)
		{
			if (obj != null)
			{
				ReleaseGameObject(obj);
				CorrectDestroy(obj);
			}
		}

		/// <summary>
		/// Called now with the current root if there is one, then with each new root.
		/// </summary>
		public void AddNewPlayerRootHandler(PlayerRootDelegate call)
		{
			m_OnNewPlayerRoot -= call;
			m_OnNewPlayerRoot += call;
			if (m_PlayerRoot != null)
			{
				call(m_PlayerRoot);
			}
		}

		public void RemoveNewPlayerRootHandler(PlayerRootDelegate call)
		{
			m_OnNewPlayerRoot -= call;
		}

		/// <summary>
		/// Loads saved preferences and data; true when saved data was found.
		/// </summary>
		public bool Load()
		{
			new LoadJob("PlayerPreferences", m_Prefs).Load();
			return new LoadJob("PlayerData", m_Data).Load();
		}

		public void Save()
		{
			new SaveJob("PlayerPreferences", m_Prefs).Save();
			new SaveJob("PlayerData", m_Data).Save();
		}
	}
}
