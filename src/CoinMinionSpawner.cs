/*
 * Shows a set of fake bubble objects while the player is inside this object's trigger and hides
 * them after the player leaves, until a linked ObjectEnableSwitch fires and marks the spawner
 * popped. m_ExpectingHidden records where the player is, m_Hidden records what the last finished
 * animation left, and m_Animating stops the trigger handlers from starting a second animation. At
 * the end of each show or hide the two flags are compared, and the opposite animation is chained
 * if they differ. Each show waits for SyncController.CurrentHalf to change before it begins, and
 * each enabled instance is registered under its position in the static s_AllMinionSpawners grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0168
#pragma warning disable 0219 

public class CoinMinionSpawner : MusicSyncMonoBehaviour
{
    public GameObject[] m_FakeBubbles;
    
    public Animator m_Animator;
    
    /// <summary>
    /// With the default timings a show plays keys 0 to 0.5 (from -1 up to 0.08) and a hide plays
    /// 0.5 to 1 (back to -1); m_PopUpTime and m_EndTime select those ranges.
    /// </summary>
    public AnimationCurve m_PopAnimation = new AnimationCurve(new Keyframe(0, -1), new Keyframe(0.5f, 0.08f), new Keyframe(1, -1));
    
    public float m_PopUpTime = 0.5f;
    
    public float m_EndTime = 1.0f;
    
    /// <summary>
    /// Checked only inside the hide loop, which stops once m_AnimTime reaches m_EndTime, so with
    /// the defaults (3 against 1) only a frame longer than two seconds can reach it.
    /// </summary>
    public float m_ShowCheckTime = 3.0f;

    public ObjectEnableSwitch m_Switcher;
    
    public float m_MinExcitement = 0.1f;
    public float m_MaxExcitement = 1.0f;
    
    private SphereCollider m_Collider;
    
    private bool m_ExpectingHidden = true;
    
    private bool m_Hidden = true;
    
    private bool m_Animating = false;
    private bool m_Popped = false;
    public bool Popped  { get { return m_Popped; } }

    private float m_AnimTime = 0.0f;
    
    private GameObject m_PlayerObject;
    
    /// <summary>
    /// Kept so OnDisable removes the entry under the same position it was added with, even if the
    /// object has moved since.
    /// </summary>
    private Vector3 m_AddedGridPosition = Discord.VectorUtils.zero3;

    protected Discord.GameEvent m_MinionAppears = new Discord.GameEvent();
    protected Discord.GameEvent m_MinionDisappears = new Discord.GameEvent();
    
    public static Discord.GridContainer<CoinMinionSpawner> s_AllMinionSpawners = new Discord.GridContainer<CoinMinionSpawner>();
    
	protected virtual void OnEnable()
	{
        if(Discord.BootLoader.Booted)
        {
		    if(m_Animator == null)
		        m_Animator = GetComponentInChildren<Animator>(true);
		    
            m_Collider = GetComponent<SphereCollider>();
            
            m_AddedGridPosition = transform.position;
            
            s_AllMinionSpawners.Add(m_AddedGridPosition, this);
            
            // Manually set the position if we don't have an animator to animate the position
            if(m_Animator == null)
                UpdatePosition(0f);
		 }
	}
    
    protected virtual void OnDisable()
    {
        if(Discord.BootLoader.Booted)
        {
            s_AllMinionSpawners.Remove(m_AddedGridPosition, this);
        }
    }
    
    void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            m_PlayerObject = other.gameObject;
            
            // Set before any animation starts, so a show or hide already running sees the change
            // when it finishes.
            m_ExpectingHidden = false;
            
            // A popped spawner never starts a show here; an animation already running chains to a
            // show on its own.
            if(!m_Animating && !m_Popped)
                StartCoroutine(DoShowAnimate());
            
            if(m_Animator != null)
                StartCoroutine(UpdateExcitement());
        }
    }
    
    static int s_ExcitementId = Animator.StringToHash("excitement");
    
    /// <summary>
    /// Excitement runs from m_MaxExcitement at the centre to m_MinExcitement at the trigger edge,
    /// and the edge distance uses the x scale only. For example, radius 5 at x scale 2 gives 10,
    /// and a player 4 away gives ratio 0.4 and excitement 1.0 + (0.1 - 1.0) * 0.4 = 0.64 with the
    /// defaults.
    /// </summary>
    IEnumerator UpdateExcitement()
    {
        // Get the distance as a percentage of the total trigger radius
        float maxDistance = m_Collider.radius * transform.lossyScale.x;
        
        // Ends once OnTriggerExit clears m_PlayerObject or the player object is destroyed.
        while(m_PlayerObject)
        {
            float distance = Vector3.Distance(m_PlayerObject.transform.position, transform.position);
            
            float ratio = Mathf.Clamp01(distance / maxDistance);
            
            float excitement = Mathf.Lerp(m_MaxExcitement, m_MinExcitement, ratio);
            
            if(m_Animator.isActiveAndEnabled)
            {
                m_Animator.SetFloat(s_ExcitementId, excitement);
                
                // Updates at random 0.1 to 0.2 second steps while the animator is active, and
                // polls every frame while it is not.
                yield return Discord.YieldUtils.Seconds(Random.Range(0.1f, 0.2f));
            }
            else
            {
                yield return null;
            }
        }
    }
    
    void OnTriggerExit(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            m_PlayerObject = null;
            
            m_ExpectingHidden = true;
            
            // If a show is running, it sees the changed flag at its end and chains the hide.
            if(!m_Animating)
                StartCoroutine(DoHideAnimate());
        }
    }
    
    private void EnableFakeBubbles(bool enable)
    {
        if(m_FakeBubbles != null)
        {
            int lim = m_FakeBubbles.Length;
            for(int i = 0; i < lim; i++)
            {
                m_FakeBubbles[i].SetActive(enable);
            }
        }
    }
    
    protected virtual void Start()
    {
        if(Discord.BootLoader.Booted)
        {
            EnableFakeBubbles(true);
            
            // The look-at components stay off until a show starts.
            this.DisableComponentsInChildren<BubbleLookAt>();
            
            if(m_Switcher == null)
                m_Switcher = GetComponentInChildren<ObjectEnableSwitch>();
            
            // OnPopped runs each time the switcher fires onSwitch.
            if(m_Switcher != null)
                m_Switcher.onSwitch += OnPopped;
        }
    }
    
    protected virtual void OnPopped()
    {
        m_Popped = true;
        
        // Stops any show, hide or excitement coroutine at once, leaving the bubbles where they
        // are.
        StopAllCoroutines();
    }
    
    void UpdatePosition(float timePos)
    {
        if(m_FakeBubbles != null)
        {
            // Only the y of each bubble's local position is set; x and z are kept.
            float yPos = m_PopAnimation.Evaluate(timePos);
            
            int lim = m_FakeBubbles.Length;
            for(int i = 0; i < lim; i++)
            {
                
                Vector3 locPos = m_FakeBubbles[i].transform.localPosition;
                locPos.y = yPos;
                m_FakeBubbles[i].transform.localPosition = locPos;
            }
        }
    }
    
    private void SignalAppearance()
    {
        m_MinionAppears.Signal();
    }
    
    IEnumerator DoShowAnimate()
    {
        // A show chained after popping only turns off the look-at components and stops the other
        // coroutines.
        if(m_Popped)
        {
            this.DisableComponentsInChildren<BubbleLookAt>();
            StopAllCoroutines();
            yield break;
        }

        // Waits until SyncController.CurrentHalf changes, so the show begins on that change;
        // m_Animating is still false during this wait.
        int currHalf = SyncController.CurrentHalf;
        while(SyncController.CurrentHalf == currHalf)
            yield return null;
        
        m_Animating = true;
        
        m_AnimTime = 0.01f;
        
        SignalAppearance();
        
        EnableFakeBubbles(true);
        this.EnableComponentsInChildren<BubbleLookAt>();
        
        // Only lerp the position if we don't have an animation
        if(m_Animator == null)
        {
            while(m_AnimTime < m_PopUpTime)
            {
                UpdatePosition(m_AnimTime);
                
                m_AnimTime += Time.deltaTime;
                
                yield return null;
            }
            
            UpdatePosition(m_PopUpTime);
        }
        
        m_Hidden = false;
        
        // If the player left during the show, go straight into a hide with m_Animating still true.
        if(m_Hidden != m_ExpectingHidden)
        {
            StartCoroutine(DoHideAnimate());
        }
        else
        {
            m_Animating = false;
        }
    }
    
    IEnumerator DoHideAnimate()
    {
        m_Animating = true;
        
		// Starts from the end of the show's range, which is the curve's peak with the defaults.
		m_AnimTime = m_PopUpTime;
        
        m_MinionDisappears.Signal();
        
        if(m_Animator == null)
        {
            while(m_AnimTime < m_EndTime)
            {
                UpdatePosition(m_AnimTime);
            
                m_AnimTime += Time.deltaTime;

                // m_Hidden is still false from the last show here, so this passes only when the
                // player has come back inside.
                if(m_AnimTime >= m_ShowCheckTime && m_Hidden == m_ExpectingHidden)
                {
                    m_Hidden = true;
                    StartCoroutine(DoShowAnimate());
                    yield break;
                }
                
                yield return null;
            }
            
            UpdatePosition(m_EndTime);
        }
        
        this.DisableComponentsInChildren<BubbleLookAt>();
                
        m_Hidden = true;
        
        // If the player came back during the hide, chain a show.
        if(m_Hidden != m_ExpectingHidden)
        {
            StartCoroutine(DoShowAnimate());
        }
        else
        {
            m_Animating = false;
        }
    }
}
