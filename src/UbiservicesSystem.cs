using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UbiServices;
using AOT;
using String = UbiServices.String;
using ApplicationId = UbiServices.ApplicationId;

public class UbiservicesSystem : Discord.DiscordSystem<UbiservicesSystem>
{
    Facade Facade;
    ApplicationId ApplicationId;

    Coroutine m_CreateSessionRoutine = null;
    bool m_ForceReconnect = false;
    float m_RetrySeconds = 15;      // wait retrySeconds from the call to get a sesson to the time we call it again

    string m_BuildId = "0";

    private HashSet<AsyncResultBase> m_CallsInProgress = new HashSet<AsyncResultBase>();

    private Dictionary<string, string> m_OpenContexts = new Dictionary<string, string>();

    private event Action m_OnNewSession;
    public event Action OnNewSession
    {
        add { m_OnNewSession += value; }
        remove { m_OnNewSession -= value; }
    }

    public void Init(string appUID, string languageCode)
    {
        // must be called before configureSdk and before any call to SDK C++ Apis
        ubiservices.initializeSdk();

        //work out the game build id etc
        m_BuildId = "RETAIL_" + Discord.VersionInfo.ChangeListNumber;
        String debugStringValueToUse = new String("Full");      // this could be during the test phase Clean

        ApplicationId = new ApplicationId(appUID);
        using (GameConfig gameConfig = new GameConfig(ApplicationId, new String(m_BuildId), debugStringValueToUse))
        {
            // Must be called at first
            ConfigureResult.Enum configurationResult = ubiservices.configureSdk(gameConfig);

            if (configurationResult != ConfigureResult.Enum.Success)
            {
                ApplicationId.Dispose();
                return;
            }
        }

        if (!string.IsNullOrEmpty(languageCode))
        {
            LocalizationHelper.setLocaleCode(new String(languageCode));
        }

        // Notice The Facade automatically call shutdown on the different modules instance at destruction
        Facade = new Facade();

        // Are we connected? 
        // The Init is called at startup, and there may not be a valid session at the time
        // So keep searching for it and try and create a session for a while
        StartCoroutine(CheckForValidSessionLazy());
    }
    
    [MonoPInvokeCallback(typeof(UnityLoggingHelper.CallbackDelegate))]
    void DebugCallback(string msg)
    {
        Debug.Log(msg);
    }

    public EventClient EventClient()
    {
        return Facade.getEventClient();
    }

    public bool HasValidSession()
    {
        return Facade.getAuthenticationClient().getSessionInfo().hasValidSession();
    }

    IEnumerator CheckForValidSessionLazy()
    {
        while (true)
        {
            if (m_CreateSessionRoutine == null)
            {
                if (m_ForceReconnect || !HasValidSession())
                {
                    m_ForceReconnect = false;

                    m_CreateSessionRoutine = StartCoroutine(CreateSessionCoroutine());
                }
            }

            yield return new WaitForSecondsRealtime(5);
        }
    }

    public static string GetErrorDescription(ErrorDetails details)
    {
        return string.Format("Code {0}, Description {1}, file {2}:({3}),",
            details.m_code,
            details.m_description.getUtf8(),
            details.m_filename,
            details.m_lineNumber);
    }
    
    private void StartedAsync(AsyncResultBase async)
    {
        m_CallsInProgress.Add(async);
    }

    private void FinishedAsync(AsyncResultBase async)
    {
        m_CallsInProgress.Remove(async);
    }

    public void RequestActions(Action<sdk_AsyncResult_Vector_ActionUnit> callOnComplete)
    {
        var requestActionsResult = Discord.Singleton<UbiservicesSystem>.Instance.Facade.getClubClient().requestActionsUnit();
        StartCoroutine(DoAsyncCall(requestActionsResult, callOnComplete));
    }

    public void RequestRewards(Action<sdk_AsyncResult_Vector_RewardInfo> callOnComplete)
    {
        var requestRewardsResult = Discord.Singleton<UbiservicesSystem>.Instance.Facade.getClubClient().requestRewards();
        StartCoroutine(DoAsyncCall(requestRewardsResult, callOnComplete));
    }

    public void RequestPopulations(Action<sdk_AsyncResult_Vector_PopulationInfo> callOnComplete)
    {
        var requestPopulationsResult = Discord.Singleton<UbiservicesSystem>.Instance.Facade.getProfileClient().requestPopulations();
        StartCoroutine(DoAsyncCall(requestPopulationsResult, callOnComplete));
    }

    public void CompleteActions(List<string> actionIds, Action<sdk_AsyncResult_Vector_String> callOnComplete)
    {
        if (!HasValidSession())
        {
            callOnComplete((sdk_AsyncResult_Vector_String)null);
            return;
        }

        int idsCount = actionIds.Count;
        sdk_Vector_String ids = new sdk_Vector_String();
        for (int i = 0; i < idsCount; i++)
        {
            ((std_vector_String)ids).Add(new String(actionIds[i]));
        }

        var asyncResult = Discord.Singleton<UbiservicesSystem>.Instance.Facade.getClubClient().completeActionsUnit(ids);
        StartCoroutine(DoAsyncCall(asyncResult, callOnComplete));
    }

    public void InitialiseProducts(sdk_Vector_PrimaryStoreInventoryItem items, Action<sdk_AsyncResult_Empty> callOnComplete)
    {
        var asyncResult = Discord.Singleton<UbiservicesSystem>.Instance.Facade.getPrimaryStoreClient().initializePrimaryStoreProducts(items);
        StartCoroutine(DoAsyncCall(asyncResult, callOnComplete));
    }

    public void UpdateProducts(sdk_Vector_PrimaryStoreInventoryItem items, Action<sdk_AsyncResult_Empty> callOnComplete)
    {
        var asyncResult = Discord.Singleton<UbiservicesSystem>.Instance.Facade.getPrimaryStoreClient().updatePrimaryStoreProducts(items);
        StartCoroutine(DoAsyncCall(asyncResult, callOnComplete));
    }

    private IEnumerator DoAsyncCall<TResult>(AsyncResultBase async, Action<TResult> callOnComplete) where TResult: AsyncResultBase
    {
        StartedAsync(async);

        while (async.isProcessing())
        {
            yield return null;
        }

        bool success = async.hasSucceeded();
        if (!success)
        {
#if OUTPUT_LOGGING
            Debug.LogWarningFormat("Ubiservices::AsyncCall: failed {0} - {1}",
                async.getFrameworkError().m_code,
                async.getFrameworkError().m_description.getUtf8());
#endif
        }

#if OUTPUT_LOGGING
        Debug.LogFormat("Ubiservices.AsyncCall: Async call finished, isSuccess: {0}", success);
#endif

        callOnComplete((TResult)async);

        FinishedAsync(async);
    }

    private IEnumerator CreateSessionCoroutine()
    {
        m_CallsInProgress.Clear();

#if OUTPUT_LOGGING
        Debug.LogFormat("Ubiservices.CreateSessionCoroutine: Creating session...");
#endif

        // First delete existing session on server, otherwise there will be 2
        // Notice that this server operation leads only a local session close
        // It allows to close client session on server before destroying the sdk without using Thread::sleep
        {
            sdk_AsyncResult_Empty deleteSessionAsync = Facade.deleteSession();
            StartedAsync(deleteSessionAsync);
            while (deleteSessionAsync.isProcessing())
            {
                yield return null;
            }
            if (!deleteSessionAsync.hasSucceeded())
            {
#if OUTPUT_LOGGING
                Debug.LogWarning("Ubiservices.CreateSessionCoroutine: Failed to delete session");
#endif
            }
            FinishedAsync(deleteSessionAsync);
        }

        {
            // Wait for connection to be ready
            PlayerCredentials playerCredentials = null;
            while (!Discord.Singleton<Discord.UPlay>.Instance.IsUserConnected() || Discord.Singleton<Discord.UPlay>.Instance.IsInOfflineMode())
            {
                yield return null;
            }
            // Platform authentication
            string UplayTicket = Discord.Singleton<Discord.UPlay>.Instance.GetTicket();

#if OUTPUT_LOGGING
            Debug.Log("Ubiservices.CreateSessionCoroutine: Got ticket from UPlay");
#endif

            playerCredentials = new PlayerCredentials(new String(UplayTicket), CredentialsType.Enum.Uplay);
            // Create the session	
            sdk_AsyncResult_Empty createSessionAsyncOp = Facade.createSession(playerCredentials);
            playerCredentials.Dispose();
            StartedAsync(createSessionAsyncOp);
            while (createSessionAsyncOp.isProcessing())
            {
                yield return null;
            }

            bool success = createSessionAsyncOp.hasSucceeded();
            if (!success)
            {
#if OUTPUT_LOGGING
                Debug.LogWarningFormat("Ubiservices.CreateSessionCoroutine: Failed {0} - {1} - will retry in {2} seconds",
                    createSessionAsyncOp.getFrameworkError().m_code,
                    createSessionAsyncOp.getFrameworkError().m_description.getUtf8(),
                    m_RetrySeconds);
#endif
                yield return new WaitForSecondsRealtime(m_RetrySeconds);
            }
            else
            {
#if OUTPUT_LOGGING
                Debug.Log("Ubiservices.CreateSessionCoroutine: Succeeded in creating session");
#endif

                if (m_OnNewSession != null)
                {
                    m_OnNewSession();
                }
            }

            FinishedAsync(createSessionAsyncOp);
        }

        m_CreateSessionRoutine = null;
    }

    void DisposeCallsInProgress()
    {
        foreach (var asset in m_CallsInProgress)
        {
            asset.Dispose();
        }

        m_CallsInProgress.Clear();
    }

    void CloseAllContexts()
    {
        List<string> keys = Discord.TempObjects.Get<List<string>>();

        foreach(var pair in m_OpenContexts)
        {
            keys.Add(pair.Key);
        }

        int count = keys.Count;
        for(int i = 0; i < count; ++i)
        {
            CloseContext(keys[i], null);
        }

        keys.Clear();
        Discord.TempObjects.Release(keys);
        m_OpenContexts.Clear();
    }

    /// <summary>
    /// When the game quits we must tidy up our Ubiservices shit
    /// </summary>
    void OnApplicationQuit()
    {
        float start = Time.realtimeSinceStartup;

        // Close any and all open contexts
        CloseAllContexts();

        // Quick sleep to allow non-critical ubi http requests to be flushed out
        Thread.Sleep(100);

        // Ok, now time to clear down all coroutines before we delete the session
        // and uninitialise ubiservices!
        StopAllCoroutines();
        m_CreateSessionRoutine = null;

        // Kill all in progress UBI specific calls
        DisposeCallsInProgress();

        // Ok, for some reason our UBi billing system is delaying the closure of the game...
        // As we're quitting the game, ditch the deleteSessionAsync call after 2 seconds
        if (Facade != null)
        {
            float TimeToWaitFor = 2.0f;

            float EndTime = Time.realtimeSinceStartup + TimeToWaitFor;
            sdk_AsyncResult_Empty asyncResult = Facade.deleteSession();
            while (asyncResult.isProcessing())
            {
                if (Time.realtimeSinceStartup > EndTime)
                {
                    // We've waited far too long - so bail!
                    break;
                }

                Thread.Sleep(1);
            }
        }

        // We can now assumes all routines are complete including the session cleanup, so uninitialising billing library is safe.
        UninitializeResult.Enum uninitializeResult = UninitializeResult.Enum.Locked;
        while ((uninitializeResult = ubiservices.uninitializeSdk()) == UninitializeResult.Enum.Locked)
        {
        }

        // See how long we've taken
        float diff = Time.realtimeSinceStartup - start;

    }

    public bool PushEvent(EventInfoBase ev)
    {
        PushEventResult.Enum result = Facade.getEventClient().pushEvent(ev);

        return result == PushEventResult.Enum.Success;
    }

    public bool OpenContext(string type, string value)
    {
        if (m_OpenContexts.ContainsKey(type))
        {
        }
        else if (PushEvent(new EventInfoContextStart(new String(type), new String(value))))
        {
            m_OpenContexts[type] = value;
            return true;
        }
        return false;
    }

    public bool CloseContext(string type, string custom)
    {
        string value;
        if(m_OpenContexts.TryGetValue(type, out value))
        {
            bool sent = false;
            if(custom == null)
            {
                sent = PushEvent(new EventInfoContextStop(new String(type), new String(value)));
            }
            else
            {
                sent = PushEvent(new EventInfoContextStop(new String(type), new String(value), new String(custom)));
            }

            if(sent)
            {
                m_OpenContexts.Remove(type);

                return true;
            }
        }

        return false;
    }
}
