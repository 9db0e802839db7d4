using UnityEngine;

public class ClaimableHolder : BubbleHolder {
    public float m_RadiusOnHold = 0.1f;

    protected override void HoldStart( Rigidbody body )
    {
        // Do standard behaviour
        base.HoldStart( body );

        // Update mutable collider of held object to correct size
        MusicPulseResponder musicPulse = body.GetComponentInChildren<MusicPulseResponder>();
        if( musicPulse )
        {
            SphereCollider mutableCollider = musicPulse.GetComponent<SphereCollider>();
            if( mutableCollider )
            {
                mutableCollider.radius = m_RadiusOnHold;
            }
        }
    }
}
