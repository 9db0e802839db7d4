using System.Collections.Generic;
using UnityEngine;

using Discord;
using UbiServices;

/// \brief Parameters used by the Extras system.
///
/// Attach this Behaviour to any `GameObject` that has the `ExtraSwitch` components to change it's
/// default editor appearance which will let you edit mappings. Make sure to attach it to the __root__
/// of all `ExtraSwitch`s components.
public class ExtraParams : ExtendedMonoBehaviour
{
    /// \brief The `ExtraSwitch`'s registration name.
    public string m_RegName;

    /// \brief The category this extra falls under.
    public string m_Category;

    /// \brief Available club rewards.
    public List<string> m_ClubRewards = new List<string>();

    /// \brief Available DLCs.
    public List<uint> m_DLCs = new List<uint>();

    /// \brief Checks if the given extra is available to open by checking linked club rewards and DLCs.
    /// \return True if any linked entry is available. Also returns true if the given extra does not have
    /// any linked entry.
    public bool IsAvailable()
    {
        // An extra with no linked rewards or DLCs is always available; otherwise any one owned
        // entry is enough.
        int rewardsCount = m_ClubRewards.Count;
        int dlcCount = m_DLCs.Count;

        if (rewardsCount + dlcCount == 0)
        {
            return true;
        }

        for (int i = 0; i < rewardsCount; ++i)
        {
            if (ClubRewards.Instance.HasReward(m_ClubRewards[i]))
            {
                return true;
            }
        }

        for (int i = 0; i < dlcCount; ++i)
        {
            if (UPlay.Instance.IsOwned(m_DLCs[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// \brief Opens the DLC or Club rewards website pages.
    /// Call this if not available to unlock the item.
    public void OpenLockedDeeplink()
    {
        // Does nothing when already available. If any DLC is linked the shop is opened, even when
        // club rewards are linked too.
        if (!IsAvailable())
        {
            if (m_DLCs.Count > 0)
            {
                UPlay.ShowUplayOverlay(UPLAY_OVERLAY_Section.UPLAY_OverlaySection_Shop);
            }
            else
            {
                UPlay.ShowUplayOverlay(UPLAY_OVERLAY_Section.UPLAY_OverlaySection_Rewards);
            }
        }
    }
}
