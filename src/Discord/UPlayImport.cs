/*
 * Declares the native entry points of the UPlayPlugin library as static extern methods, one per
 * export. The declarations cover startup and shutdown, language, overlay, errors, event messages,
 * shop, user data, ownership, hardware scores, saves, actions, rewards and achievements. The class
 * holds no state and does no conversion: pointers, byte flags and int codes come back exactly as
 * the native side returns them, and wrapping them is left to callers. Every declaration names only
 * the library, so default marshalling applies throughout.
 */
using System.Runtime.InteropServices;

namespace Discord
{
/// <summary>
/// Each method binds to the export whose name exactly matches the method name.
/// </summary>
public class UPlayImport
    {
        /// <summary>
        /// With only a library name, the entry point is the method name and strings use the default
        /// ANSI marshalling. The library is loaded on first call, so a missing DLL raises
        /// DllNotFoundException there rather than at startup.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_Start(uint appID);
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_Update();
        /// <summary>
        /// System.IntPtr results are raw native pointers. Callers must read them themselves, for
        /// example with Marshal.PtrToStringAnsi, and a zero pointer is passed through as is.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetLanguageCode();
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_SetLanguage(uint languageID);
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_Quit();

        /// <summary>
        /// Takes a uint id by value; the int result is returned unchanged.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_ShowOverlay(uint destinationID);
        /// <summary>
        /// These three take the same int handle, which is passed through without checks.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_HasOverlapCompleted(int overlapHandle);
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_GetOverlapResult(int overlapHandle);
        [DllImport ("UPlayPlugin")]
        public static extern void UplayPlugin_ReleaseOverlap(int overlapHandle);
        
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_TestString();

        //////////////
        // ERROR HANLDING
        //////////////
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetErrorText(int slot);
        /// <summary>
        /// Error entries are selected by an int slot in GetErrorText; nothing here checks a slot
        /// against this count.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_GetErrorCount();
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_ClearErrors();

        //////////////
        // MESSAGES
        //////////////
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_GetNextEvent(out UPLAY_Event aEvent);
        /// <summary>
        /// The out struct is filled by native code. UPLAY_Event's managed layout must match the
        /// native one field for field, or the values read back are wrong.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_PeekNextEvent(out UPLAY_Event aEvent);

        /////////////
        // Shop
        /////////////
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_ShowShopUrl(string name);
        /// <summary>
        /// The managed string is copied into a temporary null-terminated ANSI buffer that lasts
        /// only for the call.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_SetShopUrl(string name);
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_ShowOverlayNotification(uint notificationID);

        /////////////
        // User Specific
        /////////////
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetCdKey();
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetUserAccountID();
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetUserEmail();
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetUserName();
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetTicket();

        /// <summary>
        /// These int, uint and float results are raw native values; nothing here turns the ints
        /// into bools.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_IsUserConnected();
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_IsOwned(uint UplayID);
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_IsCurrentTitleOwned();
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_IsInOfflineMode();
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetCPUScore();
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetGPUScore();
        /// <summary>
        /// Returned as a 32-bit float by value.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern float UplayPlugin_GetGPUScoreConfidence();

        /////////////
        // Action Server
        /////////////
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_RequestActions();
        /// <summary>
        /// The Request and Refresh calls take no arguments and return int codes as given by the
        /// native side.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_RefreshActions();
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_RequestRewards();
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_RequestAchievements();
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_RequestSaveList();
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_RequestUnitBalance();
        
        /// <summary>
        /// Slot and byte count go in as ints; the result is an unconverted native pointer.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_StartSave( int slot, int numBytes );
        /// <summary>
        /// Void exports report nothing back, so there is no status to check after these calls.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern void UplayPlugin_ApplySave( int slot );
        [DllImport ("UPlayPlugin")]
        public static extern void UplayPlugin_RemoveSave( int slot );
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_AreSavesFetched();
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_PendingFileWork();
        /// <summary>
        /// The data comes back as a bare pointer and the size as a separate uint; this class does
        /// not tie the two together.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetSaveData( int slot );
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetSaveSize( int slot );

        // action interface
        [DllImport ("UPlayPlugin")]
        public static extern void UplayPlugin_AddCompleteAction( string name );
        /// <summary>
        /// The names collected through AddCompleteAction are passed as ANSI strings, one call per
        /// name.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern int UplayPlugin_ApplyCompleteActions();
        [DllImport ("UPlayPlugin")]
        public static extern void UplayPlugin_ReleaseCompletedActions();
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetActionCount();
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetUnitBalance();
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetActionID(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetActionName(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetActionDescription(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetActionImgURL(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetActionCode(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetActionValue(int slot);
        /// <summary>
        /// Declared as byte, not bool, so the default 4-byte BOOL marshalling is not applied and
        /// the raw 8-bit value is returned.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern byte UplayPlugin_IsActionCompleted(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetActionConditionCount(int slot);
        /// <summary>
        /// Takes two int indices, the slot and the condition, both passed unchecked.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetActionConditionName(int slot, int condition);
        
        /// <summary>
        /// Reward fields are read through int slots, in the same pattern as actions.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetRewardCount();
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetRewardID(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetRewardName(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetRewardURL(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetRewardImgURL(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetRewardGameCode(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetRewardPlatformCode(int slot);        
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetRewardCost(int slot);
        /// <summary>
        /// Byte flag, marshalled like IsActionCompleted.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern byte UplayPlugin_IsRewardRedeemed(int slot);
        
        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetAchievementCount();
        /// <summary>
        /// The prefix here is spelled "UPlayPlugin_", and because entry-point lookup uses the
        /// method name exactly, it binds only to an export with that spelling.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern int UPlayPlugin_EarnAchievement(uint achievementID);

        [DllImport ("UPlayPlugin")]
        public static extern uint UplayPlugin_GetAchievementID(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetAchievementName(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern System.IntPtr UplayPlugin_GetAchievementDescription(int slot);
        [DllImport ("UPlayPlugin")]
        public static extern byte UplayPlugin_IsAchievementEarnedBySlot(int slot);
        /// <summary>
        /// Takes an int argument, which is passed through unchanged.
        /// </summary>
        [DllImport ("UPlayPlugin")]
        public static extern byte UplayPlugin_IsAchievementEarnedByID(int slot);
    }
}
