/*
 * Shows a ring of transform forms while the Transform button is held and turns the stick's
 * direction into a form change. Update opens or closes the ring through UpdateOpen, which blocks
 * move and look input and builds one entry per item via UpdateItem. While the ring is open, Update
 * smooths the stick over ten frames and picks the unlocked item closest in angle. SetSelectedItem
 * sets each entry's Selected animator flag and asks the TransformManager to switch form.
 * TransformWithAnimation runs a coroutine that flashes the given forms while Update stands idle
 * and other input is filtered out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Discord;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Destroys the whole entry object. Nothing shown calls DisappearAnimationEvent, so it runs only
/// when invoked from outside, such as by an animation event.
/// </summary>
public class RadialEntryHandler : MonoBehaviour
{
    private void DisappearAnimationEvent()
    {
        Destroy(this.gameObject);
    }
}

[Serializable]
public class RadialMenuItem
{
    /// <summary>
    /// The form prefab this slot stands for. GetSelection matches it by reference against a form
    /// prefab, such as the TransformManager's active one.
    /// </summary>
    public GameObject m_Transform;
    /// <summary>
    /// The spawned entry, set by UpdateItem and cleared when the ring closes. Update skips items
    /// that have none.
    /// </summary>
    public GameObject Instance { get; set; }
    public bool IsOpen { get; set; }
    public bool IsLocked { get; set; }
    public Animator Animator { get; set; }
    public Sprite m_Icon;
    public Sprite m_LockedIcon;
}

public class RadialMenu : ExtendedMonoBehaviour
{
    public List<RadialMenuItem> m_Items = new List<RadialMenuItem>();
    public GameObject m_EntryPrefab;
    public float m_RotationSpeed = 10f;
    /// <summary>
    /// Minimum length of the smoothed stick vector before the direction picks an item. Below it,
    /// the active form stays selected.
    /// </summary>
    public float m_DeadInput = 0.5f;
    /// <summary>
    /// Angle in degrees of item 0. Item i sits at this offset plus i times 360/count, so 4 items
    /// with 90 land at 90, 180, 270 and 0.
    /// </summary>
    public float m_RotationOffset = 90f;
    public int m_AnimationFlashes = 4;
    public float m_AnimationLockedTime = 0.5f;
    public float m_AnimationUnlockedTime = 0.5f;
    public float m_AnimationExitTime = 0.5f;

    private int m_CurSelection = -1;
    private bool m_IsOpen = false;
    /// <summary>
    /// Cleared when the activation filter stops being active. It is set again only once that filter
    /// is back and the Transform button is not held, so a press carried across a filter change
    /// can't open the ring.
    /// </summary>
    private bool m_AllowOpen = true;

    private InputMap m_Input;
    private InputAxis2D m_MoveInput;
    private InputButton m_TransformInput;

    private TransformManager m_TransformManager;

    /// <summary>
    /// Ring buffer of the last ten stick values. The const size declared below can be used here
    /// because a C# const is fixed at compile time.
    /// </summary>
    private Vector3[] m_AverageInput = new Vector3[m_AverageInputSize];
    private const int m_AverageInputSize = 10;
    private int m_AverageInputPos = 0;
    private bool m_PlayingAnimation = false;

    /// <summary>
    /// The form that was active when the ring opened. SetSelectedItem falls back to it when index
    /// -1 is chosen with transformInto.
    /// </summary>
    GameObject m_InitialTransform;

    private TransformManager CurrentTransformManager
    {
        get
        {
            // While no manager exists, each access searches the scene again. A destroyed manager
            // compares equal to null in Unity, so it is looked up afresh.
            if (m_TransformManager == null)
            {
                m_TransformManager = GameObject.FindObjectOfType<TransformManager>();
            }
            return m_TransformManager;
        }
    }

	private void Awake()
    {
        // Input and the filter listener are hooked up only once booted. Update returns early until
        // then.
        if (BootLoader.Booted)
        {
            ConnectReference(ref m_Input);
            m_MoveInput = m_Input.GetInput<InputAxis2D>("Move");
            m_TransformInput = m_Input.GetInput<InputButton>("Transform");

            InputSystem.Filter.ListenForChange(OnFilterChange);
        }
	}

    public void TransformWithAnimation(List<GameObject> transformObjects)
    {
        StartCoroutine(HandleNewTransformAnimation(transformObjects));
    }

    private IEnumerator HandleNewTransformAnimation(List<GameObject> transformObjects)
    {
        // This flag makes Update return at once, so neither the stick nor the button can change
        // the ring while the flashes run.
        m_PlayingAnimation = true;

        int itemsToTransform = transformObjects.Count;
        int[] newSelections = new int[itemsToTransform];

        for(int a = 0; a < itemsToTransform; ++a)
        {
            // Forms with no item give -1, which UpdateItem and the animator step of
            // SetSelectedItem skip.
            newSelections[a] = GetSelection(transformObjects[a]);
        }

        InputSystem.Filter.AddExclusiveFilter("transformAnimation");
        // Opening resets m_CurSelection to -1 and records the active form as m_InitialTransform.
        UpdateOpen(true);

        // Each flash shows the locked icon deselected, waits, then shows the normal icon selected
        // and waits again. With the defaults this lasts 4 × (0.5 + 0.5) + 0.5 = 4.5 seconds in
        // total.
        for (int loop = 0; loop < m_AnimationFlashes; ++loop)
        {
            for (int a = 0; a < itemsToTransform; ++a)
            {
                SetSelectedItem(newSelections[a], false, false);
                UpdateItem(newSelections[a], true);
            }

            yield return YieldUtils.Seconds(m_AnimationLockedTime);

            for (int a = 0; a < itemsToTransform; ++a)
            {
                // Only the first form, and only on the last flash, requests TransformIntoForm, so
                // the player changes form once. If that form has no item (-1), the request falls
                // back to m_InitialTransform.
                SetSelectedItem(newSelections[a], true, (a == 0) && (loop == (m_AnimationFlashes - 1)));
                UpdateItem(newSelections[a], false);
            }

            yield return YieldUtils.Seconds(m_AnimationUnlockedTime);
        }

        yield return YieldUtils.Seconds(m_AnimationExitTime);
        // The ring closes, and move and look are unblocked, before the exclusive filter is lifted.
        UpdateOpen(false);
        m_PlayingAnimation = false;

        InputSystem.Filter.RemoveExclusiveFilter("transformAnimation");
    }

    /// <summary>
    /// The entry is created the first time it is needed. Later calls only swap its icon and set its
    /// angle again. A form with no item (-1 from GetSelection) has nothing to show.
    /// </summary>
    private void UpdateItem(int i, bool locked)
    {
        if (i < 0)
        {
            return;
        }
        RadialMenuItem item = m_Items[i];

        if (!item.Instance)
        {
            item.Instance = Instantiate(m_EntryPrefab, transform, false);
            item.Animator = item.Instance.GetComponentInChildren<Animator>();
        }

        Image image = item.Instance.GetComponentInChildren<Image>();
        if (image)
        {
            if (locked)
            {
                image.overrideSprite = item.m_LockedIcon;
            }
            else
            {
                image.overrideSprite = item.m_Icon;
            }
        }

        // A negative Z angle turns the entry clockwise. For example, with 3 items and offset 90,
        // item 2 sits at 90 + 240 = 330.
        float anglePerItem = 360f / m_Items.Count;
        float angle = (m_RotationOffset + (anglePerItem * i)) % 360;
        item.Instance.transform.localRotation = Quaternion.Euler(0f, 0f, -angle);

        item.IsLocked = locked;
    }

    private void UpdateOpen(bool open)
    {
        // Acts only on a change of state, so Update can call this every frame.
        if (m_IsOpen != open)
        {
            int count = m_Items.Count;

            if (open)
            {
                InputSystem.Filter.BlockFilter("move");
                InputSystem.Filter.BlockFilter("look");
                // With nothing selected, the first Update after opening selects the active form
                // and asks to transform into it again.
                m_CurSelection = -1;
                var tm = CurrentTransformManager;
                if(tm)
                {
                    m_InitialTransform = tm.ActiveTransformPrefab;
                }
                else
                {
                    m_InitialTransform = null;
                }
            }
            else
            {
                InputSystem.Filter.UnblockFilter("move");
                InputSystem.Filter.UnblockFilter("look");
            }

            for (int a = 0; a < count; ++a)
            {
                RadialMenuItem item = m_Items[a];
                var manager = CurrentTransformManager;
                // Every item counts as locked when no TransformManager exists.
                bool locked = !manager || manager.IsLocked(item.m_Transform);

                if(item.IsOpen != open)
                {
                    if (open)
                    {
                        UpdateItem(a, locked);
                    }
                    else if(!open)
                    {
                        // Only the reference is dropped; the entry object is not destroyed here.
                        // Item.Animator still points at it, so the Opened=false flag below reaches
                        // the old entry, and reopening builds a fresh one.
                        item.Instance = null;
                    }

                    if(item.Animator)
                    {
                        item.Animator.SetBool("Opened", open);
                    }

                    item.IsOpen = open;
                    item.IsLocked = locked;
                }
            }

            m_IsOpen = open;
        }
    }

    /// <summary>
    /// An index of -1 is allowed. The animator step is skipped, a transform request falls back to
    /// m_InitialTransform, and deselecting an index other than m_CurSelection leaves the selection
    /// unchanged.
    /// </summary>
    private void SetSelectedItem(int index, bool selected, bool transformInto)
    {
        if (index >= 0)
        {
            RadialMenuItem item = m_Items[index];

            if (item.Animator)
            {
                item.Animator.SetBool("Selected", selected);
            }
        }

        if(selected && transformInto)
        {
            var tm = CurrentTransformManager;
            if (tm)
            {
                var prefab = (index >= 0) ? m_Items[index].m_Transform : m_InitialTransform;
                if (prefab)
                {
                    tm.TransformIntoForm(prefab);
                }
            }
        }

        if(m_CurSelection == index)
        {
            if(!selected)
            {
                m_CurSelection = -1;
            }
        }
        else if(selected)
        {
            m_CurSelection = index;
        }
    }

    private void OnFilterChange()
    {
        if (m_AllowOpen && !InputSystem.Filter.IsActiveFilter(m_Input.m_ActivationFilter))
        {
            m_AllowOpen = false;
        }
    }

    /// <summary>
    /// Returns the first item whose prefab equals the argument by reference, or -1 if none does.
    /// </summary>
    private int GetSelection(GameObject transformPrefab)
    {
        int count = m_Items.Count;
        for (int a = 0; a < count; ++a)
        {
            if(m_Items[a].m_Transform == transformPrefab)
            {
                return a;
            }
        }
        return -1;
    }

    private void Update()
    {
        if(!BootLoader.Booted)
        {
            return;
        }

        if (m_PlayingAnimation)
        {
            return;
        }

        // Reopening waits for the activation filter to be active again and for the button to be
        // released.
        if(!m_AllowOpen)
        {
            if (InputSystem.Filter.IsActiveFilter(m_Input.m_ActivationFilter))
            {
                m_AllowOpen = !m_TransformInput.IsHeld;
            }
        }

        UpdateOpen(m_TransformInput.IsHeld && m_AllowOpen);

        if (m_IsOpen)
        {
            int count = m_Items.Count;
            float anglePerItem = 360f / m_Items.Count;

            Vector3 averageInput = VectorUtils.zero3;
            // The buffer is never cleared, so the average blends the ten most recent samples taken
            // while the ring was open. Each sample is divided by ten before summing.
            m_AverageInput[m_AverageInputPos] = m_MoveInput.Value;
            if (++m_AverageInputPos >= m_AverageInputSize)
            {
                m_AverageInputPos = 0;
            }
            for (int a = 0; a < m_AverageInputSize; ++a)
            {
                averageInput += m_AverageInput[a] / m_AverageInputSize;
            }

            int bestIndex = -1;


            TransformManager tm = CurrentTransformManager;
            if (tm)
            {
                // The default pick is the active form, kept whenever the stick is inside the dead
                // zone or no unlocked item qualifies.
                bestIndex = GetSelection(tm.ActiveTransformPrefab);
            }

            float stickAngle = 0f;
            // Vector2.Angle gives an unsigned 0–180 value, and mirroring it for negative x
            // measures the angle clockwise from up. For example, a stick pointing left, (-1,0),
            // gives 90 and then becomes 270.
            stickAngle = Vector2.Angle(VectorUtils.up2, averageInput);
            if (averageInput.x < 0f)
            {
                stickAngle = 360 - stickAngle;
            }

            bool overDeadStick = averageInput.magnitude >= m_DeadInput;
            float closestDiff = float.MaxValue;

            for (int a = 0; a < count; ++a)
            {
                RadialMenuItem item = m_Items[a];
                if (item.Instance)
                {
                    float angle = (m_RotationOffset + (anglePerItem * a)) % 360;

                    if(overDeadStick && item.IsOpen && !item.IsLocked)
                    {
                        // The +360 and -360 terms cover the wrap at 0 degrees either way: an item
                        // at 10 degrees with the stick at 350 gives 20, and so does the reverse.
                        float diff = Mathf.Min(Mathf.Abs(angle - stickAngle), Mathf.Min(Mathf.Abs((angle + 360f) - stickAngle), Mathf.Abs((angle - 360f) - stickAngle)));
                        if (diff < closestDiff)
                        {
                            closestDiff = diff;
                            bestIndex = a;
                        }
                    }
                }
            }

            // The old selection is cleared first. Selecting the new one with transformInto true
            // then asks the manager to switch form.
            if (m_CurSelection != bestIndex)
            {
                SetSelectedItem(m_CurSelection, false, false);
                SetSelectedItem(bestIndex, true, true);
            }
        }

    }
}
