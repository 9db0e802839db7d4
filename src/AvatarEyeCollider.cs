/*
 * Turns strong physical hits on the eye into one of two game events, chosen by how close the
 * impulse is to vertical. Each event can be delayed to the next beat. Only one sound can be
 * pending at a time: the m_AboutToPlay flag is set while the coroutine waits and cleared when it
 * signals or when the component is disabled.
 */
using UnityEngine;
using System.Collections;
using Discord;

// This component triggers events whenever the eye collides with something.
public class AvatarEyeCollider : MusicSyncMonoBehaviour
{
    public float _minCollisionImpulse = 1500;

    private Avatar m_Avatar = null;
    /// <summary>
    /// Set while HandleSoundOnBeat is waiting, so further hits and trigger calls are ignored until
    /// the pending event fires.
    /// </summary>
    private bool m_AboutToPlay = false;

    private GameEvent m_OnCollisionVertical = new GameEvent();
    private GameEvent m_OnCollisionHorizontal = new GameEvent();

    public float m_VerticalAngleLimit = 45;     // if angle is less than this compared to vertical, the generator will fire the corresponding vertical game event

    public BeatQuantisation m_BeatQuantisation = BeatQuantisation.Quarter;

	void Awake()
	{
        m_Avatar = GetComponentInParent<Avatar>();
	}

    void OnDisable()
    {
        // Cleared so that a beat wait cut short while disabled cannot block collisions afterwards.
        m_AboutToPlay = false;
    }

    public void TriggerVerticalCollision()
    {
        if (!m_AboutToPlay)
            StartCoroutine(HandleSoundOnBeat(m_OnCollisionVertical));
    }

    public void TriggerHorizontalCollision()
    {
        if (!m_AboutToPlay)
            StartCoroutine(HandleSoundOnBeat(m_OnCollisionHorizontal));
    }

    void OnCollisionEnter(Collision other)
    {
        // Bubble hits never trigger anything, whatever their impulse.
        if (!other.gameObject.CompareTag("Bubble"))
        {
            float magnitude = other.impulse.magnitude;
            if (!m_AboutToPlay && magnitude > _minCollisionImpulse)
            {
                if (m_Avatar != null)
                {
                    // Control of the avatar is disabled only for hits that actually trigger a
                    // sound.
                    m_Avatar.DisableControl(0f);
                }

                Vector3 collisionNormal = VectorUtils.SafeNormalize(other.impulse);
                float verticalDot = Vector3.Dot(collisionNormal, VectorUtils.up3);
                // Using the absolute dot product treats up and down alike, so the angle lies
                // between 0 and 90 degrees. An impulse straight up gives a dot of 1 and 0 degrees,
                // so it is vertical. A dot of 0.5 gives 60 degrees, which is above 45, so it is
                // horizontal.
                float verticalAngle = Mathf.Rad2Deg * Mathf.Acos(Mathf.Clamp(Mathf.Abs(verticalDot), -1, 1));

                if (verticalAngle > m_VerticalAngleLimit)
                    TriggerHorizontalCollision();
                else
                    TriggerVerticalCollision();

            }

        }
    }

    IEnumerator HandleSoundOnBeat(GameEvent gameEvent)
    {
        m_AboutToPlay = true;

        // A null result means no wait is needed, and the event is signalled on the same frame.
        WaitForBeatQuantisation waitfor = MusicSync.GetWaitForIfNeeded(m_BeatQuantisation);
        if (waitfor != null)
        {
            yield return waitfor;
        }
        gameEvent.Signal();

        m_AboutToPlay = false;
    }
}
