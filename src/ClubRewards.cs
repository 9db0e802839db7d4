/*
 * Tracks club rewards by id and keeps a saved player status per reward, which HasReward reads.
 * Once Initialise has been called and a session exists, it requests the reward list, retries after
 * 15 seconds on failure, and copies server-side purchases into saved statuses. A redemption
 * reported by UPlay is also recorded, but only for an id already in the table. Both paths show a
 * reward popup, save, and raise OnRedeemed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Discord;
using UbiServices;

public class ClubRewards : DiscordSystem<ClubRewards>
{
    private class Reward
    {
        public string name;
        public string desc;
        public bool remotelyAcquired;
        public bool locallyAcquired;
    }

    private bool m_Initialised = false;
    private bool m_HasSession = false;

    private Dictionary<string, Reward> m_Rewards = new Dictionary<string, Reward>();

    private float m_RetryTime = 15.0f;

    private event Action m_OnRedeemed;
    public event Action OnRedeemed
    {
        // Removing before adding keeps a handler from being called twice per raise.
        add { m_OnRedeemed -= value; m_OnRedeemed += value; }
        remove { m_OnRedeemed -= value; }
    }

    protected override void Awake()
    {
        base.Awake();
        UbiservicesSystem.Instance.OnNewSession += OnNewSession;
        UPlay.Instance.OnRewardRedeemed += RewardRedeemed;
    }

    public void Initialise()
    {
        m_Initialised = true;
        FetchRewards();
    }

    /// <summary>
    /// Reads only the saved status, so it answers before the server list arrives.
    /// </summary>
    public bool HasReward(string id)
    {
        return BubblesGame.GetPlayerStatus(StatusName(id));
    }

    void OnNewSession()
    {
        m_HasSession = true;
        FetchRewards();
    }

    /// <summary>
    /// An id not yet fetched is ignored, so a redemption before the reward list arrives sets no
    /// status here.
    /// </summary>
    void RewardRedeemed()
    {
        string name = UPlay.Instance.GetRewardsID();
        Reward reward = null;
        if (m_Rewards.TryGetValue(name, out reward))
        {
            reward.locallyAcquired = true;
            BubblesGame.AddPlayerStatus(StatusName(name), PlayerData.StatusLifetime.Eternity);
            UPlay.Instance.ShowPopup(UplayNotification.Type.Reward, reward.name);
            BubblesGame.BubblesInstance.SaveGame();

            if (m_OnRedeemed != null)
            {
                m_OnRedeemed();
            }
        }
    }

    void FetchRewards()
    {
        if (m_Initialised && m_HasSession)
        {
            StartCoroutine(RequestRewards(0.0f));
        }
    }

    IEnumerator RequestRewards(float waitTime)
    {
        yield return new WaitForSecondsRealtime(waitTime);
        // The reply goes to OnRetrievedRewards, which may schedule this coroutine again.
        UbiservicesSystem.Instance.RequestRewards(OnRetrievedRewards);
    }

    /// <summary>
    /// On success each reward is merged; a failure or null result retries after m_RetryTime.
    /// </summary>
    void OnRetrievedRewards(sdk_AsyncResult_Vector_RewardInfo asyncResult)
    {
        if (asyncResult != null && asyncResult.hasSucceeded())
        {
            sdk_Vector_RewardInfo rewardInfoList = asyncResult.getResult();
            int size = rewardInfoList.Count;
            for (uint i = 0; i < size; ++i)
            {
                UpdateRewardInfo(rewardInfoList.dataAt(i));
            }
        }
        else
        {
            StartCoroutine(RequestRewards(m_RetryTime));
        }
    }

    /// <summary>
    /// Key of the saved player status for a reward; for example, id "3" gives "Reward3".
    /// </summary>
    public static string StatusName(string rewardId)
    {
        return "Reward" + rewardId;
    }

    /// <summary>
    /// Name, description and the remote flag are overwritten on each fetch, and the local flag is
    /// reloaded from the saved status. A remote purchase with no saved status gets its status,
    /// popup, save and an OnRedeemed raise.
    /// </summary>
    void UpdateRewardInfo(RewardInfo rewardInfo)
    {
        string name = rewardInfo.m_id.getUtf8();
        Reward reward = null;
        if (!m_Rewards.TryGetValue(name, out reward))
        {
            reward = new Reward();
            m_Rewards.Add(name, reward);
        }
        reward.name = rewardInfo.m_name.getUtf8();
        reward.desc = rewardInfo.m_description.getUtf8();
        reward.remotelyAcquired = rewardInfo.m_isPurchased;
        string rewardStatus = StatusName(name);
        reward.locallyAcquired = BubblesGame.GetPlayerStatus(rewardStatus);
        if (!reward.locallyAcquired && reward.remotelyAcquired)
        {
            reward.locallyAcquired = true;
            BubblesGame.AddPlayerStatus(rewardStatus, PlayerData.StatusLifetime.Eternity);
            UPlay.Instance.ShowPopup(UplayNotification.Type.Reward, reward.name);
            BubblesGame.BubblesInstance.SaveGame();

            if (m_OnRedeemed != null)
            {
                m_OnRedeemed();
            }
        }
    }
}
