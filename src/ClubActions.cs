/*
 * Keeps a table of club actions keyed by action id and merges the server's list with completion
 * flags saved as player statuses. Work starts only after both Initialise has been called and a
 * session has begun, in either order. The first fetch requests the action list and retries after
 * 15 seconds on failure; later fetches only run SyncActions. SyncActions writes remote completions
 * into player statuses and uploads local-only ones through CompleteActions, whose callback marks
 * them remote, may show a popup and raises OnActionCompleted. CompleteAction is where gameplay
 * records a finished action.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Discord;
using UbiServices;

public class ClubActions : DiscordSystem<ClubActions>
{
    /// <summary>
    /// Per-action record. SyncActions compares remoteCompleted with locallyCompleted to decide
    /// which side needs updating, and popupRequired marks an upload whose success should show a
    /// notification.
    /// </summary>
    private class ActionInfo
    {
        public string name;
        public string desc;
        public uint xp;
        public uint value;
        public bool remoteCompleted;
        public bool locallyCompleted;
        public bool popupRequired;
    }

    private bool m_HasSession = false;
    private bool m_Initialised = false;
    private bool m_Received = false;
    /// <summary>
    /// Set when RequestActions starts and cleared when the action list reply arrives, so
    /// FetchActions does not start a second request meanwhile.
    /// </summary>
    private bool m_Fetching = false;

    private Dictionary<string, ActionInfo> m_ActionInfos = new Dictionary<string, ActionInfo>();

    private float m_RetryTime = 15.0f;

    private event Action m_OnActionCompleted;

    public event Action OnActionCompleted
    {
        // Removing before adding means a handler subscribed twice is still called only once per
        // raise.
        add { m_OnActionCompleted -= value; m_OnActionCompleted += value; }
        remove { m_OnActionCompleted -= value; }
    }

    protected override void Awake()
    {
        base.Awake();
        UbiservicesSystem.Instance.OnNewSession += OnNewSession;
    }

    void OnNewSession()
    {
        m_HasSession = true;
        FetchActions();
    }

    public void Initialise()
    {
        m_Initialised = true;
        FetchActions();
    }

    /// <summary>
    /// Whichever of Initialise and OnNewSession runs second does the work. Once the list has
    /// arrived, the table is already filled, so only a sync is needed.
    /// </summary>
    void FetchActions()
    {
        if (m_Initialised && m_HasSession && !m_Fetching)
        {
            if (!m_Received)
            {
                StartCoroutine(RequestActions(0.0f));
            }
            else
            {
                SyncActions(null, false);
            }
        }
    }

    IEnumerator RequestActions(float waitTime)
    {
        m_Fetching = true;
        // A real-time wait ignores Time.timeScale, so the delay runs out even while the game is
        // paused.
        yield return new WaitForSecondsRealtime(waitTime);
        // Checked again after the wait in case a reply arrived during it.
        if (!m_Received)
        {
            UbiservicesSystem.Instance.RequestActions(OnRetrievedActions);
        }
    }

    /// <summary>
    /// On success every returned unit is merged, then a full sync runs (null id, no popup) before
    /// m_Received is set. On failure or a null result a new request is scheduled after m_RetryTime.
    /// </summary>
    void OnRetrievedActions(sdk_AsyncResult_Vector_ActionUnit asyncResult)
    {
        m_Fetching = false;
        if (asyncResult != null && asyncResult.hasSucceeded())
        {
            sdk_Vector_ActionUnit actionList = asyncResult.getResult();
            int size = actionList.Count;
            for (uint i = 0; i < size; ++i)
            {
                UpdateActionInfo(actionList.dataAt(i));
            }
            SyncActions(null, false);
            m_Received = true;
        }
        else
        {
            StartCoroutine(RequestActions(m_RetryTime));
        }
    }

    /// <summary>
    /// Key of the saved player status for an action; for example, id "12" gives "Action12".
    /// </summary>
    public static string StatusName(string actionId)
    {
        return "Action" + actionId;
    }

    /// <summary>
    /// Callback for CompleteActions. Each returned id is marked remote-completed, and an id missing
    /// from the table gets a new entry seeded from its saved status. A pending popup on a known
    /// entry shows its name, value and xp. On failure every pending popup is cleared and a generic
    /// one with an empty name and zeros is shown instead.
    /// </summary>
    void OnUploadedActions(sdk_AsyncResult_Vector_String asyncResult)
    {
        if (asyncResult != null && asyncResult.hasSucceeded())
        {
            sdk_Vector_String completed = asyncResult.getResult();
            int size = completed.Count;

            for (uint i = 0; i < size; ++i)
            {
                string id = completed.dataAt(i).getUtf8();
                ActionInfo ai = null;
                if (!Instance.m_ActionInfos.TryGetValue(id, out ai))
                {
                    ai = new ActionInfo();
                    ai.locallyCompleted = BubblesGame.GetPlayerStatus(StatusName(id));
                    m_ActionInfos.Add(id, ai);
                }
                else if (ai.popupRequired)
                {
                    ai.popupRequired = false;
                    UPlay.Instance.ShowPopup(UplayNotification.Type.Action, ai.name, !m_Received, (int)ai.value, (int)ai.xp);
                }

                ai.remoteCompleted = true;
            }

            // The UI refresh and OnActionCompleted run once per successful batch, not once per id.
            UPlay.Instance.RefreshActions();

            if (m_OnActionCompleted != null)
            {
                m_OnActionCompleted();
            }
        }
        else
        {
            foreach (var action in m_ActionInfos)
            {
                if (action.Value.popupRequired)
                {
                    action.Value.popupRequired = false;
                    UPlay.Instance.ShowPopup(UplayNotification.Type.Action, string.Empty, false, 0, 0);
                }
            }
        }
    }

    /// <summary>
    /// Creates the entry if it is new and seeds locallyCompleted from the saved status. Name,
    /// description, value, xp and the remote flag are overwritten on every fetch, while
    /// locallyCompleted on an existing entry is left alone.
    /// </summary>
    void UpdateActionInfo(ActionUnit actionUnit)
    {
        string name = actionUnit.m_id.getUtf8();
        ActionInfo ai = null;
        if (!m_ActionInfos.TryGetValue(name, out ai))
        {
            ai = new ActionInfo();
            ai.locallyCompleted = BubblesGame.GetPlayerStatus(StatusName(name));
            m_ActionInfos.Add(name, ai);
        }
        ai.name = actionUnit.m_name.getUtf8();
        ai.desc = actionUnit.m_description.getUtf8();
        ai.value = actionUnit.m_value;
        ai.xp = actionUnit.m_xp;
        ai.remoteCompleted = actionUnit.m_isCompleted;
    }

    /// <summary>
    /// A null or empty id examines every entry; otherwise only the matching one is examined.
    /// Example: local true and remote false queues the id for upload with popupRequired set from
    /// the argument; local false and remote true adds the status and requests a save; equal flags
    /// leave the entry untouched.
    /// </summary>
    void SyncActions(string id, bool popupRequired)
    {
        bool localUpdate = false;
        List<string> toComplete = TempObjects.Get<List<string>>();
        foreach (var info in m_ActionInfos)
        {
            if (string.IsNullOrEmpty(id) || id == info.Key)
            {
                if (info.Value.locallyCompleted && !(info.Value.remoteCompleted))
                {
                    info.Value.popupRequired = popupRequired;
                    toComplete.Add(info.Key);
                }
                else if (!info.Value.locallyCompleted && info.Value.remoteCompleted)
                {
                    info.Value.locallyCompleted = true;
                    localUpdate = true;
                    BubblesGame.AddPlayerStatus(StatusName(info.Key), PlayerData.StatusLifetime.Eternity);
                }
            }
        }

        // One save covers every status added in the loop.
        if (localUpdate)
        {
            BubblesGame.BubblesInstance.SaveGame();
        }

        if (toComplete.Count > 0)
        {
            // The upload is skipped when nothing is queued. The pooled list is cleared and
            // returned to TempObjects either way.
            UbiservicesSystem.Instance.CompleteActions(toComplete, Instance.OnUploadedActions);
        }
        toComplete.Clear();
        TempObjects.Release(toComplete);
    }

    /// <summary>
    /// If the status is already saved, this only sets the flag and syncs this id with no popup.
    /// Otherwise it saves the status, syncs with popupRequired set, and starts a delayed popup
    /// check.
    /// </summary>
    public static void CompleteAction(string id)
    {
        string name = StatusName(id);
        bool localCompletion = BubblesGame.GetPlayerStatus(name);
        ActionInfo ai = null;
        // An entry made here has no name and no remote flag until the server list arrives, so
        // SyncActions treats it as not yet uploaded.
        if (!Instance.m_ActionInfos.TryGetValue(id, out ai))
        {
            ai = new ActionInfo();
            Instance.m_ActionInfos.Add(id, ai);
        }

        if (localCompletion)
        {
            ai.locallyCompleted = true;
            Instance.SyncActions(id, false);
        }
        else
        {
            BubblesGame.AddPlayerStatus(name, PlayerData.StatusLifetime.Eternity);
            ai.locallyCompleted = true;
            BubblesGame.BubblesInstance.SaveGame();
            Instance.SyncActions(id, true);

            // Display popup for actions completed locally and remotely (offline to online), but only after a delay
            Instance.StartCoroutine(Instance.DisplayPopupIfRequired(id));
        }
    }

    /// <summary>
    /// After four seconds this shows a generic popup only if popupRequired is still set, meaning
    /// the upload callback has not already cleared it and shown a named popup.
    /// </summary>
    IEnumerator DisplayPopupIfRequired(string id)
    {
        yield return YieldUtils.Seconds(4.0f);

        ActionInfo info = null;
        if (m_ActionInfos.TryGetValue(id, out info) && info.popupRequired)
        {
            info.popupRequired = false;
            UPlay.Instance.ShowPopup(UplayNotification.Type.Action, string.Empty, false, 0, 0);
        }
    }
}
