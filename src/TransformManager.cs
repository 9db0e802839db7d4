/*
 * Chooses and spawns the player's current form as a child instance. m_Transforms lists the
 * unlocked form prefabs, and m_SelectedTransform indexes the chosen one. Mapped buttons and the
 * scroll axis pick a form through TransformIntoForm, and ForceTransform can override that choice
 * for a time or permanently. Each Update works out the preferred prefab, with a forced form ahead
 * of the selected one. ActivateTransform then replaces the spawned instance only when that prefab
 * changes, updating the avatar, the DNA transform context and the up or down transform events.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Discord;

public class TransformManager : PlayerSpecificMonoBehaviour
{
    private InputMap m_Input;
    private InputAxis m_Scroll;

    /// <summary>
    /// Prefab that a timed force falls back to when it expires; it is set only by a force with a
    /// negative time.
    /// </summary>
    [System.NonSerialized]
    private GameObject m_PermanentTransform;    
    public GameObject m_ActiveObject;
    private GameObject m_CurrentActivePrefab;
    private GameObject m_ForcedPrefab;
    /// <summary>
    /// Time.time at which the current timed force ends; zero means no expiry is pending.
    /// </summary>
    private float m_ForceExpiry;
    /// <summary>
    /// Length of the last timed force, reused to push the expiry back while waiting to reach the
    /// ground.
    /// </summary>
    private float m_ForceExpiryDuration;
    private bool m_OnlyRestoreOnGround = false;

    public Avatar m_Avatar;
    public List<GameObject> m_Transforms;
    /// <summary>
    /// Index into m_Transforms; -1 means no form is selected.
    /// </summary>
    private int m_SelectedTransform;

    public LayerMask m_StemsLayerMask;

    GameEvent m_TransformUp = new GameEvent();
    GameEvent m_TransformDown = new GameEvent();

    public GameObject ActiveTransformPrefab
    {
        get
        {
            return m_CurrentActivePrefab;
        }
    }

    public GameObject ActiveObject
    {
        get
        {
            return m_ActiveObject;
        }
    }

    public float m_StemActivationRadius = 1.0f;

    /// <summary>
    /// Pairs a form prefab with an input name. The button is looked up by name in MapInputs at run
    /// time and is not serialized.
    /// </summary>
    [System.Serializable]
    public class InputTransformMap
    {
        public GameObject m_Transform;
        public string m_InputName = string.Empty;

        [System.NonSerialized]
        public InputButton m_Button;
    }

    /// <summary>
    /// The order of this list is also the order used when cycling forms with the scroll axis.
    /// </summary>
    public List<InputTransformMap> m_InputMappedTransforms = new List<InputTransformMap>();

    private void Start()
    {
        m_Avatar = GetComponent<Avatar>();
        MapInputs();
    }

    /// <summary>
    /// m_Transforms holds only unlocked forms. Locking a form re-derives m_SelectedTransform so the
    /// index stays valid and keeps the selected form, even while a forced form is showing. If the
    /// selected form itself was locked, the index falls back to 0, or to -1 (no form) when no form
    /// is left unlocked.
    /// </summary>
    public void SetTransformLocked (GameObject transformObject, bool locked)
    {
        // Captured before the list changes so the previously selected form can be found again
        // afterwards.
        GameObject selectedPrefab = m_Transforms.ElementAtOrDefault(m_SelectedTransform);
        if (!locked)
        {
            if (IsLocked(transformObject))
            {
                // Unlocking a form that is already unlocked adds nothing, so this path never
                // duplicates an entry.
                m_Transforms.Add(transformObject);
            }
        }
        else if (m_Transforms.Remove(transformObject))
        {
            if (selectedPrefab == transformObject)
            {
                m_SelectedTransform = m_Transforms.Count > 0 ? 0 : -1;
            }
            else
            {
                // FindIndex gives -1 when no form was selected. Update treats -1 as no selected
                // form.
                m_SelectedTransform = m_Transforms.FindIndex(x => x == selectedPrefab);
            }
        }
    }

    public bool IsLocked(GameObject newForm)
    {        
        // A form counts as unlocked exactly when it is present in m_Transforms.
        return m_Transforms.Find(x => (x == newForm)) == null;
    }

    public void TransformIntoForm(GameObject newForm)
    {
        // Unlocks the form first so the index lookup finds it. A forced form still takes
        // precedence over this selection in Update.
        SetTransformLocked(newForm, false);
        m_SelectedTransform = m_Transforms.FindIndex(x => x == newForm);
    }

    void MapInputs()
    {
        // Update calls MapInputs again each frame for as long as m_Input remains null.
        ConnectReference(ref m_Input);

        foreach (var mapping in m_InputMappedTransforms)
        {
            mapping.m_Button = m_Input.GetInput<InputButton>(mapping.m_InputName);
        }

        m_Scroll = m_Input.GetInput<InputAxis>("Scroll");
    }

    private void Update()
    {
        // While paused, input handling, force expiry and form activation are all skipped.
        if (PauseManager.IsGamePaused)
        {
            return;
        }

        if (m_Input == null)
        {
            MapInputs();
            return;
        }

        int numMappings = m_InputMappedTransforms.Count;
        for (int i = 0; i < numMappings; ++i )
        {
            var transformMapping = m_InputMappedTransforms[i];

            // Only the first mapping whose button was just pressed and whose form is unlocked
            // takes effect this frame.
            if (transformMapping.m_Button != null && transformMapping.m_Button.WasJustPressed && !IsLocked(transformMapping.m_Transform))
            {
                TransformIntoForm(transformMapping.m_Transform);
                break;
            }
        }

        
        // check input for transformations        
        if (m_Scroll != null && m_Scroll.Value != 0)
        {
            int scrollDir = m_Scroll.Value > 0 ? 1 : -1;

            // If the active form has no mapping, the search starts just outside the list. The
            // first step then lands on index 0 when scrolling up, or on the last index when
            // scrolling down.
            int currentTransformIndex = scrollDir > 0 ? -1 : numMappings;
            for ( int i = 0; i < numMappings; ++i )
            {
                var mapping = m_InputMappedTransforms[i];
                // Matches against the active prefab, which may be a forced form rather than the
                // selected one.
                if ( mapping.m_Transform == m_CurrentActivePrefab )
                {
                    currentTransformIndex = i;
                    break;
                }
            }

            for ( int i = 0; i < numMappings; ++i )
            {
                // Candidates lie 1, 2, and so on mappings away in the scroll direction, wrapped by
                // CycleFence. For example, with 4 mappings, current index 3 and scrolling up, the
                // sums 4, 5, 6 and 7 give 0, 1, 2, then 3.
                var testIndex = MathUtils.CycleFence(i * scrollDir + currentTransformIndex + scrollDir, 0, numMappings);

                // A candidate equal to the current index comes up only on the final step, and it
                // is skipped.
                if ( testIndex == currentTransformIndex )
                {
                    continue;
                }

                var mapping = m_InputMappedTransforms[testIndex];
                if ( IsLocked(mapping.m_Transform) )
                {
                    continue;
                }

                TransformIntoForm(mapping.m_Transform);

                break;
            }
        }
        
        // A timed force has run out. It is replaced by the permanent form, unless it must wait for
        // ground contact, in which case the expiry is pushed back by another full duration and
        // checked again then.
        if ( m_ForceExpiry > 0 && Time.time > m_ForceExpiry )
        {
            if ( !m_OnlyRestoreOnGround || m_Avatar.State.Check(AvatarStateFlag.OnGround) )
            {
                // If m_PermanentTransform is null, the forced slot clears and the selected form
                // shows again.
                m_ForcedPrefab = m_PermanentTransform;
                m_ForceExpiry = 0;
            }
            else            
            {
                m_ForceExpiry = Time.time + m_ForceExpiryDuration;
            }
        }
        
        // Priority order is the forced form, then the selected form, then null, which makes
        // ActivateTransform remove the current instance.
        GameObject preferredExternalPrefab = null;
        if (m_SelectedTransform != -1)
        {
            preferredExternalPrefab = m_Transforms[m_SelectedTransform];
        }

        if (m_ForcedPrefab)
        {
            preferredExternalPrefab = m_ForcedPrefab;
        }     

        ActivateTransform(preferredExternalPrefab);
    }


    public GameObject ForcedTransform()
    {
        return m_ForcedPrefab;
    }

    /// <summary>
    /// A negative time makes the force permanent with no expiry, and also makes it the fallback for
    /// later timed forces. A time of zero or more expires that many seconds from now.
    /// </summary>
    public void ForceTransform(GameObject prefab, float time, bool onlyRestoreOnGround = false)
    {
        m_OnlyRestoreOnGround = onlyRestoreOnGround;
        m_ForcedPrefab = prefab;
        m_ForceExpiryDuration = time;
        if ( time >= 0 )
        {
            m_ForceExpiry = Time.time + time;
        }
        else
        {
            m_ForceExpiry = 0;
            m_PermanentTransform = prefab;
        }
    }

    void ActivateTransform(GameObject prefab)
    {
        // Returns early only when an instance exists and the prefab is unchanged, so an instance
        // destroyed elsewhere is spawned again.
        if (m_ActiveObject && prefab == m_CurrentActivePrefab)
        {
            return;
        }

        // The outgoing form's hierarchy level and audio flag are read before it is destroyed, for
        // comparison with the incoming form.
        int prevHierarchy = -1, postHierarchy = -1;
        bool playAudioCue = false;
        if (m_Avatar.ActiveTransform != null)
        {
            prevHierarchy = m_Avatar.ActiveTransform.m_TransformHierarchy;
            playAudioCue = m_Avatar.ActiveTransform.m_Audio;
        }

        if (m_ActiveObject)
        {
            // Detached first because Destroy takes effect later in the frame, so the old instance
            // stops being a child of this object straight away.
            m_ActiveObject.transform.SetParent(null);
            Destroy(m_ActiveObject);
            m_ActiveObject = null;            
        }

        if (prefab != null)
        {
            // Adds a status named "Used" plus the prefab name, with eternal lifetime, each time
            // this form is spawned.
            Player.Data.AddStatus("Used"+prefab.name, PlayerData.StatusLifetime.Eternity);

            // The new instance is spawned at this object's position and rotation, then parented to
            // it.
            m_ActiveObject = Instantiate(prefab,this.transform.position,this.transform.rotation);
            m_ActiveObject.transform.SetParent(this.transform);
        }

        var oldFormName = (m_CurrentActivePrefab == null) ? "null" : m_CurrentActivePrefab.name;
        var newFormName = (prefab == null) ? "null" : prefab.name;

        if (DNA.Exists)
        {            
            // Switches the transform context from the old form name to the new one, with "null"
            // standing for no form.
            DNA.Instance.StopContext("transform", oldFormName, s_VerbosePopulation);
            DNA.Instance.StartContext("transform", newFormName, s_VerbosePopulation);
        }

        m_CurrentActivePrefab = prefab;

        m_Avatar.ResetChildObjects();
        if (m_ActiveObject)
        {
            Player.AssignGameObject(m_ActiveObject);

            m_Avatar.ActiveTransform = m_ActiveObject.GetComponent<TransformDefinition>();
        }
        else
        {
            m_Avatar.ActiveTransform = null;
        }

        if (m_Avatar.ActiveTransform != null)
        {
            postHierarchy = m_Avatar.ActiveTransform.m_TransformHierarchy;
        }
        // The cue plays only when both the outgoing and the incoming form have audio enabled.
        playAudioCue = playAudioCue && m_Avatar.ActiveTransform != null && m_Avatar.ActiveTransform.m_Audio;

        // Fires only when both forms have a hierarchy level and the level changed. For example, 1
        // to 2 signals up, 2 to 1 signals down, and equal levels signal nothing.
        if (prevHierarchy >= 0 && postHierarchy >= 0 && playAudioCue)
        {
            if (postHierarchy > prevHierarchy)
            {
                m_TransformUp.Signal();
            }
            else if (postHierarchy < prevHierarchy)
            {
                m_TransformDown.Signal();
            }
        }

        BubbleManager.ActivateExtraAttraction();
    }

    private static string s_VerbosePopulation = "VERBOSE";

    void OnDestroy()
    {        
        if (DNA.Exists)
        {
            // Ends the open transform context when this manager is destroyed.
            DNA.Instance.StopContext("transform", null, s_VerbosePopulation);
        }
    }
}
