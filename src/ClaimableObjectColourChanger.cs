/*
 * Blends the emission colour of a set of mesh renderers between an unclaimed and a claimed colour
 * as the claim state changes, with an optional flash toward a pulse colour, a line streak and a
 * scale bounce. Claim and Unclaim start HandleClaim or HandleUnclaim, which ramp a ratio over time
 * and push it through UpdateRatio. The m_Updating and m_Pulsing flags keep one animation coroutine
 * in charge, and each hands over to the next when it ends. UpdateRatio remembers its last ratio
 * and curve so refetches and inspector edits can reapply them. OnEnable must run while booted
 * before any colour update, since it creates the property blocks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Discord;

// DEFINITION: When a claimable object's claim status, changes, it will move its linked game objects material colours between two defined colours
//			   Use pairs of Unclaimed and Claimed colours to have multiple material colours changed at a time
// USE: Attach to object you want to use to trigger the colour changes (usually a level marker)
// LINKS
// - Plug in game objects to m_Targets to have them updated with colour changes
// - Plug in game objects to m_TargetParents to have all of their children (with meshrenderers) updated with colour changes (also gives you a "-" option)
// - Plug in two colours to m_UnclaimedColour / m_ClaimedColour to set the colours to blend
// - Use multiple extra nodes for different colour schemes using the m_MultiColours collection (Unclaimed/Claimed pairs can be used in any combination in all fields)
public class ClaimableObjectColourChanger : ClaimableObject
{
    /// <summary>
    /// Length of a pulse in seconds; PulseRatio fades from 1 to 0 across it.
    /// </summary>
    private const float c_PulseTimeLength = 0.5f;

    #region Public Fields/Properties
    public     Color                                      m_UnclaimedColour           = Color.grey;
    public     Color                                      m_ClaimedColour             = Color.green;

    /// <summary>
    /// An extra colour scheme with its own colour pair, pulse colour and block, applied to the
    /// listed renderers plus every mesh renderer under m_TargetParents. When any node exists, only
    /// nodes are coloured and the top-level colour pair and m_Renderers go unused.
    /// </summary>
    [System.Serializable]
    public class ExtraColourNode
    {
        public Color										m_UnclaimedColour;
        public Color										m_ClaimedColour;
        /// <summary>
        /// Created in OnEnable and null until then, so UpdateRatio depends on OnEnable having run.
        /// </summary>
        [HideInInspector]
        public MaterialPropertyBlock						m_MaterialBlock;
        public Color										m_PulseLightColor			= Color.white;
        public List<MeshRenderer>							m_Targets					= new List<MeshRenderer>();
        public List<GameObject>								m_TargetParents				= new List<GameObject>();
        /// <summary>
        /// Rebuilt by FetchParentTargets from m_TargetParents without duplicates, and pruned of
        /// destroyed renderers in UpdateRatio.
        /// </summary>
        [System.NonSerialized]
        public List<MeshRenderer>							m_TargetChildren			= new List<MeshRenderer>();
    }
    public     List<ExtraColourNode>                      m_MultiColours              = new List<ExtraColourNode>();

    /// <summary>
    /// Pulse strength, falling linearly from 1 at TriggerPulse to 0 after c_PulseTimeLength; it is
    /// 0 while no pulse has started (start time 0). Example: a pulse at time 10.0 read at 10.25
    /// gives 1 - 0.25/0.5 = 0.5, and at 10.5 or later it gives 0.
    /// </summary>
    public     float                                      PulseRatio
    {
        get
        {
            if( m_PulseStartTime > 0.0f )
            {
                float pulseTime = Time.time - m_PulseStartTime;
                if( pulseTime < c_PulseTimeLength )
                {
                    return 1.0f - ( pulseTime / c_PulseTimeLength );
                }
            }
            return 0.0f;
        }
    }
    public     float                                      m_PulseLightWidth           = 1.0f;
    public     Color                                      m_PulseLightColor           = Color.white;

    public     bool                                       m_ConstantlyMoving          = false;

    public     Transform                                  m_PulseScaler               = null;
    public     GameObject                                 m_RootObject                = null;
    #endregion

    #region Private Fields/Properties

    /// <summary>
    /// Shader id of _EmissionColor, set in OnEnable; every block writes only this property.
    /// </summary>
    private     int                                       m_ColourId                                      = 0;
    private     MaterialPropertyBlock                     m_MaterialBlock                                 = null;
    /// <summary>
    /// Optional component found above or below m_RootObject that receives each block before it is
    /// applied.
    /// </summary>
    private     IMaterialBlockAdder                       m_BlockAdder                                    = null;

    /// <summary>
    /// True while HandleClaim or HandleUnclaim runs; it prevents starting another one and ends
    /// HandlePulse early.
    /// </summary>
    private     bool                                      m_Updating                                      = false;

    private     bool                                      m_Pulsing                                       = false;
    private     float                                     m_PulseStartTime                                = 0.0f;

    /// <summary>
    /// Last ratio and curve given to UpdateRatio, reapplied when renderers are refetched or
    /// inspector values change; a null curve means nothing has been applied yet.
    /// </summary>
    private     float                                     m_CurrentRatio                                  = -1.0f;
    private     AnimationCurve                            m_CurrentCurve                                  = null;

    /// <summary>
    /// Scale of m_PulseScaler at enable, the base that the pulse bounce multiplies.
    /// </summary>
    private     Vector3                                   m_PulseOriginalScale                            = VectorUtils.one3;

    /// <summary>
    /// Created lazily by UpdateRatio the first time the ratio exceeds 0.003 and MusicSync has a
    /// pulse material.
    /// </summary>
    private     GameObject                                m_PulseLineObject                               = null;
    private     LineRenderer                              m_PulseLine                                     = null;

    /// <summary>
    /// Every mesh renderer under m_RootObject, inactive ones included; used only when
    /// m_MultiColours is empty.
    /// </summary>
    private     List<MeshRenderer>                        m_Renderers                                     = null;
    #endregion

    /// <summary>
    /// Recollects renderers for the single-colour path and for each node, then reapplies the last
    /// colour so new renderers match. A renderer found under several of a node's parents is added
    /// once.
    /// </summary>
    private void FetchParentTargets()
    {
        // Ensure the list exists
        if( m_Renderers == null )
        {
            m_Renderers = new List<MeshRenderer>();
        }
        m_RootObject.GetComponentsInChildren<MeshRenderer>( true, m_Renderers );

        // Fetch the multi-renderers
        if( m_MultiColours != null && m_MultiColours.Count > 0 )
        {
            // Pooled scratch list, cleared before being returned to TempObjects.
            List<MeshRenderer> localRenderers = TempObjects.Get<List<MeshRenderer>>();
            for( int colourIdx = 0, colourLim = m_MultiColours.Count; colourIdx < colourLim; ++colourIdx )
            {
                ExtraColourNode    colourNode = m_MultiColours[ colourIdx ];

                colourNode.m_TargetChildren.Clear();
                for( int parentIdx = 0, parentLim = colourNode.m_TargetParents.Count; parentIdx < parentLim; ++parentIdx )
                {
                    if( colourNode.m_TargetParents[parentIdx] != null )
                    {
                        colourNode.m_TargetParents[ parentIdx ].GetComponentsInChildren<MeshRenderer>( true, localRenderers );
                        for( int localIdx = 0, localLim = localRenderers.Count; localIdx < localLim; ++localIdx )
                        {
                            if( !colourNode.m_TargetChildren.Contains( localRenderers[localIdx] ) )
                            {
                                colourNode.m_TargetChildren.Add( localRenderers[localIdx] );
                            }
                        }
                    }
                }
            }
            localRenderers.Clear();
            TempObjects.Release( localRenderers );
        }
        
        // Skipped before the first UpdateRatio, since there is no colour to reapply yet.
        if( m_CurrentCurve != null )
        {
            UpdateRatio( m_CurrentRatio, m_CurrentCurve );
        }
    }

    /// <summary>
    /// Reads scene overrides from parents: colours keyed ColourChanger_Claimed and
    /// ColourChanger_Unclaimed replace the inspector colours, and a MovableOverride decides
    /// m_ConstantlyMoving. It runs first in OnEnable so the constant-motion check sees the
    /// override.
    /// </summary>
    private void ApplyOverrides()
    {
        ComponentOverride overrider = GetComponentInParent<ComponentOverride>();
        if( overrider != null )
        {
            Color   overrideCol;
            if( overrider.GetOverrideColour( "ColourChanger_Claimed", out overrideCol ) )
            {
                m_ClaimedColour     = overrideCol;
            }
            if( overrider.GetOverrideColour( "ColourChanger_Unclaimed", out overrideCol ) )
            {
                m_UnclaimedColour   = overrideCol;
            }
        }

        MovableOverride move = GetComponentInParent<MovableOverride>();
        if( move != null )
        {
            m_ConstantlyMoving = ( move.m_MakeChildren == MovableOverride.Type.Movable );
        }
    }

    #region Main Functions
    /// <summary>
    /// Order matters: overrides, root, block, pulse scale and node blocks must all exist before
    /// FetchParentTargets, which may call UpdateRatio.
    /// </summary>
    void OnEnable()
    {
        if( BootLoader.Booted )
        {
            ApplyOverrides();

            // Fetch the root object for adding the line renderer into
            if( m_RootObject == null )
            {
                m_RootObject                = this.gameObject;
            }

            // Create the the materials and their block
            m_ColourId                      = Shader.PropertyToID( "_EmissionColor" );
            m_MaterialBlock                 = new MaterialPropertyBlock();
            // Searched first upward from the root, then downward.
            m_BlockAdder                    = ExtendedMonoBehaviour.GetInterfaceInParent<IMaterialBlockAdder>( m_RootObject.transform );
            if( m_BlockAdder == null )
            {
                m_BlockAdder                = ExtendedMonoBehaviour.GetInterfaceInChildren<IMaterialBlockAdder>( m_RootObject.transform );
            }

            // Update the pulse
            m_PulseOriginalScale            = VectorUtils.one3;
            // Captured so the bounce in UpdateRatio scales relative to this starting scale.
            if( m_PulseScaler )
            {
                m_PulseOriginalScale        = m_PulseScaler.localScale;
            }

            // Fill the multigroup material blocks
            if( m_MultiColours.Count > 0 )
            {
                for( int colourIdx = 0, colourLim = m_MultiColours.Count; colourIdx < colourLim; ++colourIdx )
                {
                    ExtraColourNode node = m_MultiColours[colourIdx];
                    node.m_MaterialBlock = new MaterialPropertyBlock();
                }
            }

            // Start movement detection if needed
            if( m_ConstantlyMoving )
            {
                // Reapplies the end-state colour whenever the object moves while no animation
                // runs.
                StartCoroutine( HandleConstantMotion() );
            }

            // Fetch the targets
            FetchParentTargets();

            // Wait and force set
            StartCoroutine( WaitAndInitiate() );
        }
    }

    /// <summary>
    /// Reapplies the last colour after inspector edits; skipped until OnEnable has created the
    /// block.
    /// </summary>
    void OnValidate()
    {
        if( m_CurrentCurve != null && m_MaterialBlock != null )
        {
            UpdateRatio( m_CurrentRatio, m_CurrentCurve );
        }
    }

    /// <summary>
    /// Waits one frame, then applies ratio 0 through the claim curve as the starting look.
    /// </summary>
    private IEnumerator WaitAndInitiate()
    {
        yield return null;

        UpdateRatio( 0.0f, m_ClaimAnimationCurve );
    }

    /// <summary>
    /// Refetches renderers and reapplies the current colour through FetchParentTargets.
    /// </summary>
    void MeshCombined()
    {
        // Fetch all meshrenderers that can be updatd
        FetchParentTargets();
    }

    /// <summary>
    /// Drops to ratio 0 and clears both flags before stopping coroutines; a coroutine stopped
    /// mid-run would otherwise leave its flag set and block later animations.
    /// </summary>
    void OnDisable()
    {
        if( BootLoader.Booted )
        {
            UpdateRatio( 0.0f, m_UnclaimAnimationCurve );
            m_Pulsing       = false;
            m_Updating      = false;
            StopAllCoroutines();
        }
    }
    #endregion

    #region Constant Behaviours
    /// <summary>
    /// Runs until stopped. On each frame with no pulse or claim animation, if the object has moved
    /// more than 0.02 units since the last reapply, it reapplies the end colour for the current
    /// claim state. prevPosition only updates on a reapply, so slow drift adds up until it crosses
    /// 0.02.
    /// </summary>
    private IEnumerator HandleConstantMotion()
    {
        // Cache starting values
        Vector3 prevPosition = transform.position;

        // If currently running a pulse then leave, also leave if updating and wait for change event

        bool running = true;
        while( running )
        {
            if( !m_Pulsing && !m_Updating )
            {
                if( ( prevPosition - transform.position ).magnitude > 0.02f )
                {
                    prevPosition      = transform.position;

                    if( this.IsClaimed )
                    {
                        UpdateRatio( 1.0f, m_ClaimAnimationCurve );
                    }
                    else
                    {
                        UpdateRatio( 0.0f, m_UnclaimAnimationCurve );
                    }
                }
            }


            yield return null;
        }
    }
    #endregion

    #region Pulse Behaviours
    /// <summary>
    /// Restarting the clock during a pulse extends it. If a claim animation is running, that
    /// coroutine starts HandlePulse when it ends, provided PulseRatio is still above 0.
    /// </summary>
    public void TriggerPulse()
    {
        // Update start variables
        m_PulseStartTime    = Time.time;

        if( !m_Updating && !m_Pulsing )
        {
            StartCoroutine( HandlePulse() );
        }
    }

    /// <summary>
    /// Reapplies the end colour each frame so the pulse blend and streak follow PulseRatio; it
    /// stops early if a claim animation starts, which then owns the colour.
    /// </summary>
    private IEnumerator HandlePulse()
    {
        // Flag as pulsing
        m_Pulsing = true;

        // If currently running a pulse then leave, also leave if updating and wait for change event
        while( this.PulseRatio > 0.0f && !m_Updating )
        {
            // Update based on any changes
            if( this.IsClaimed )
            {
                UpdateRatio( 1.0f, m_ClaimAnimationCurve );
            }
            else
            {
                UpdateRatio( 0.0f, m_UnclaimAnimationCurve );
            }

            yield return null;
        }

        // After effect is over switch back to default
        if( m_PulseLine )
        {
            // Hides the streak once the pulse ends.
            m_PulseLine.enabled = false;
        }

        // Release as pulsing
        m_Pulsing = false;
    }
    #endregion

#region Updating Colours

    /// <summary>
    /// Records the ratio and curve, creates the pulse line once, maps the ratio through the curve,
    /// blends colours, pushes blocks to renderers, then updates the pulse line and scale.
    /// </summary>
    private void UpdateRatio( float ratio, AnimationCurve animCurve )
    {
        m_CurrentRatio      = ratio;
        m_CurrentCurve      = animCurve;

        // Generate a pulse if needed
        if( ratio > 0.003f && m_PulseLineObject == null && MusicSync.Exists && MusicSync.Instance.m_LightPulseMaterial != null )
        {
            // Create the object
            m_PulseLineObject           = new GameObject( "ClaimLineRenderer" );
            // worldPositionStays false keeps the new object's local placement relative to the
            // root.
            m_PulseLineObject.transform.SetParent( m_RootObject.transform, false );
            m_PulseLine                 = m_PulseLineObject.AddComponent<LineRenderer>();
            m_PulseLine.material        = MusicSync.Instance.m_LightPulseMaterial;
            m_PulseLine.startWidth      = m_PulseLightWidth;
            m_PulseLine.endWidth        = m_PulseLightWidth;
            m_PulseLine.startColor      = m_PulseLightColor;
            m_PulseLine.endColor        = m_PulseLightColor;
            // Two points, one below and one above the object, set on each pulse update.
            m_PulseLine.positionCount   = 2;
        }
        
        // Update the colours
        float   scaledRatio = animCurve.Evaluate( ratio );
        // Node mode and single mode are exclusive: with any node present, only nodes are coloured.
        if( m_MultiColours != null && m_MultiColours.Count > 0 )
        {
            for( int groupIdx = 0, groupLim = m_MultiColours.Count; groupIdx < groupLim; ++groupIdx )
            {
                ExtraColourNode     group = m_MultiColours[groupIdx];
                Color           	col = Color.Lerp( group.m_UnclaimedColour, group.m_ClaimedColour, scaledRatio );
                col = Color.Lerp( col, group.m_PulseLightColor, this.PulseRatio );

                group.m_MaterialBlock.SetColor( m_ColourId, col );
                if( m_BlockAdder != null )
                {
                    m_BlockAdder.UpdateMaterial( group.m_MaterialBlock );
                }

                for( int targetIdx = 0, targetLim = group.m_Targets.Count; targetIdx < targetLim; ++targetIdx )
                {
                    if( group.m_Targets[ targetIdx ] != null )
                    {
                        group.m_Targets[ targetIdx ].SetPropertyBlock( group.m_MaterialBlock );
                    }
                }
                // Walks backward so removing a destroyed renderer does not skip the next entry;
                // null entries in m_Targets are only skipped, never removed.
                for( int targetIdx = group.m_TargetChildren.Count - 1; targetIdx >= 0; --targetIdx )
                {
                    if( group.m_TargetChildren[targetIdx] != null )
                    {
                        group.m_TargetChildren[ targetIdx ].SetPropertyBlock( group.m_MaterialBlock );
                    }
                    else
                    {
                        group.m_TargetChildren.RemoveAt( targetIdx );
                    }
                }
            }
        }
        else
        {
            // Blends twice: claim colour by the curve value, then toward the pulse colour. Example
            // with the default grey (0.5,0.5,0.5) and green (0,1,0): a scaled ratio of 0.5 gives
            // (0.25,0.75,0.25), and a PulseRatio of 0.5 toward white gives (0.625,0.875,0.625).
            Color    col		= Color.Lerp( m_UnclaimedColour, m_ClaimedColour, scaledRatio );
            col = Color.Lerp( col, m_PulseLightColor, this.PulseRatio );

            m_MaterialBlock.SetColor( m_ColourId, col );
            if( m_BlockAdder != null )
            {
                m_BlockAdder.UpdateMaterial( m_MaterialBlock );
            }

            int lim = m_Renderers.Count;
            // Walks backward for the same removal reason as the node children.
            for( int idx = lim - 1; idx >= 0; --idx )
            {
                MeshRenderer    renderer = m_Renderers[ idx ];
                if( renderer != null )
                {
                    renderer.SetPropertyBlock( m_MaterialBlock );
                }
                else
                {
                    m_Renderers.RemoveAt( idx );
                }
            }
        }

        // See if we even have a pulse object
        if( m_PulseLine != null )
        {
            // Update the pulse colour
            if( this.PulseRatio > 0.0f )
            {
                // Turn it on
                m_PulseLine.enabled         = true;

                // Update the light width
                Color	pulseCol	    = m_PulseLightColor;
                // ratioInv grows from 0 to 1 over the pulse and drives the streak length and the
                // bounce.
                float   ratioInv            = 1.0f - this.PulseRatio;
                pulseCol.a                  = this.PulseRatio * 0.25f;

                // The streak spans from 3 widths below to 6 widths above, scaled by ratioInv +
                // 0.05 so it has length at the start. Example: width 1 and PulseRatio 1 give
                // points 0.15 below and 0.3 above, line width 3 and alpha 0.25.
                Vector3     a               = transform.position - transform.up * m_PulseLightWidth * 3.0f * ( ratioInv + 0.05f );
                Vector3     b               = transform.position + transform.up * m_PulseLightWidth * 6.0f * ( ratioInv + 0.05f );

                m_PulseLine.startColor      = pulseCol;
                m_PulseLine.endColor        = pulseCol;
                m_PulseLine.SetPosition( 0, a );
                m_PulseLine.SetPosition( 1, b );

                m_PulseLine.startWidth      = m_PulseLightWidth * this.PulseRatio * 3.0f;
                m_PulseLine.endWidth        = m_PulseLightWidth * this.PulseRatio * 3.0f;

                // Scale the button
                if( m_PulseScaler )
                {
                    // The bounce rises fast, then eases back: min(10·inv, 1.1·(1-inv)) peaks near
                    // inv 0.099 at about 0.99 and is 0 at inv 1. Y grows by the full amount, x and
                    // z by a quarter; at inv 0.05 the increase is 0.5, so y scales 1.5× and x and
                    // z 1.125×.
                    float scaleIncrease     = Mathf.Min( ratioInv * 10.0f, ( 1.0f - ratioInv ) * 1.1f );
                    m_PulseScaler.localScale = new Vector3( m_PulseOriginalScale.x * ( 1.0f + scaleIncrease * 0.25f ), m_PulseOriginalScale.y * ( 1.0f + scaleIncrease ), m_PulseOriginalScale.z * ( 1.0f + scaleIncrease * 0.25f ) );
                }
            }
            else
            {
                m_PulseLine.enabled     = false;
            }
        }
    }
#endregion

    #region Player/Other Handling
    /// <summary>
    /// Bubble- or Player-tagged colliders claim non-permanently on entry and unclaim on exit.
    /// </summary>
    void OnTriggerEnter( Collider other )
    {
        if( other.CompareTag( "Bubble" ) || other.CompareTag( "Player" ) )
        {
            this.Claim( other.gameObject, false );
        }
    }

    void OnTriggerExit( Collider other )
    {
        if( other.CompareTag( "Bubble" ) || other.CompareTag( "Player" ) )
        {
            this.Unclaim( other.gameObject, false );
        }
    }

    /// <summary>
    /// When the base refuses, this returns false and changes nothing. Only a real state change
    /// starts HandleClaim; if an animation is already running, it checks IsClaimed when done and
    /// follows up.
    /// </summary>
    public override bool Claim( GameObject claimer, bool permanent )
    {
        bool wasClaimed = IsClaimed;
        if( !base.Claim( claimer, permanent ) )
        {
            return false;
        }
        if( IsClaimed != wasClaimed )
        {
            // If different states and we're not already doing something
            if( !m_Updating )
            {
                StartCoroutine( HandleClaim() );
            }
        }
        return true;
    }

    /// <summary>
    /// Works like Claim, except that a forced unclaim, or one on an inactive object, snaps to the
    /// unclaimed colour without animating and stops every coroutine, including a running pulse.
    /// </summary>
    public override bool Unclaim( GameObject claimer, bool force = false )
    {
        bool wasClaimed = IsClaimed;
        if( !base.Unclaim( claimer, force ) )
        {
            return false;
        }
        if( IsClaimed != wasClaimed )
        {
            // If forcing, or switching off the object then do nothing and set to end position
            if( force || ( !this.isActiveAndEnabled ) )
            {
                // Force none claim
                UpdateRatio( 0.0f, m_UnclaimAnimationCurve );
                m_Pulsing       = false;
                m_Updating      = false;
                StopAllCoroutines();
                // Constant-motion tracking was stopped along with the rest, so it is restarted;
                // coroutines can only start on an active object.
                if( m_ConstantlyMoving && this.isActiveAndEnabled )
                {
                    StartCoroutine( HandleConstantMotion() );
                }
            }
            // If different states and we're not already doing something
            else if( !m_Updating )
            {
                StartCoroutine( HandleUnclaim() );
            }
        }
        return true;
    }


    /// <summary>
    /// Ramps the ratio from 0 to 1 over m_ClaimAnimationTime, after an optional wait for the next
    /// quarter beat. Example: a time of 0.5 at 0.1 s per frame applies 0, 0.2, 0.4, 0.6 and 0.8,
    /// then exactly 1 after the loop.
    /// </summary>
    private IEnumerator HandleClaim()
    {
        m_Updating      = true;

        WaitForBeatQuantisation     waitfor = MusicSync.GetWaitForIfNeeded( BeatQuantisation.Quarter );
        if( waitfor != null )
        {
            yield return waitfor;
        }

        // Animate over time
        float timeVal = 0.0f;
        while( timeVal < m_ClaimAnimationTime )
        {
            UpdateRatio( timeVal / m_ClaimAnimationTime, m_ClaimAnimationCurve );
            timeVal += Time.deltaTime;

            yield return null;
        }
        UpdateRatio( 1.0f, m_ClaimAnimationCurve );

        m_Updating      = false;


        // The claim state may have flipped during the animation; if so, run the reverse, otherwise
        // run any pulse requested in the meantime.
        if( !IsClaimed )
        {
            // Switch over again if needed
            StartCoroutine( HandleUnclaim() );
        }
        else if( this.PulseRatio > 0.0f )
        {
            // Handle any pulse
            StartCoroutine( HandlePulse() );
        }
    }

    /// <summary>
    /// Mirrors HandleClaim: the ratio runs from 1 down toward 0 with the unclaim curve, ending
    /// exactly at 0.
    /// </summary>
    private IEnumerator HandleUnclaim()
    {
        m_Updating      = true;

        WaitForBeatQuantisation     waitfor = MusicSync.GetWaitForIfNeeded( BeatQuantisation.Quarter );
        if( waitfor != null )
        {
            yield return waitfor;
        }

        // Animate over time
        float timeVal = m_UnclaimAnimationTime;
        while( timeVal > 0.0f )
        {
            UpdateRatio( timeVal / m_UnclaimAnimationTime, m_UnclaimAnimationCurve );
            timeVal -= Time.deltaTime;

            yield return null;
        }
        UpdateRatio( 0.0f, m_UnclaimAnimationCurve );

        m_Updating      = false;

        if( IsClaimed )
        {
            // Switch back over again if needed
            StartCoroutine( HandleClaim() );
        }
        else if( this.PulseRatio > 0.0f )
        {
            // Handle any pulse
            StartCoroutine( HandlePulse() );
        }
    }
    #endregion
}
