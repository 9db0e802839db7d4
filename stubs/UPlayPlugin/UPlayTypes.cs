// Stand-in for the launcher SDK's C# types (UPLAY_*) and the test controls of the native stand-in UPlayPlugin.c.
using System;
using System.Runtime.InteropServices;

// Numbers shared with UPlayPlugin.c; the native Start always answers UPLAY_StartResult_ExitProcessRequired.
public enum UPLAY_StartResult
{
	UPLAY_StartResult_Ok = 0,
	UPLAY_StartResult_ExitProcessRequired = 1,
	UPLAY_StartResult_Failed = 2,
	UPLAY_StartResult_InstallationError = 3,
	UPLAY_StartResult_DesktopInteractionRequired = 4,
	UPLAY_StartResult_Success = 5,
	UPLAY_StartResult_Corruption = 6,
}

public enum UPLAY_OverlappedResult
{
	UPLAY_OverlappedResult_INVALID = -1,
	UPLAY_OverlappedResult_Success = 0,
	UPLAY_OverlappedResult_Failed = 1,
}

public enum UPLAY_OVERLAY_Section
{
	UPLAY_OverlaySection_Home = 0,
	UPLAY_OverlaySection_Shop = 1,
	UPLAY_OverlaySection_Rewards = 2,
	UPLAY_OverlaySection_Actions = 3,
}

public enum UPLAY_EventType
{
	UPLAY_Event_FriendsFriendListUpdated = 0,
	UPLAY_Event_FriendsFriendUpdated = 1,
	UPLAY_Event_FriendsGameInviteAccepted = 2,
	UPLAY_Event_PartyMemberJoined = 3,
	UPLAY_Event_PartyMemberLeft = 4,
	UPLAY_Event_OverlayActivated = 5,
	UPLAY_Event_OverlayHidden = 6,
	UPLAY_Event_RewardRedeemed = 7,
	UPLAY_Event_UnitBalanceChanged = 8,
	UPLAY_Event_UserAccountSharing = 9,
	UPLAY_Event_UserConnectionLost = 10,
	UPLAY_Event_UserConnectionRestored = 11,
	UPLAY_Event_UserOwnershipAdded = 12,
	UPLAY_Event_UserConsumableUpdated = 13,
	UPLAY_Event_UserOwnershipRemoved = 14,
	UPLAY_Event_InstallerChunkInstalled = 15,
	UPLAY_Event_InstallerChunkProgress = 16,
	UPLAY_Event_InstallerProgress = 17,
}

// Same layout as the C struct: { int32_t type; uint32_t value; } (value: overlay section or owned id).
[StructLayout(LayoutKind.Sequential)]
public struct UPLAY_Event
{
	public UPLAY_EventType type;
	public uint value;
}

// Test controls exported by the native stand-in.
public static class UPlayPluginStub
{
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_SetSaveFolder")] public static extern void SetSaveFolder(string folder);
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_SetOwned")] static extern void SetOwned(uint id, int owned);
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_PushEvent")] public static extern void PushEvent(UPLAY_EventType type, uint value);
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_GetOverlayCount")] public static extern int GetOverlayCount();
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_GetLastOverlaySection")] public static extern int GetLastOverlaySection();
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_GetNotificationCount")] public static extern int GetNotificationCount();
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_GetLastNotification")] public static extern uint GetLastNotification();
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_GetCompletedActionCount")] public static extern int GetCompletedActionCount();
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_Reset")] public static extern void Reset();
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_GetSaveFolder")] static extern IntPtr GetSaveFolderPtr();
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_GetShopUrl")] static extern IntPtr GetShopUrlPtr();
	[DllImport("UPlayPlugin", EntryPoint = "UplayPluginStub_GetCompletedAction")] static extern IntPtr GetCompletedActionPtr(int i);

	public static void SetOwned(uint id, bool owned) { SetOwned(id, owned ? 1 : 0); }
	public static string GetSaveFolder() { return Marshal.PtrToStringAnsi(GetSaveFolderPtr()); }
	public static string GetShopUrl() { return Marshal.PtrToStringAnsi(GetShopUrlPtr()); }
	public static string GetCompletedAction(int i) { return Marshal.PtrToStringAnsi(GetCompletedActionPtr(i)); }
}
