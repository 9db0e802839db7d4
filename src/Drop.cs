/*
 * Charge that drops the avatar. Starting refuses while exiting, can force a chase-style camera
 * focus every frame, and ends any attract on a child Absorb before the base charge starts; the
 * Dropping flag then follows the base result. Stopping ends the forcing coroutine, restores the
 * saved focus settings, swaps particles, and raises the "Drop" event only when the base stop
 * succeeds.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class Drop : Charge
{
    private DropParticle m_DropParticle;
    public bool m_IsChaseStyle;
    public float m_chaseRadius = 8.8f;
    private GameEvent m_DropStart = new GameEvent();
    private GameEvent m_DropStop = new GameEvent();
    // The focus settings the chase style replaced, put back when the charge stops.
    private CameraFocus m_ChasedFocus;
    private bool m_PrevChaseStyle;
    private float m_PrevRadius;

	void OnEnable()
	{
        CheckForOrAddComponent<SoundObject>(this.gameObject);
		base.OnEnable();
	}
	IEnumerator ForceChaseStyle()
	{
		bool running = true;
		// Reapplies chase style every frame until StopCharging stops all coroutines and puts the
		// saved focus settings back.
		while (running)
		{
			if (m_Avatar != null)
			{
				m_Avatar.Focus.m_chaseStyle = true;
				m_Avatar.Focus.m_radius = m_chaseRadius;
			}
			yield return null;
		}
		yield return null;
	}

    protected override bool StartCharging()
    {
        if (m_Avatar.State.Check(AvatarStateFlag.Exiting | AvatarStateFlag.StartExit))
        {
            return false;
        }

        if (m_IsChaseStyle)
        {
            // Saves the settings only when none are held, so a repeated start keeps the values
            // from before chase style rather than the forced ones.
            if (m_ChasedFocus == null && m_Avatar.Focus != null)
            {
                m_ChasedFocus = m_Avatar.Focus;
                m_PrevChaseStyle = m_ChasedFocus.m_chaseStyle;
                m_PrevRadius = m_ChasedFocus.m_radius;
            }
            StartCoroutine(ForceChaseStyle());
        }

        //force absorb to stop. setting absorbBlocking to false probably won't work.
        Absorb absorb = GetComponentInChildren<Absorb>();
        // Ends the attract first; Absorb in turn will not start while Dropping is set.
        if (absorb != null)
        {
            absorb.StopCharging();
        }

        bool started = base.StartCharging();
        m_Avatar.State.Set(AvatarStateFlag.Dropping, started);

        if (started)
        {
            m_DropStart.Signal();
            if (m_DropParticle == null)
            {
                //START AFX
                m_DropParticle = BranchRootMarker.GetComponentFromBranchRoot<DropParticle>(this.transform);
            }

            if (m_DropParticle != null)
            {
                m_DropParticle.StartEmitting();
            }
       }
        return started;
    }

    public override bool StopCharging()
    {
        // Stops the coroutine before restoring, otherwise its next frame would write chase style
        // back over the restored settings.
        StopAllCoroutines();
        if (m_ChasedFocus != null)
        {
            m_ChasedFocus.m_chaseStyle = m_PrevChaseStyle;
            m_ChasedFocus.m_radius = m_PrevRadius;
            m_ChasedFocus = null;
        }

        if (m_DropParticle != null)
        {
            m_DropParticle.StopEmitting();
        }

        bool stopped = base.StopCharging();

        m_DropStop.Signal();
        if (m_Avatar != null)
        {
            if (stopped)
            {
                EventManager.Invoke("Drop", m_Avatar.gameObject);
            }

            // When the base stop fails the flag stays set, matching the charge still being held.
            m_Avatar.State.Set(AvatarStateFlag.Dropping, !stopped);

        }
        
        return stopped;
    }
}
