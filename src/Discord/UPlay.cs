/*
 * Bridges a Unity game to a native platform plugin reached through UPlayImport. Init starts the
 * plugin and marks the singleton instance as running. From then on, Update pumps the plugin every
 * frame, turns its queued events into C# events, and shows error prefabs when the plugin stops or
 * the account is shared. Asynchronous requests (overlay, shop URL, actions, rewards, achievements,
 * save list) each return a handle that a coroutine polls until it completes, and the outcome goes
 * to a callback. One OverlapLock per request kind keeps a second request of that kind from
 * starting meanwhile. Popups are queued in a linked list and shown one at a time by a coroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using UbiServices;
using Discord;

namespace Discord
{
/// <summary>
/// Reached through Singleton&lt;UPlay&gt;.Instance. Init sets m_Running on that instance, so
/// methods that check m_Running only talk to the plugin after Init has succeeded.
/// </summary>
public class UPlay : DiscordSystem<UPlay>
{
	/// <summary>
	/// HandlePopup instantiates this under this transform and expects a UplayNotification component
	/// on it. While it is null, ShowPopup drops every request without queuing it.
	/// </summary>
	public GameObject m_UPlayPopupPrefab;
	/// <summary>
	/// Instantiated only while m_AccountSharingError is null, so repeated sharing events produce a
	/// single instance.
	/// </summary>
	public GameObject m_UplayAccountSharingErrorPrefab;
	/// <summary>
	/// Shown once after Update finds the plugin can no longer run. Nothing here destroys it.
	/// </summary>
	public GameObject m_UPlayLostErrorPrefab;

	/// <summary>
	/// Holds one popup's arguments between ShowPopup and HandlePopup, which hands them unchanged to
	/// UplayNotification.Init.
	/// </summary>
	public class PendingMessage : DListNode<PendingMessage>
	{
		public UplayNotification.Type m_TitleType;
		public string 				  m_Text;
		public bool 				  m_Offline;
		public int					  m_Points;
		public int					  m_XP;
	}

	/// <summary>
	/// FIFO queue: ShowPopup appends with InsertAtEnd, and HandlePopup takes Root and unlinks it
	/// before showing it.
	/// </summary>
	private DList<PendingMessage> 	m_Messages 					   = new DList<PendingMessage>();	
	/// <summary>
	/// Set only by Init on a successful start and never cleared here. Methods guarded by it return
	/// empty, zero, false or INVALID until then.
	/// </summary>
	private bool 					m_Running						= false;
	/// <summary>
	/// Cleared the first time UplayPlugin_Update returns 0 and never set back in this class. After
	/// that, Update stops calling the plugin's update but keeps reading errors and events.
	/// </summary>
	private bool 					m_ValidToRun					= true;
	private bool 					m_OverlayActive					= false;
	/// <summary>
	/// True while a HandlePopup coroutine is running, so ShowPopup starts at most one at a time.
	/// </summary>
	private bool 					m_MessageActive				 	= false;
	/// <summary>
	/// Starts false, so queued popups wait in HandlePopup until a caller sets AllowMessages to
	/// true.
	/// </summary>
	private bool 					m_AllowMessages					= false;
	/// <summary>
	/// A non-null value means the error is on screen. The field is reset only when the
	/// connection-restored event destroys it.
	/// </summary>
	private GameObject				m_AccountSharingError			= null;
	private GameObject				m_UplayError					= null;
	//locks
	private OverlapLock 			m_HandlingOverlayRequest 		= new OverlapLock();
	/// <summary>
	/// Each lock covers one request kind, as m_HandlingOverlayRequest does. The request method
	/// refuses, passing INVALID to its callback, while Locked is set, and the handling coroutine
	/// sets and clears it.
	/// </summary>
	private OverlapLock 			m_HandlingShowShopUrl 			= new OverlapLock();
	private OverlapLock 			m_HandlingSetShopUrl  			= new OverlapLock();
	private OverlapLock 			m_HandlingShowOverlayNotification = new OverlapLock();
	private OverlapLock 			m_HandlingRequestActions 		= new OverlapLock();
	private OverlapLock 			m_HandlingRequestRewards		= new OverlapLock();
	private OverlapLock 			m_HandlingRequestAchievements 	= new OverlapLock();
	private OverlapLock 			m_HandlingGetUnitBalance	 	= new OverlapLock();
	private OverlapLock 			m_HandlingRequestSaveList 		= new OverlapLock();
	private OverlapLock 			m_HandlingApplyActions			= new OverlapLock();
	private OverlapLock 			m_HandlingEarnAchievement		= new OverlapLock();
	//events

	private event System.Action<bool>	m_OnOverlay; 
	/// <summary>
	/// Backing delegates for the public events below. Update raises them after a null check,
	/// because no handler may be attached.
	/// </summary>
	private event System.Action 		m_OnConnectionLost;
	private event System.Action 		m_OnConnectionRestored;
	private event System.Action 		m_OnAccountSharing;
	private event System.Action 		m_OnRewardRedeemed;
	private event System.Action 		m_OnOwnershipAdded;
	private event System.Action 		m_OnOwnershipRemoved;
	#region public

	public bool OverlayActive {get { return m_OverlayActive; }}

	/// <summary>
	/// Write-only switch read by HandlePopup. Setting it to false holds later popups in the queue
	/// but does not hide one already shown.
	/// </summary>
	public bool AllowMessages
	{
		set { m_AllowMessages = value; }
	}

	public event System.Action<bool> OnOverlay
	{
		add {m_OnOverlay 		+= value; }
		remove {m_OnOverlay 	-= value; }
	}

	public event System.Action OnConnectionLost
	{
		add {m_OnConnectionLost 		+= value; }
		remove {m_OnConnectionLost 		-= value; }
	}

	public event System.Action OnConnectionRestored
	{
		add {m_OnConnectionRestored 	+= value; }
		remove {m_OnConnectionRestored 	-= value; }
	}
	public event System.Action OnAccountSharing
	{
		add {m_OnAccountSharing 		+= value; }
		remove {m_OnAccountSharing 		-= value; }
	}

	public event System.Action OnRewardRedeemed
	{
		add {m_OnRewardRedeemed 		+= value; }
		remove {m_OnRewardRedeemed 		-= value; }
	}

	public event System.Action OnOwnershipAdded
	{
		add {m_OnOwnershipAdded 		+= value; }
		remove {m_OnOwnershipAdded 		-= value; }
	}

	public event System.Action OnOwnershipRemoved
	{
		add {m_OnOwnershipRemoved 		+= value; }
		remove {m_OnOwnershipRemoved 	-= value; }
	}
	
	/// <summary>
	/// Starts the plugin with appID cast to uint, so a negative id wraps around (for example, -1
	/// becomes 4294967295). Only UPLAY_StartResult_Success marks the singleton as running. Any
	/// other result is just returned, and the instance stays in its not-running fallbacks.
	/// </summary>
	public static UPLAY_StartResult Init(int appID)
	{
		UPLAY_StartResult result = (UPLAY_StartResult)UPlayImport.UplayPlugin_Start((uint)appID);
		if(result == UPLAY_StartResult.UPLAY_StartResult_Success)
			Singleton<UPlay>.Instance.m_Running = true;
		return result;
	}

	/// <summary>
	/// Runs only after a successful Init. Each frame it updates the plugin, shows the lost-plugin
	/// error once boot is done, flushes plugin errors and drains the event queue.
	/// </summary>
	void Update()
	{
		if(m_Running)
		{
			if(m_ValidToRun)
			{
				// A result of 0 ends plugin updates for the rest of the session through
				// m_ValidToRun.
				int result = UPlayImport.UplayPlugin_Update();
				if(result == 0)
					m_ValidToRun = false;
			}

			// Waits for BootLoader.Booted before showing the error. The null check keeps it to one
			// instance, even though this condition stays true every later frame.
			if(BootLoader.Booted && !m_ValidToRun && m_UplayError == null)
			{
				m_UplayError = (GameObject)UnityEngine.Object.Instantiate(m_UPlayLostErrorPrefab);
				MenuLocaliser.LocalizeMenu(m_UplayError);
			}

			// Errors are logged and then cleared, so the same entries are not logged again on the
			// next frame.
			if(UPlayImport.UplayPlugin_GetErrorCount() > 0)
			{
				ReportErrorsToConsole();
				UPlayImport.UplayPlugin_ClearErrors();
			}

			UPLAY_Event incomingEvent;
			// Handles every event queued this frame. The loop ends when UplayPlugin_GetNextEvent
			// returns 0.
			while(UPlayImport.UplayPlugin_GetNextEvent(out incomingEvent) != 0)
			{
				switch(incomingEvent.type)
				{
				// Event types with an empty case are taken from the queue and dropped.
				case UPLAY_EventType.UPLAY_Event_FriendsFriendListUpdated:
					break;
				case UPLAY_EventType.UPLAY_Event_FriendsFriendUpdated:
					break;
				case UPLAY_EventType.UPLAY_Event_FriendsGameInviteAccepted:
					 break;
				case UPLAY_EventType.UPLAY_Event_PartyMemberJoined:
					break;
				case UPLAY_EventType.UPLAY_Event_PartyMemberLeft:
					break;
				// m_OverlayActive is updated before the handlers run, so handlers reading
				// OverlayActive see the new state.
				case UPLAY_EventType.UPLAY_Event_OverlayActivated:
					m_OverlayActive = true;
					if(m_OnOverlay != null)
						m_OnOverlay(true);
					break;
				case UPLAY_EventType.UPLAY_Event_OverlayHidden:
					m_OverlayActive = false;
					if(m_OnOverlay != null)
						m_OnOverlay(false);
					break;
				
				case UPLAY_EventType.UPLAY_Event_RewardRedeemed:
					if(m_OnRewardRedeemed != null)
						m_OnRewardRedeemed();
					break;

				case UPLAY_EventType.UPLAY_Event_UnitBalanceChanged:
					break;
				// The error prefab is created only once, but m_OnAccountSharing fires for every
				// sharing event.
				case UPLAY_EventType.UPLAY_Event_UserAccountSharing:
					if(m_AccountSharingError == null)
					{
						m_AccountSharingError = (GameObject)UnityEngine.Object.Instantiate(m_UplayAccountSharingErrorPrefab);
						MenuLocaliser.LocalizeMenu(m_AccountSharingError);
					}
					if(m_OnAccountSharing != null)
						m_OnAccountSharing();
					break;
				case UPLAY_EventType.UPLAY_Event_UserConnectionLost:
					if(m_OnConnectionLost != null)
						m_OnConnectionLost();
					break;
				// Restoring the connection removes the account-sharing error, not m_UplayError,
				// before raising the event.
				case UPLAY_EventType.UPLAY_Event_UserConnectionRestored:
					if(m_AccountSharingError != null)
					{
						Destroy(m_AccountSharingError);
						m_AccountSharingError = null;
					}
					if(m_OnConnectionRestored != null)
						m_OnConnectionRestored();
					break;
				case UPLAY_EventType.UPLAY_Event_UserOwnershipAdded:
					if(m_OnOwnershipAdded != null)
						m_OnOwnershipAdded();
					break;
				case UPLAY_EventType.UPLAY_Event_UserConsumableUpdated:
					break;

				case UPLAY_EventType.UPLAY_Event_UserOwnershipRemoved:

					if(m_OnOwnershipRemoved != null)
						m_OnOwnershipRemoved();
					break;

				case UPLAY_EventType.UPLAY_Event_InstallerChunkInstalled:
					break;
				case UPLAY_EventType.UPLAY_Event_InstallerChunkProgress:
					break;
				case UPLAY_EventType.UPLAY_Event_InstallerProgress:
					break;
				}
			}
		}
	}

	/// <summary>
	/// Queues a popup and starts the display coroutine if none is running. With no popup prefab
	/// assigned, the call does nothing.
	/// </summary>
	public void ShowPopup(UplayNotification.Type titleType, string text, bool offline = false, int points = 0, int xp = 0)
	{
		if(m_UPlayPopupPrefab != null)
		{
			PendingMessage message = new PendingMessage();
			message.m_TitleType = titleType;
			message.m_Text = text;
			message.m_Offline = offline;
			message.m_Points = points;
			message.m_XP = xp;

			m_Messages.InsertAtEnd(message);
			if(!m_MessageActive)
				StartCoroutine(HandlePopup());
		}
	}

	/// <summary>
	/// Shows queued popups one after another until the queue is empty, then clears m_MessageActive
	/// so the next ShowPopup starts a fresh coroutine.
	/// </summary>
	IEnumerator HandlePopup()
	{
		m_MessageActive = true;

		while(m_Messages.Root != null)
		{
			// Rechecked every frame, so a popup waits until the screen is not partly covered, boot
			// has finished and messages are allowed.
			while(Singleton<ScreenOverlayManager>.Instance.IsScreenPartiallyCovered || !BootLoader.Booted || !m_AllowMessages)
				yield return null;

			PendingMessage curr = m_Messages.Root;

			// Unlinked before display, so popups added during the wait go behind it and are picked
			// up by the same loop.
			curr.Remove();
			GameObject go = transform.InstantiateNested(m_UPlayPopupPrefab, Vector3.zero, default(Quaternion));

			UplayNotification pop = go.GetComponent<UplayNotification>();
			pop.Init(curr.m_TitleType, curr.m_Text, curr.m_Offline, curr.m_Points, curr.m_XP);
			// Real-time wait, unaffected by Time.timeScale. If m_ShowTime is 3, the next popup
			// starts 4 seconds later.
			yield return new WaitForSecondsRealtime(pop.m_ShowTime + 1.0f);
		}
		m_MessageActive = false;
	}

	/// <summary>
	/// String getters of this form return string.Empty when not running. Otherwise they copy a
	/// null-terminated ANSI string from plugin memory with Marshal.PtrToStringAnsi, which gives
	/// null for a zero pointer.
	/// </summary>
	public string GetTestString()
	{
		string result = string.Empty;
		if(m_Running)
			result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_TestString());
		return result;
	}

	/// <summary>
	/// Returns INVALID when not running instead of asking the plugin about the handle.
	/// </summary>
	public UPLAY_OverlappedResult GetOverlappedResult(int handle)
	{
		if(m_Running)
			return (UPLAY_OverlappedResult)UPlayImport.UplayPlugin_GetOverlapResult(handle);
		return UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID;

	}

	/// <summary>
	/// The pattern shared by the request methods: start the plugin call, then let
	/// HandleBasicOverlap poll the handle under this kind's lock. If the plugin is not running, or
	/// a request of this kind is still pending, the callback gets INVALID right away.
	/// </summary>
	public void RequestOverlay(UPLAY_OVERLAY_Section area, UPlayOverlapDelegate callWhenDone)
	{
		if(m_Running && !m_HandlingOverlayRequest.Locked)
		{
			int handle = UPlayImport.UplayPlugin_ShowOverlay((uint)area);
			StartCoroutine(HandleBasicOverlap(m_HandlingOverlayRequest, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}

	public string GetErrorText(int slot)
	{
		string result = string.Empty;
		if(m_Running)
			result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetErrorText(slot));
		return result;
	}

	public int GetErrorCount()
	{
		return (int)UPlayImport.UplayPlugin_GetErrorCount();
	}

	/// <summary>
	/// Logs one console warning per error slot from 0 to GetErrorCount() - 1. The errors stay in
	/// the plugin until UplayPlugin_ClearErrors is called.
	/// </summary>
	public void ReportErrorsToConsole()
	{
		int numErrors = GetErrorCount();
		for(int i = 0;i < numErrors;++i)
		{
			string err = GetErrorText(i);
			Console.LogWarning(err, null, true);
		}
	}

	public void ReportErrorsToUnity()
	{
		int numErrors = GetErrorCount();
		for(int i = 0;i < numErrors;++i)
		{
			string err = GetErrorText(i);
		}
	}

	/// <summary>
	/// Returns the plugin's handle without polling or releasing it, and returns 0 when not running.
	/// The overload further down tracks the handle and reports through a callback.
	/// </summary>
	public int ShowOverlayNotification(uint notificationID)
	{
		if(m_Running)
			return UPlayImport.UplayPlugin_ShowOverlayNotification(notificationID);
		return 0;
	}

	public string GetCdKey()
	{
		string result = string.Empty;
		if(m_Running)
			result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetCdKey());
		return result;		
	}

	public void SetLanguage(uint languageID)
	{
		if(m_Running)
			UPlayImport.UplayPlugin_SetLanguage(languageID);	
	}

	public string GetLanguageCode()
	{
		string result = string.Empty;
		if(m_Running)
			result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetLanguageCode());
		return result;		
	}

	public string GetUserAccountID()
	{
		string result = string.Empty;
		if(m_Running)
			result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetUserAccountID());
		return result;				
	}

	public string GetUserEmail()
	{
		string result = string.Empty;
		if(m_Running)
			result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetUserEmail());
		return result;				
	}

	public string GetUserName()
	{
		string result = string.Empty;
		if(m_Running)
			result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetUserName());
		return result;				
	}
	
	public string GetTicket()
	{
		string result = string.Empty;
		if(m_Running)
			result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetTicket());
		return result;	
	}

	/// <summary>
	/// The plugin answers with an integer, and any nonzero value counts as true.
	/// </summary>
	public bool IsUserConnected()
	{
		if(m_Running)
			return UPlayImport.UplayPlugin_IsUserConnected() != 0;
		return false;
	}

	public bool IsInOfflineMode()
	{
		if(m_Running)
			return UPlayImport.UplayPlugin_IsInOfflineMode() != 0;
		return false;
	}

	public bool IsOwned(uint UplayID)
	{
		if(m_Running)
			return UPlayImport.UplayPlugin_IsOwned(UplayID) != 0;
		return false;
	}

	/// <summary>
	/// When not running, this returns true inside the editor and false in a build, so ownership
	/// checks pass in editor play sessions.
	/// </summary>
	public bool IsCurrentTitleOwned()
	{
		if(m_Running)
			return UPlayImport.UplayPlugin_IsCurrentTitleOwned() != 0;
		return Application.isEditor;
	}

	/// <summary>
	/// The hardware scores and the confidence value are 0 when not running.
	/// </summary>
	public uint GetCPUScore()
	{
		if(m_Running)
			return UPlayImport.UplayPlugin_GetCPUScore();
		return 0;		
	}

	public uint GetGPUScore()
	{
		if(m_Running)
			return UPlayImport.UplayPlugin_GetGPUScore();
		return 0;		
	}

	public float GetGPUScoreConfidence()
	{
		if(m_Running)
			return UPlayImport.UplayPlugin_GetGPUScoreConfidence();
		return 0;
	}
	#endregion

	/// <summary>
	/// Polls a request handle to completion, reading the result before releasing the handle. A
	/// negative handle means the request never started: the callback gets Failed without any
	/// polling.
	/// </summary>
	IEnumerator HandleBasicOverlap(OverlapLock lockObject, int handle, UPlayOverlapDelegate callWhenDone)
	{
		lockObject.Locked = true;
		UPLAY_OverlappedResult result = UPLAY_OverlappedResult.UPLAY_OverlappedResult_Failed;

		if(handle >= 0)
		{
			// Yields one frame per check, so the wait is spread over frames rather than blocking.
			while(UPlayImport.UplayPlugin_HasOverlapCompleted(handle)==0)
				yield return null;	
			
			
			result = (UPLAY_OverlappedResult)UPlayImport.UplayPlugin_GetOverlapResult(handle);
			// A non-success result flushes the plugin's error texts to the console. Unlike Update,
			// this does not clear them.
			if(result != UPLAY_OverlappedResult.UPLAY_OverlappedResult_Success)
				ReportErrorsToConsole();
			
			UPlayImport.UplayPlugin_ReleaseOverlap(handle);
		}

		// The lock is cleared before the callback runs, so the callback can start another request
		// of the same kind.
		lockObject.Locked = false;

		if(callWhenDone != null)
			callWhenDone(result);
	}

	public void ShowShopUrl(string url, UPlayOverlapDelegate callWhenDone)
	{
		if(m_Running && !m_HandlingShowShopUrl.Locked)
		{
			int handle = UPlayImport.UplayPlugin_ShowShopUrl(url);
			StartCoroutine(HandleBasicOverlap(m_HandlingShowShopUrl, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}

	public void SetShopUrl(string url, UPlayOverlapDelegate callWhenDone)
	{
		if(m_Running && !m_HandlingSetShopUrl.Locked)
		{
			int handle = UPlayImport.UplayPlugin_SetShopUrl(url);
			StartCoroutine(HandleBasicOverlap(m_HandlingSetShopUrl, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}

	public void ShowOverlayNotification(uint notificationID, UPlayOverlapDelegate callWhenDone)
	{
		if(m_Running && !m_HandlingShowOverlayNotification.Locked)
		{
			int handle = UPlayImport.UplayPlugin_ShowOverlayNotification(notificationID);
			StartCoroutine(HandleBasicOverlap(m_HandlingShowOverlayNotification, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}

	public void RequestActions(UPlayOverlapDelegate callWhenDone)
	{
		if(m_Running && !m_HandlingRequestActions.Locked)
		{
			int handle = UPlayImport.UplayPlugin_RequestActions();
			StartCoroutine(HandleBasicOverlap(m_HandlingRequestActions, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}

	public void RefreshActions()
	{
		if(m_Running)
			UPlayImport.UplayPlugin_RefreshActions();
	}

	public void RequestRewards(UPlayOverlapDelegate callWhenDone)
	{
						   
		if(m_Running && !m_HandlingRequestRewards.Locked)
		{
			int handle = UPlayImport.UplayPlugin_RequestRewards();
			StartCoroutine(HandleBasicOverlap(m_HandlingRequestRewards, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}

	public void RequestAchievements(UPlayOverlapDelegate callWhenDone)
	{
		if(m_Running && !m_HandlingRequestAchievements.Locked)
		{
			int handle = UPlayImport.UplayPlugin_RequestAchievements();
			StartCoroutine(HandleBasicOverlap(m_HandlingRequestAchievements, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}

	/// <summary>
	/// Works like HandleBasicOverlap but logs no errors. The callback also gets the balance, which
	/// is read after the handle is released and on failure as well.
	/// </summary>
	IEnumerator HandleGetUnitBalanceOverlap(OverlapLock lockObject, int handle, UPlayOverlapDelegateU32 callWhenDone)
	{
		lockObject.Locked = true;
		UPLAY_OverlappedResult result = UPLAY_OverlappedResult.UPLAY_OverlappedResult_Failed;
		
		if(handle >= 0)
		{
			while(UPlayImport.UplayPlugin_HasOverlapCompleted(handle)==0)
				yield return null;	
			
			result = (UPLAY_OverlappedResult)UPlayImport.UplayPlugin_GetOverlapResult(handle);
			UPlayImport.UplayPlugin_ReleaseOverlap(handle);
		}
		
		lockObject.Locked = false;
		
		if(callWhenDone != null)
			callWhenDone(result, UPlayImport.UplayPlugin_GetUnitBalance());
	}

	/// <summary>
	/// When refused, the callback gets INVALID and a balance of 0.
	/// </summary>
	public void RequestUnitBalance(UPlayOverlapDelegateU32 callWhenDone)
	{
		if(m_Running && !m_HandlingGetUnitBalance.Locked)
		{
			int handle = UPlayImport.UplayPlugin_RequestRewards();
			StartCoroutine(HandleGetUnitBalanceOverlap(m_HandlingGetUnitBalance, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID, 0);
		}
	}

	public void RequestSaveList(UPlayOverlapDelegate callWhenDone)
	{
		if(m_Running && !m_HandlingRequestSaveList.Locked)
		{
			int handle = UPlayImport.UplayPlugin_RequestSaveList();
			StartCoroutine(HandleBasicOverlap(m_HandlingRequestSaveList, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}
	
	/// <summary>
	/// The request is logged even when not running, but the plugin is called only if it is running.
	/// </summary>
	public void RemoveSave(int slot)
	{
		Console.Log("Save Game Remove Requested : slot " + slot,string.Empty,null,true);
		if(m_Running)
			UPlayImport.UplayPlugin_RemoveSave(slot);
	}

	/// <summary>
	/// Serializes dataSource on every call, then copies the bytes into plugin memory only when
	/// running and the data is not empty. The order matters: UplayPlugin_StartSave provides a
	/// buffer of gameBits bytes for the slot, Marshal.Copy fills it, and UplayPlugin_ApplySave
	/// commits it. For example, a 2048-byte serialization gives StartSave(slot, 2048) and a
	/// 2048-byte copy.
	/// </summary>
	public void SaveGame(int slot,ISerializable dataSource)
	{
		Console.Log("Save Game Requested",string.Empty,null,true);
		Serializer serializer = new Serializer(Serializer.Mode.Writing);
		dataSource.OnSerialize(serializer);

		// A serialization of size 0 skips the plugin entirely.
		int gameBits = (int)serializer.SizeBytes;

		if(m_Running && gameBits > 0)
		{
			Console.Log("Allocating Save : " + gameBits + " bytes",string.Empty,null,true);
			System.IntPtr dest = UPlayImport.UplayPlugin_StartSave(slot,gameBits);
			Marshal.Copy(serializer.Bytes,0,dest,gameBits);
			UPlayImport.UplayPlugin_ApplySave(slot);
		}
	}

	/// <summary>
	/// Returns true only when running and the slot reports a positive size. The plugin's bytes are
	/// copied into a managed array before OnSerialize reads them. A size of 0 returns false and
	/// leaves dataTarget untouched.
	/// </summary>
	public bool LoadGame(int slot,ISerializable dataTarget)
	{
		if(m_Running)
		{
			Console.Log("Loading slot:"+slot,string.Empty,null,true);
			int gameBits = (int)UPlayImport.UplayPlugin_GetSaveSize(slot);
			if(gameBits > 0)
			{
				Serializer readSerializer = new Serializer(Serializer.Mode.Reading);
				System.IntPtr src = UPlayImport.UplayPlugin_GetSaveData(slot);
			
				byte[] arr = new byte[gameBits];			
				Marshal.Copy(src,arr,0,gameBits);
				readSerializer.Bytes = arr;
				dataTarget.OnSerialize(readSerializer);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true when not running, so callers waiting for saves to be fetched do not wait for
	/// ever.
	/// </summary>
	public bool IsSaveDataReady()
	{
		if(m_Running)
		{
		    return UPlayImport.UplayPlugin_AreSavesFetched()!=0;
		}
		return  true;
	}

	/// <summary>
	/// Blocks the calling thread while the plugin still reports pending file work. It pumps
	/// UplayPlugin_Update and sleeps 100 ms per pass, for at most 100 passes (about 10 seconds). It
	/// stops early when no work remains or when the update returns 0.
	/// </summary>
	public void FlushPendingFileWork()
	{
		
		if(m_Running)
		{
			int count = 100;
			int gameResult = 1;
			while(UPlayImport.UplayPlugin_PendingFileWork() > 0 && gameResult != 0 && count > 0)
			{
				count--;
				gameResult = UPlayImport.UplayPlugin_Update();
				Thread.Sleep(100);
			}
		}
	}

	public void AddCompletedAction(string name)
	{
		UPlayImport.UplayPlugin_AddCompleteAction(name);
	}

	public void ReleaseCompletedActions()
	{
		UPlayImport.UplayPlugin_ReleaseCompletedActions();
	}

	/// <summary>
	/// Applies the plugin's completed-action list through the usual lock, polling and callback
	/// pattern.
	/// </summary>
	public void ApplyActions(UPlayOverlapDelegate callWhenDone)
	{
		if(m_Running && !m_HandlingApplyActions.Locked)
		{
			int handle = UPlayImport.UplayPlugin_ApplyCompleteActions();
			StartCoroutine(HandleBasicOverlap(m_HandlingApplyActions, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}

	/// <summary>
	/// The action getters below pass the slot index straight to the plugin, whether or not Init
	/// succeeded, and do not check it against GetActionCount.
	/// </summary>
	public int GetActionCount()
	{
		return (int)UPlayImport.UplayPlugin_GetActionCount();
	}

	public string GetActionID(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetActionID(slot));
		return result;
	}

	public string GetActionName(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetActionName(slot));
		return result;
	}

	public string GetActionDescription(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetActionDescription(slot));
		return result;
	}

	public string GetActionImgURL(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetActionImgURL(slot));
		return result;
	}

	public string GetActionCode(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetActionCode(slot));
		return result;
	}
	                      
	public uint GetActionValue(int slot)
	{
		return UPlayImport.UplayPlugin_GetActionValue(slot);
	}

	public bool IsActionCompleted(int slot)
	{
		return UPlayImport.UplayPlugin_IsActionCompleted(slot) != 0;
	}

	public int GetActionConditionCount(int slot)
	{
		return (int)UPlayImport.UplayPlugin_GetActionConditionCount(slot);
	}
	                          
	/// <summary>
	/// condition indexes an entry within the given action slot, counted by
	/// GetActionConditionCount(slot).
	/// </summary>
	public string GetActionConditionName(int slot, int condition)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetActionConditionName(slot, condition));
		return result;
	}
	                                     
	public uint GetRewardCount()
	{
		return UPlayImport.UplayPlugin_GetRewardCount();
	}

	/// <summary>
	/// Id of the highest reward slot the launcher reports as redeemed, or empty when none is.
	/// </summary>
	public string GetRewardsID()
	{
		// Scans from the highest slot down. With a count of 3 it checks slots 2, 1 and 0 and
		// returns the first redeemed one. With a count of 0 the loop never runs.
		for(int slot = (int)GetRewardCount() - 1; slot >= 0; --slot)
		{
			if(UPlayImport.UplayPlugin_IsRewardRedeemed(slot) != 0)
				return GetRewardsID(slot);
		}
		return string.Empty;
	}

	public string GetRewardsID(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetRewardID(slot));
		return result;
	}

	public string GetRewardName(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetRewardName(slot));
		return result;
	}

	public string GetRewardURL(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetRewardURL(slot));
		return result;
	}

	public string GetRewardImageURL(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetRewardImgURL(slot));
		return result;
	}

	public string GetRewardGameCode(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetRewardGameCode(slot));
		return result;
	}

	public string GetRewardPlatformCode(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetRewardPlatformCode(slot));
		return result;
	}

	public uint GetRewardCost(int slot)
	{
		return UPlayImport.UplayPlugin_GetRewardCost(slot);
	}

	public bool IsRewardRedeemed(int slot)
	{
		return UPlayImport.UplayPlugin_IsRewardRedeemed(slot) != 0;
	}
	                      
	public int GetAchievementCount()
	{
		return (int)UPlayImport.UplayPlugin_GetAchievementCount();
	}
	
	/// <summary>
	/// Same request pattern, with its own lock, so earning a second achievement while one is
	/// pending gives INVALID.
	/// </summary>
	public void EarnAchievement(uint achievementID, UPlayOverlapDelegate callWhenDone)
	{
		if(m_Running && !m_HandlingEarnAchievement.Locked)
		{
			int handle = UPlayImport.UPlayPlugin_EarnAchievement(achievementID);
			StartCoroutine(HandleBasicOverlap(m_HandlingEarnAchievement, handle, callWhenDone));
		}
		else if(callWhenDone != null)
		{
			callWhenDone(UPLAY_OverlappedResult.UPLAY_OverlappedResult_INVALID);
		}
	}
	                  
	public uint GetAchievementID(int slot)
	{
		return UPlayImport.UplayPlugin_GetAchievementID(slot);
	}

	public string GetAchievementName(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetAchievementName(slot));
		return result;
	}

	public string GetAchievementDescription(int slot)
	{
		string result = Marshal.PtrToStringAnsi(UPlayImport.UplayPlugin_GetAchievementDescription(slot));
		return result;
	}
                                                      
	public bool IsAchievementEarnedBySlot(int slot)
	{
		return UPlayImport.UplayPlugin_IsAchievementEarnedBySlot(slot) != 0;
	}
	                                                  
	public bool IsAchievementEarnedByID(int slot)
	{
		return UPlayImport.UplayPlugin_IsAchievementEarnedByID(slot) != 0;
	}

	/// <summary>
	/// Console command entry points. Both forms go through the singleton's RequestOverlay with
	/// OnOverlayRequest as the callback, so a command issued while an overlay request is pending
	/// logs INVALID.
	/// </summary>
	[CommandLine("ShowUplayOverlayPage", "show specific UPlay overlay page",null)]
	public static void ShowUplayOverlay(UPLAY_OVERLAY_Section section)
	{
		Singleton<UPlay>.Instance.RequestOverlay(section,Singleton<UPlay>.Instance.OnOverlayRequest);
	}
	[CommandLine("ShowUplayOverlay", "show the UPlay overlay",null)]
	public static void ShowUplayOverlay()
	{
		Singleton<UPlay>.Instance.RequestOverlay(UPLAY_OVERLAY_Section.UPLAY_OverlaySection_Home,Singleton<UPlay>.Instance.OnOverlayRequest);
	}

	/// <summary>
	/// Only logs the result of an overlay request started from a console command.
	/// </summary>
	private void OnOverlayRequest(UPLAY_OverlappedResult result)
	{
		Console.Log("Overlay request  :" + result.ToString(),string.Empty,null,false);
	}
}
}
