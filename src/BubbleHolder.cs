/*
 * Pulls a held Bubble's rigidbody toward this object's position on each physics step and keeps it
 * there, optionally matching this object's rotation. Hold with a bubble disables the Bubble
 * component, caches its Rigidbody and starts KeepPosition. Hold with null signals release,
 * re-enables the bubble and clears both references, which ends the loop. OnEnable and OnDisable
 * restart or stop that loop and toggle the body's kinematic state.
 */
using UnityEngine;
using System.Collections;
using Discord;

public class BubbleHolder : MonoBehaviour
{
  public float      m_LerpSpeed     = 10f;

  /// <summary>
  /// When set, the body is kinematic for the whole hold and made non-kinematic on release; when
  /// clear, it is only made kinematic while this component is disabled.
  /// </summary>
  public bool m_KeepKinematic;
  public bool m_ApplyRotation;
  public bool m_ReparentBody;

  /// <summary>
  /// Event for when something is first placed inside.
  /// </summary>
  protected GameEvent m_HoldStart = new GameEvent();

  /// <summary>
  /// Event for when something has finished placing inside.
  /// </summary>
  protected GameEvent m_HoldFinished = new GameEvent();

  /// <summary>
  /// Event for when something is removed.
  /// </summary>
  protected GameEvent m_Released = new GameEvent();


  private Bubble m_HeldBubble;
  private Rigidbody m_HeldBody;

  public Bubble HeldBubble { get { return m_HeldBubble; } }

  private void OnEnable()
  {
    if (m_HeldBubble)
    {
      if (!m_KeepKinematic)
      {
        m_HeldBody.isKinematic = false;
      }

      StartCoroutine(KeepPosition());
    }
  }
  
  private void OnDisable()
  {
    // This stops every coroutine on this component, not only KeepPosition.
    StopAllCoroutines();
    if( m_HeldBody && !m_KeepKinematic )
    {
      m_HeldBody.isKinematic = true;
    }
  }

  public void Hold(Bubble bubble)
  {
    if( bubble != null )
    {
      m_HeldBubble = bubble;
      m_HeldBody   = m_HeldBubble.GetComponent<Rigidbody>();
      m_HeldBubble.enabled = false;
      if( m_KeepKinematic )
      {
        m_HeldBody.isKinematic = true;
      }

      StartCoroutine(KeepPosition());
    }
    else if(m_HeldBubble)
    {
      m_Released.Signal();
      if( m_KeepKinematic )
      {
        m_HeldBody.isKinematic = false;
      }
      m_HeldBubble.enabled = true;
      // Clearing m_HeldBody makes the KeepPosition loop condition false, so that coroutine ends on
      // its next step.
      m_HeldBubble = null;
      m_HeldBody   = null;
    }
  }

  protected virtual void HoldStart(Rigidbody body)
  {
    m_HoldStart.Signal();
  }

  protected virtual void HoldFinished(Rigidbody body)
  {
    m_HoldFinished.Signal();
  }

  /// <summary>
  /// Each fixed step moves the body by Time.fixedDeltaTime * m_LerpSpeed of the remaining gap. For
  /// example, 0.02 * 10 = 0.2 closes 20% per step. This continues until the squared distance drops
  /// below 0.001 (about 0.03 units), and then HoldFinished fires once.
  /// </summary>
  IEnumerator KeepPosition()
  {
    HoldStart(m_HeldBody);

    bool holdFinishedSignaled = false;

    while (m_HeldBody)
    {
      float distSq = VectorUtils.DistanceSq(m_HeldBody.position, transform.position);
      if( distSq < 0.001f )
      {
        if (!holdFinishedSignaled)
        {
          holdFinishedSignaled = true;
          HoldFinished(m_HeldBody);
        }
      }
      else
      {
        m_HeldBody.MovePosition(Vector3.Lerp(m_HeldBody.position, transform.position, Time.fixedDeltaTime * m_LerpSpeed));
      }

      if( m_ApplyRotation )
      {
        m_HeldBody.rotation = transform.rotation;
      }

      yield return YieldUtils.FixedUpdate;
    }
  }
}
