/*
 * Tracks club badges by id and mirrors badges completed on the server into saved player statuses,
 * showing a popup for each one newly seen. Nothing is scheduled until both Initialise and a new
 * session have occurred. RequestBadges is started with no delay on those triggers, after 8 seconds
 * when a reward is redeemed or a club action completes, and after 15 seconds when a badge reply
 * fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Discord;
using UbiServices;

public class ClubBadges : DiscordSystem<ClubBadges>
{
    private class BadgeInfo
    {
        public string name;
        public string desc;
        public bool remoteCompleted;
        public bool locallyCompleted;
    }

    private bool m_Initialised = false;
    private bool m_HasSession = false;

    private Dictionary<string, BadgeInfo> m_Badges = new Dictionary<string, BadgeInfo>();

    private float m_RetryTime = 15.0f;

    protected override void Awake()
    {
        base.Awake();
        UbiservicesSystem.Instance.OnNewSession += OnNewSession;
        UPlay.Instance.OnRewardRedeemed += DelayAndFetchBadges;
        ClubActions.Instance.OnActionCompleted += DelayAndFetchBadges;
    }

    public void Initialise()
    {
        m_Initialised = true;
        FetchBadges();
    }

    void OnNewSession()
    {
        m_HasSession = true;
        FetchBadges();
    }

    void DelayAndFetchBadges()
    {
        // The 8-second delay is used for the reward and action events hooked in Awake.
        if (m_Initialised && m_HasSession)
        {
            StartCoroutine(RequestBadges(8.0f));
        }
    }

    void FetchBadges()
    {
        if (m_Initialised && m_HasSession)
        {
            StartCoroutine(RequestBadges(0.0f));
        }
    }

    IEnumerator RequestBadges(float waitTime)
    {
        yield return new WaitForSecondsRealtime(waitTime);
    }

    /// <summary>
    /// On success each badge is merged through UpdateBadgeInfo; a failure or null result schedules
    /// RequestBadges after m_RetryTime.
    /// </summary>
    void OnRetrievedBadges(sdk_AsyncResult_Vector_BadgeInfo asyncResult)
    {
        if (asyncResult != null && asyncResult.hasSucceeded())
        {
            sdk_Vector_BadgeInfo badgeList = asyncResult.getResult();
            int size = badgeList.Count;
            for (uint i = 0; i < size; ++i)
            {
                UpdateBadgeInfo(badgeList.dataAt(i));
            }
        }
        else
        {
            StartCoroutine(RequestBadges(m_RetryTime));
        }
    }

    /// <summary>
    /// Key of the saved player status for a badge; for example, id "7" gives "Badge7".
    /// </summary>
    public static string StatusName(string badgeId)
    {
        return "Badge" + badgeId;
    }

    /// <summary>
    /// locallyCompleted is re-read from the saved status on every update. Only the case of remote
    /// true and local false adds the status, shows the popup and saves, so a badge that is already
    /// saved never pops up again.
    /// </summary>
    void UpdateBadgeInfo(UbiServices.BadgeInfo badge)
    {
        string name = badge.m_id.getUtf8();
        BadgeInfo bi = null;
        if (!m_Badges.TryGetValue(name, out bi))
        {
            bi = new BadgeInfo();
            m_Badges.Add(name, bi);
        }
        bi.name = badge.m_name.getUtf8();
        bi.desc = badge.m_description.getUtf8();
        bi.remoteCompleted = badge.m_isCompleted;
        string badgeStatus = StatusName(name);
        bi.locallyCompleted = BubblesGame.GetPlayerStatus(badgeStatus);
        if (!bi.locallyCompleted && bi.remoteCompleted)
        {
            BubblesGame.AddPlayerStatus(badgeStatus, PlayerData.StatusLifetime.Eternity);
            UPlay.Instance.ShowPopup(UplayNotification.Type.Badge, bi.name);
            BubblesGame.BubblesInstance.SaveGame();
        }
    }
}
