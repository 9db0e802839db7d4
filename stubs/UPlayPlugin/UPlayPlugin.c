// Stand-in for the launcher's native library UPlayPlugin (src/Discord/UPlayImport.cs): start always refuses; saves are files.
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* Values shared with stubs/UPlayPlugin/UPlayTypes.cs. */
#define START_EXIT_PROCESS_REQUIRED 1
#define OVERLAPPED_SUCCESS 0
#define OVERLAPPED_FAILED 1
#define EVENT_OVERLAY_ACTIVATED 5
#define EVENT_OWNERSHIP_ADDED 12
#define EVENT_OWNERSHIP_REMOVED 14

typedef struct { int32_t type; uint32_t value; } UPLAY_Event;

#define MAX_OVERLAPS 64
#define MAX_EVENTS 64
#define MAX_ITEMS 64
#define MAX_SLOTS 16

static uint32_t s_AppId;
static struct { int used, done, result; } s_Overlaps[MAX_OVERLAPS];
static UPLAY_Event s_Events[MAX_EVENTS];
static int s_EventHead, s_EventCount;
static const char *s_Errors[MAX_ITEMS];
static int s_ErrorCount;
static uint32_t s_Owned[MAX_ITEMS];
static int s_OwnedCount;
static uint32_t s_Earned[MAX_ITEMS];
static int s_EarnedCount;
static char s_Actions[MAX_ITEMS][128];
static int s_ActionCount;
static int s_OverlayCount = 0, s_LastOverlay = -1, s_NotificationCount = 0;
static uint32_t s_LastNotification;
static char s_ShopUrl[512];
static char s_SaveFolder[512] = "/tmp/uplayplugin-stub-saves";
static uint8_t *s_Pending[MAX_SLOTS];
static int32_t s_PendingSize[MAX_SLOTS];
static uint8_t *s_Loaded[MAX_SLOTS];

static void AddError(const char *text)
{
	if (s_ErrorCount < MAX_ITEMS)
		s_Errors[s_ErrorCount++] = text;
}

static void PushEvent(int32_t type, uint32_t value)
{
	if (s_EventCount == MAX_EVENTS)
		return;
	s_Events[(s_EventHead + s_EventCount++) % MAX_EVENTS] = (UPLAY_Event){ type, value };
}

/* A request is answered on the next UplayPlugin_Update, as a launcher answers asynchronously. */
static int32_t NewOverlap(int result)
{
	for (int i = 0; i < MAX_OVERLAPS; ++i)
		if (!s_Overlaps[i].used)
		{
			s_Overlaps[i].used = 1;
			s_Overlaps[i].done = 0;
			s_Overlaps[i].result = result;
			return i;
		}
	AddError("UPlayPlugin: too many pending requests");
	return -1;
}

static int ValidOverlap(int32_t handle)
{
	return handle >= 0 && handle < MAX_OVERLAPS && s_Overlaps[handle].used;
}

static const char *SlotPath(int32_t slot)
{
	static char path[600];
	snprintf(path, sizeof path, "%s/slot%d.sav", s_SaveFolder, slot);
	return path;
}

static int ValidSlot(int32_t slot)
{
	if (slot >= 0 && slot < MAX_SLOTS)
		return 1;
	AddError("UPlayPlugin: save slot out of range");
	return 0;
}

/* Start: never succeeds, whatever the caller or its environment. */
EXPORT uint32_t UplayPlugin_Start(uint32_t appID) { s_AppId = appID; return START_EXIT_PROCESS_REQUIRED; }
EXPORT int32_t UplayPlugin_Quit(void) { return 1; }

EXPORT int32_t UplayPlugin_Update(void)
{
	for (int i = 0; i < MAX_OVERLAPS; ++i)
		if (s_Overlaps[i].used)
			s_Overlaps[i].done = 1;
	return 1;
}

EXPORT const char *UplayPlugin_GetLanguageCode(void) { return "en-US"; }
EXPORT int32_t UplayPlugin_SetLanguage(uint32_t languageID) { (void)languageID; return 1; }
EXPORT const char *UplayPlugin_TestString(void) { return "UPlayPlugin stand-in"; }

EXPORT const char *UplayPlugin_GetErrorText(int32_t slot) { return slot >= 0 && slot < s_ErrorCount ? s_Errors[slot] : ""; }
EXPORT int32_t UplayPlugin_GetErrorCount(void) { return s_ErrorCount; }
EXPORT int32_t UplayPlugin_ClearErrors(void) { s_ErrorCount = 0; return 1; }

EXPORT int32_t UplayPlugin_PeekNextEvent(UPLAY_Event *aEvent)
{
	if (s_EventCount == 0)
		return 0;
	*aEvent = s_Events[s_EventHead];
	return 1;
}

EXPORT int32_t UplayPlugin_GetNextEvent(UPLAY_Event *aEvent)
{
	if (!UplayPlugin_PeekNextEvent(aEvent))
		return 0;
	s_EventHead = (s_EventHead + 1) % MAX_EVENTS;
	s_EventCount--;
	return 1;
}

/* Overlay, shop and notifications: kept for tests; each answers through an overlap handle. */
EXPORT int32_t UplayPlugin_ShowOverlay(uint32_t section)
{
	s_OverlayCount++;
	s_LastOverlay = (int)section;
	PushEvent(EVENT_OVERLAY_ACTIVATED, section);
	return NewOverlap(OVERLAPPED_SUCCESS);
}

EXPORT int32_t UplayPlugin_HasOverlapCompleted(int32_t handle) { return ValidOverlap(handle) ? s_Overlaps[handle].done : 1; }
EXPORT int32_t UplayPlugin_GetOverlapResult(int32_t handle) { return ValidOverlap(handle) ? s_Overlaps[handle].result : OVERLAPPED_FAILED; }
EXPORT void UplayPlugin_ReleaseOverlap(int32_t handle) { if (ValidOverlap(handle)) s_Overlaps[handle].used = 0; }

EXPORT int32_t UplayPlugin_SetShopUrl(const char *url)
{
	snprintf(s_ShopUrl, sizeof s_ShopUrl, "%s", url ? url : "");
	return NewOverlap(OVERLAPPED_SUCCESS);
}

EXPORT int32_t UplayPlugin_ShowShopUrl(const char *url)
{
	s_OverlayCount++;
	return UplayPlugin_SetShopUrl(url);
}

EXPORT int32_t UplayPlugin_ShowOverlayNotification(uint32_t id)
{
	s_NotificationCount++;
	s_LastNotification = id;
	return NewOverlap(OVERLAPPED_SUCCESS);
}

/* User: the launcher never started, so no user, no ticket. */
EXPORT const char *UplayPlugin_GetCdKey(void) { return ""; }
EXPORT const char *UplayPlugin_GetUserAccountID(void) { return ""; }
EXPORT const char *UplayPlugin_GetUserEmail(void) { return ""; }
EXPORT const char *UplayPlugin_GetUserName(void) { return ""; }
EXPORT const char *UplayPlugin_GetTicket(void) { return ""; }
EXPORT int32_t UplayPlugin_IsUserConnected(void) { return 0; }
EXPORT int32_t UplayPlugin_IsInOfflineMode(void) { return 0; }

EXPORT int32_t UplayPlugin_IsOwned(uint32_t id)
{
	for (int i = 0; i < s_OwnedCount; ++i)
		if (s_Owned[i] == id)
			return 1;
	return 0;
}

EXPORT int32_t UplayPlugin_IsCurrentTitleOwned(void) { return UplayPlugin_IsOwned(s_AppId); }
EXPORT uint32_t UplayPlugin_GetCPUScore(void) { return 0; }
EXPORT uint32_t UplayPlugin_GetGPUScore(void) { return 0; }
EXPORT float UplayPlugin_GetGPUScoreConfidence(void) { return 0.0f; }

/* Club actions, rewards, achievements: the launcher holds none; completed actions are kept. */
EXPORT int32_t UplayPlugin_RequestActions(void) { return NewOverlap(OVERLAPPED_SUCCESS); }
EXPORT int32_t UplayPlugin_RefreshActions(void) { return NewOverlap(OVERLAPPED_SUCCESS); }
EXPORT int32_t UplayPlugin_RequestRewards(void) { return NewOverlap(OVERLAPPED_SUCCESS); }
EXPORT int32_t UplayPlugin_RequestAchievements(void) { return NewOverlap(OVERLAPPED_SUCCESS); }
EXPORT int32_t UplayPlugin_RequestUnitBalance(void) { return NewOverlap(OVERLAPPED_SUCCESS); }
EXPORT int32_t UplayPlugin_ApplyCompleteActions(void) { return NewOverlap(OVERLAPPED_SUCCESS); }
EXPORT uint32_t UplayPlugin_GetUnitBalance(void) { return 0; }

EXPORT void UplayPlugin_AddCompleteAction(const char *name)
{
	if (s_ActionCount < MAX_ITEMS)
		snprintf(s_Actions[s_ActionCount++], sizeof s_Actions[0], "%s", name ? name : "");
}

EXPORT void UplayPlugin_ReleaseCompletedActions(void) { s_ActionCount = 0; }

EXPORT uint32_t UplayPlugin_GetActionCount(void) { return 0; }
EXPORT const char *UplayPlugin_GetActionID(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetActionName(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetActionDescription(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetActionImgURL(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetActionCode(int32_t slot) { (void)slot; return ""; }
EXPORT uint32_t UplayPlugin_GetActionValue(int32_t slot) { (void)slot; return 0; }
EXPORT uint8_t UplayPlugin_IsActionCompleted(int32_t slot) { (void)slot; return 0; }
EXPORT uint32_t UplayPlugin_GetActionConditionCount(int32_t slot) { (void)slot; return 0; }
EXPORT const char *UplayPlugin_GetActionConditionName(int32_t slot, int32_t condition) { (void)slot; (void)condition; return ""; }

EXPORT uint32_t UplayPlugin_GetRewardCount(void) { return 0; }
EXPORT const char *UplayPlugin_GetRewardID(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetRewardName(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetRewardURL(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetRewardImgURL(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetRewardGameCode(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetRewardPlatformCode(int32_t slot) { (void)slot; return ""; }
EXPORT uint32_t UplayPlugin_GetRewardCost(int32_t slot) { (void)slot; return 0; }
EXPORT uint8_t UplayPlugin_IsRewardRedeemed(int32_t slot) { (void)slot; return 0; }

EXPORT uint32_t UplayPlugin_GetAchievementCount(void) { return 0; }
EXPORT uint32_t UplayPlugin_GetAchievementID(int32_t slot) { (void)slot; return 0; }
EXPORT const char *UplayPlugin_GetAchievementName(int32_t slot) { (void)slot; return ""; }
EXPORT const char *UplayPlugin_GetAchievementDescription(int32_t slot) { (void)slot; return ""; }
EXPORT uint8_t UplayPlugin_IsAchievementEarnedBySlot(int32_t slot) { (void)slot; return 0; }

EXPORT uint8_t UplayPlugin_IsAchievementEarnedByID(int32_t id)
{
	for (int i = 0; i < s_EarnedCount; ++i)
		if (s_Earned[i] == (uint32_t)id)
			return 1;
	return 0;
}

EXPORT int32_t UPlayPlugin_EarnAchievement(uint32_t id)
{
	if (!UplayPlugin_IsAchievementEarnedByID((int32_t)id) && s_EarnedCount < MAX_ITEMS)
		s_Earned[s_EarnedCount++] = id;
	return NewOverlap(OVERLAPPED_SUCCESS);
}

/* Cloud saves: one file per slot in the save folder, written at once. */
EXPORT int32_t UplayPlugin_RequestSaveList(void) { return NewOverlap(OVERLAPPED_SUCCESS); }
EXPORT int32_t UplayPlugin_AreSavesFetched(void) { return 1; }
EXPORT int32_t UplayPlugin_PendingFileWork(void) { return 0; }

EXPORT void *UplayPlugin_StartSave(int32_t slot, int32_t numBytes)
{
	if (!ValidSlot(slot) || numBytes < 0)
		return NULL;
	free(s_Pending[slot]);
	s_Pending[slot] = calloc(1, numBytes ? (size_t)numBytes : 1);
	s_PendingSize[slot] = numBytes;
	return s_Pending[slot];
}

EXPORT void UplayPlugin_ApplySave(int32_t slot)
{
	if (!ValidSlot(slot) || !s_Pending[slot])
		return;
	mkdir(s_SaveFolder, 0755);
	FILE *f = fopen(SlotPath(slot), "wb");
	if (!f || fwrite(s_Pending[slot], 1, (size_t)s_PendingSize[slot], f) != (size_t)s_PendingSize[slot])
		AddError("UPlayPlugin: could not write save");
	if (f)
		fclose(f);
	free(s_Pending[slot]);
	s_Pending[slot] = NULL;
}

EXPORT uint32_t UplayPlugin_GetSaveSize(int32_t slot)
{
	struct stat st;
	if (!ValidSlot(slot) || stat(SlotPath(slot), &st) != 0)
		return 0;
	return (uint32_t)st.st_size;
}

EXPORT const void *UplayPlugin_GetSaveData(int32_t slot)
{
	uint32_t size = UplayPlugin_GetSaveSize(slot);
	if (size == 0)
		return NULL;
	free(s_Loaded[slot]);
	s_Loaded[slot] = malloc(size);
	FILE *f = fopen(SlotPath(slot), "rb");
	if (!f || fread(s_Loaded[slot], 1, size, f) != size)
		AddError("UPlayPlugin: could not read save");
	if (f)
		fclose(f);
	return s_Loaded[slot];
}

EXPORT void UplayPlugin_RemoveSave(int32_t slot)
{
	if (ValidSlot(slot))
		unlink(SlotPath(slot));
}

/* Test-facing controls of the stand-in (not part of the launcher's library). */
EXPORT void UplayPluginStub_SetSaveFolder(const char *folder) { snprintf(s_SaveFolder, sizeof s_SaveFolder, "%s", folder); }
EXPORT const char *UplayPluginStub_GetSaveFolder(void) { return s_SaveFolder; }

EXPORT void UplayPluginStub_SetOwned(uint32_t id, int32_t owned)
{
	int i = 0;
	while (i < s_OwnedCount && s_Owned[i] != id)
		++i;
	if (owned && i == s_OwnedCount && s_OwnedCount < MAX_ITEMS)
	{
		s_Owned[s_OwnedCount++] = id;
		PushEvent(EVENT_OWNERSHIP_ADDED, id);
	}
	else if (!owned && i < s_OwnedCount)
	{
		s_Owned[i] = s_Owned[--s_OwnedCount];
		PushEvent(EVENT_OWNERSHIP_REMOVED, id);
	}
}

EXPORT void UplayPluginStub_PushEvent(int32_t type, uint32_t value) { PushEvent(type, value); }
EXPORT int32_t UplayPluginStub_GetOverlayCount(void) { return s_OverlayCount; }
EXPORT int32_t UplayPluginStub_GetLastOverlaySection(void) { return s_LastOverlay; }
EXPORT int32_t UplayPluginStub_GetNotificationCount(void) { return s_NotificationCount; }
EXPORT uint32_t UplayPluginStub_GetLastNotification(void) { return s_LastNotification; }
EXPORT const char *UplayPluginStub_GetShopUrl(void) { return s_ShopUrl; }
EXPORT int32_t UplayPluginStub_GetCompletedActionCount(void) { return s_ActionCount; }
EXPORT const char *UplayPluginStub_GetCompletedAction(int32_t i) { return i >= 0 && i < s_ActionCount ? s_Actions[i] : ""; }

EXPORT void UplayPluginStub_Reset(void)
{
	memset(s_Overlaps, 0, sizeof s_Overlaps);
	s_EventHead = s_EventCount = s_ErrorCount = s_OwnedCount = s_EarnedCount = s_ActionCount = 0;
	s_OverlayCount = s_NotificationCount = 0;
	s_LastOverlay = -1;
	s_LastNotification = 0;
	s_ShopUrl[0] = 0;
}
