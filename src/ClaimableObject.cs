/*
 * Keeps a set of GameObjects that currently claim this component. Claim adds an owner and signals
 * m_Claimed when the first one arrives; Unclaim removes an owner and signals m_Unclaimed once the
 * last one leaves. Disabling the component drops every owner.
 */
using UnityEngine;
using Discord;

//Item Claiming script
public class ClaimableObject : ExtendedMonoBehaviour
{
    #region Public Fields

    public string m_TypeName;

    public bool m_OnlyClaimedWhenPermanent;
    public float m_ClaimAnimationTime = 0.5f;
    public AnimationCurve m_ClaimAnimationCurve = new AnimationCurve(new Keyframe(0,0),new Keyframe(1,1));
    public float m_UnclaimAnimationTime = 0.25f;
    public AnimationCurve m_UnclaimAnimationCurve = new AnimationCurve(new Keyframe(0,0),new Keyframe(1,1));
    #endregion

    #region Protected Fields

    protected System.Collections.Generic.HashSet<GameObject> m_Owners = new System.Collections.Generic.HashSet<GameObject>();
    protected bool m_CanBeClaimed = true;

    protected GameEvent m_Unclaimed = new GameEvent();
    protected GameEvent m_Claimed = new GameEvent();

    #endregion

    #region Properties

    public bool IsClaimed { get { return m_Owners.Count > 0; } }

    #endregion

    #region Public Methods

    public bool CanBeClaimed(bool permanent)
    {
        // A claim is refused while the component is inactive or disabled, and non-permanent claims
        // are refused when m_OnlyClaimedWhenPermanent is set.
        return isActiveAndEnabled && (!m_OnlyClaimedWhenPermanent || permanent);
    }

    void Signal()
    {
        m_Claimed.Signal();
    }

    public virtual bool Claim(GameObject claimer, bool permanent)
    {
        if(CanBeClaimed(permanent))
        {
            if(!m_Owners.Contains(claimer))
            {
                // The signal fires before Add, so listeners still see IsClaimed as false. A
                // claimer that already owns it gets false and fires nothing.
                if(!IsClaimed) Signal();
                m_Owners.Add(claimer);
                return true;
            }
        }

        return false;
    }

    public virtual bool Unclaim(GameObject claimer, bool force = false)
    {
        if(m_Owners.Contains(claimer))
        {
            m_Owners.Remove(claimer);

            // m_Unclaimed fires only when the set becomes empty; the force argument plays no part
            // here.
            if(!IsClaimed) m_Unclaimed.Signal();
            return true;
        }

        return false;
    }

    #endregion

    #region Private Methods

    void OnDisable()
    {
        // Clears the owners without signalling m_Unclaimed.
        m_Owners.Clear();
    }

    #endregion
}
