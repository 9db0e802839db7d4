/*
 * Reports play time, level progression, localisation, custom events and DLC ownership to the
 * Ubiservices backend, but only once both Initialise has run and an online session exists.
 * Initialise and OnNewSession both end in OnInitialisationOrSession, so whichever of the two
 * arrives second starts the first DLC sync, the play-time report and the one-off localisation
 * event. Update then adds unscaled frame time each frame, stores it and pushes the play clock.
 * After products are initialised, Update resends DLC state when an ownership change has marked it
 * dirty. Custom events and contexts can be limited to the population names fetched for the current
 * session.
 */
using System.Collections.Generic;

using UnityEngine;

using Discord;

public class DNA : DiscordSystem<DNA>
{
    /// <summary>
    /// Never reset, so the localisation event is pushed at most once per run, even if later
    /// sessions start.
    /// </summary>
    bool m_LocalisationSent = false;
    /// <summary>
    /// Set only by a successful products callback. Until then, DLC sync runs from
    /// OnInitialisationOrSession through InitialiseProducts, and Update does not resync.
    /// </summary>
    bool m_DLCInitialised = false;

    /// <summary>
    /// Seconds, restored from the "TotalGameTime" player value and grown by unscaled frame time.
    /// </summary>
    float m_TotalPlayTime = 0;
    /// <summary>
    /// Replaced on each new session. While null, SendPlayTime and SendPlayerProgression do nothing.
    /// </summary>
    UbiServices.EventClient m_EventClient = null;
        
    /// <summary>
    /// Local holds what UPlay reports as owned. Remote holds what was last sent, keyed by the same
    /// codes.
    /// </summary>
    Dictionary<uint, bool> m_DLCDataLocal = new Dictionary<uint, bool>();
    Dictionary<uint, bool> m_DLCDataRemote = new Dictionary<uint, bool>();

    /// <summary>
    /// Starts true; RefreshLocalDLC sets it and RefreshRemoteDLC clears it.
    /// </summary>
    bool m_DirtyDLC = true;
    bool m_HasSession = false;
    bool m_Initialised = false;

    /// <summary>
    /// Cleared on each new session and filled asynchronously, so it is empty until the request
    /// returns.
    /// </summary>
    List<string> m_Populations = new List<string>();

    uint[] m_DLCCodes = { 9798, 9799, 9800 };

    protected override void Awake()
    {
        base.Awake();

        // start a session when we get a new ticket
        UbiservicesSystem.Instance.OnNewSession += OnNewSession;

        // Any ownership change, added or removed, rescans every code rather than only the one that
        // changed.
        UPlay.Instance.OnOwnershipAdded += RefreshLocalDLC;
        UPlay.Instance.OnOwnershipRemoved += RefreshLocalDLC;
    }

    public void Initialise()
    {
        m_Initialised = true;

        m_TotalPlayTime = BubblesGame.GetPlayerDataFloat("TotalGameTime");
        OnInitialisationOrSession();

    }

    /// <summary>
    /// Must run before RefreshRemoteDLC, which reads every code from the local cache with the
    /// indexer and would throw on a missing key.
    /// </summary>
    void RefreshLocalDLC()
    {
        m_DirtyDLC = true;

        int num = m_DLCCodes.Length;
        for (int i = 0; i < num; ++i)
        {
            m_DLCDataLocal[m_DLCCodes[i]] = UPlay.Instance.IsOwned(m_DLCCodes[i]);
        }
    }

    /// <summary>
    /// Sends only the codes whose state differs from the last send. Example: 9799 owned locally
    /// with no remote entry is added as STATE_OWNED, and remote[9799] becomes true; the next pass
    /// with no change builds no inventory and sends nothing.
    /// </summary>
    void RefreshRemoteDLC()
    {
        UbiServices.sdk_Vector_PrimaryStoreInventoryItem inventory = null;

        m_DirtyDLC = false;

        int num = m_DLCCodes.Length;

        for (int i = 0; i < num; ++i)
        {
            uint code = m_DLCCodes[i];

            bool dirty = true;

            bool local = m_DLCDataLocal[code];
            bool remote;
            if (m_DLCDataRemote.TryGetValue(code, out remote))
            {
                // unchanged ?
                dirty = (remote != local) ? true : false;
            }

            if (dirty)
            {
                if (inventory == null)
                {
                    inventory = new UbiServices.sdk_Vector_PrimaryStoreInventoryItem();
                }

					
					
                UbiServices.PrimaryStoreInventoryItem item = new UbiServices.PrimaryStoreInventoryItem();
                item.m_id = new UbiServices.String(code.ToString());
                if (local)
                {
                    item.m_state = UbiServices.PrimaryStoreInventoryItem.InventoryItemState.Enum.STATE_OWNED;
                }
                else
                {
                    item.m_state = UbiServices.PrimaryStoreInventoryItem.InventoryItemState.Enum.STATE_NOT_FOUND;
                }

                inventory.Add(item);
                // Recorded before the result is known; OnProductsInitialised clears the whole map
                // on failure so the next attempt resends every code.
                m_DLCDataRemote[code] = local;
            }
        }

        if (inventory != null)
        {
            // The first successful send goes through InitialiseProducts; every send after that
            // uses UpdateProducts.
            if (m_DLCInitialised)
            {
                UbiservicesSystem.Instance.UpdateProducts(inventory, OnProductsUpdated);
            }
            else
            {
                UbiservicesSystem.Instance.InitialiseProducts(inventory, OnProductsInitialised);
            }
        }
    }

    /// <summary>
    /// Safe to call in either order. The first block needs only a session and repeats until
    /// products initialise, so a failed first sync is retried on the next session or Initialise
    /// call.
    /// </summary>
    void OnInitialisationOrSession()
    {
        if (m_HasSession && !m_DLCInitialised)
        {
            RefreshLocalDLC();
            RefreshRemoteDLC();
        }

        if (m_Initialised && m_HasSession)
        {
            SendPlayTime();

            if (!m_LocalisationSent)
            {
                string code = UPlay.Instance.GetLanguageCode();
                if (string.IsNullOrEmpty(code))
                {
                    // Fallback when UPlay returns a null or empty language code.
                    code = "en-US";
                }

                UbiServices.String ubiCode = new UbiServices.String(code);
                UbiservicesSystem.Instance.PushEvent(new UbiServices.EventInfoGameLocalization(new UbiServices.String(string.Empty), ubiCode, UbiServices.SubtitlesActivation.Enum.STATE_ACTIVE));

                m_LocalisationSent = true;
            }
        }
    }

    /// <summary>
    /// m_HasSession stays true even when no event client is returned; in that case populations are
    /// not requested.
    /// </summary>
    void OnNewSession()
    {
        m_HasSession = true;
        m_EventClient = UbiservicesSystem.Instance.EventClient();
        if (m_EventClient != null)
        {
            m_Populations.Clear();
            UbiservicesSystem.Instance.RequestPopulations(OnReceivedPopulations);

            OnInitialisationOrSession();
        }
    }

    void OnReceivedPopulations(UbiServices.sdk_AsyncResult_Vector_PopulationInfo asyncResult)
    {
        // On failure or a null result the list stays empty, so every call that names a population
        // is skipped.
        if (asyncResult != null && asyncResult.hasSucceeded())
        {
            UbiServices.sdk_Vector_PopulationInfo infos = asyncResult.getResult();
            int numInfos = infos.Count;
            for (int i = 0; i < numInfos; ++i)
            {
                string pop = infos[i].m_name.getUtf8();
                m_Populations.Add(pop);
            }
        }
    }
        
    void OnProductsInitialised(UbiServices.sdk_AsyncResult_Empty result)
    {
        if (result != null && result.hasSucceeded())
        {
            m_DLCInitialised = true;
        }
        else
        {
            // Leaves m_DLCInitialised false, and the cleared map makes every code dirty for the
            // retry.
            m_DLCDataRemote.Clear();
        }
    }

    void OnProductsUpdated(UbiServices.sdk_AsyncResult_Empty result)
    {
        if (result != null && result.hasSucceeded())
        {
            m_DLCInitialised = true;
        }
    }

    /// <summary>
    /// Example: passing 2 sends level 3. If "TrackingMaxLevel" is already 3 or more, nothing is
    /// sent. The stored maximum only advances when PushEvent returns true, so a failed push is
    /// tried again on the next call.
    /// </summary>
    public void SendPlayerProgression(int level)
    {
        if (m_EventClient != null)
        {
            // level 0 corresponds to new
            // level 1 corresponds to completing level 1
            ++level;

            // this sends progression up to current level
            // would need to call when starting level to track progression through level
            int maxLevelReached = BubblesGame.GetPlayerDataInt("TrackingMaxLevel");

            if (level > maxLevelReached)
            {
                if (UbiservicesSystem.Instance.PushEvent(new UbiServices.EventInfoPlayerProgression(new UbiServices.String("completedlevels"), new UbiServices.String(level.ToString()))))
                {
                    BubblesGame.SetPlayerDataValue("TrackingMaxLevel", level);
                }
            }

        }
    }

    void SendPlayTime()
    {
        if (m_EventClient != null)
        {
            // Seconds become whole milliseconds by truncation: 12.3456 s gives 12345.
            uint playMilliseconds = (uint)(m_TotalPlayTime * 1000);
            m_EventClient.updatePlayTimeClock(playMilliseconds);
        }
    }

    void Update()
    {
        // add some playtime
        if (m_Initialised && m_HasSession)
        {
            m_TotalPlayTime += Time.unscaledDeltaTime;
            BubblesGame.SetPlayerDataValue("TotalGameTime", m_TotalPlayTime);

            SendPlayTime();

            // DLC resync needs initialised products and a dirty flag set by an ownership change.
            if (m_DLCInitialised && m_DirtyDLC && m_HasSession)
            {
                RefreshRemoteDLC();
            }
        }
    }

    public void StartContext(string type, string value, string population = null)
    {
        if (PopulationCheck(population))
        {
            UbiservicesSystem.Instance.OpenContext(type, value);
        }
    }

    public void StopContext(string type, string custom, string population = null)
    {
        if (PopulationCheck(population))
        {
            UbiservicesSystem.Instance.CloseContext(type, custom);
        }
    }

    /// <summary>
    /// A null or empty filter passes. Otherwise the filter passes if it is a substring of any
    /// session population name, and fails when the list is empty.
    /// </summary>
    bool PopulationCheck(string population)
    {
        if (string.IsNullOrEmpty(population))
        {
            return true;
        }

        for (int i = 0; i < m_Populations.Count; ++i)
        {
            if (m_Populations[i].Contains(population))
            {
                return true;
            }
        }

        return false;
    }

    public void SendCustomEvent(string name, string custom, string population = null)
    {
        if (PopulationCheck(population))
        {
            UbiservicesSystem.Instance.PushEvent(new UbiServices.EventInfoCustom(new UbiServices.String(name), new UbiServices.String(custom)));
        }
    }

    /// <summary>
    /// Console command; each population name is printed with a two-space indent.
    /// </summary>
    [CommandLine("ShowPopulations", "show the current session's populations")]
    public static void ShowPopulations()
    {
        foreach (var pop in Singleton<DNA>.Instance.m_Populations)
        {
            Console.Log("  " + pop);
        }
    }
}
