/*
 * Lets the player step through a list of strings with left and right arrows, by pointer click or
 * left/right navigation, while up and down still move UI focus. Every step goes through
 * CurrentlySelectedIndex, which keeps the index in range and refreshes the label and arrows, and
 * then notifies MenuManager. The arrow at an end of the list is hidden even when wrapping is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Discord;


public class SwitchSelector : Selectable, IPointerClickHandler, ISubmitHandler, IMoveHandler
{
    [HorizontalLine("Switch Selector", 1)]
    public Text m_selectedText;
    public RectTransform m_buttonLeft;
    public RectTransform m_buttonRight;

    public Image m_LeftBaseImage;
    public Image m_LeftFocusImage;

    public Image m_RightBaseImage;
    public Image m_RightFocusImage;

    private int m_currentlySelected;
    public bool m_wrap;

    [UnityEngine.SerializeField] private List<string> m_options = new List<string>();

    /// <summary>
    /// Reading throws on an empty list. Setting a string that is not in the list is ignored, and a
    /// match only changes the index without refreshing the label or arrows.
    /// </summary>
    public string CurrentlySelected { get { return m_options[m_currentlySelected]; } set { if (m_options.Contains(value)) m_currentlySelected = m_options.IndexOf(value); } }

    public int CurrentlySelectedIndex
    {
        get
        {
            return m_currentlySelected;
        }
        set
        {
            // Out-of-range values are ignored, so the callers below can pass -1 or Count without
            // checking first.
            if (value>=0 && value<m_options.Count)
            {
                m_currentlySelected = value;
                UpdateTextValues();
                UpdateArrows();
            }
        }
    }

    public string[] Options
    {
        get
        {
            return m_options.ToArray();
        }
        set
        {
            // Replaces the list but keeps the current index and does not refresh the display.
            m_options = new List<string>(value);
        }
    }

    //Method called after awake.
    protected override void Start()
    {
        // Refreshes after the base setup so that the label and arrows match the starting index.
        base.Start();
        UpdateTextValues();
        UpdateArrows();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Hit-tests the press against each arrow rect using the press camera, so a click elsewhere
        // on the control does nothing.
        if (UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(m_buttonLeft, eventData.position, eventData.pressEventCamera))
        {
            OnSelectLeft();
        }
        else if (UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(m_buttonRight, eventData.position, eventData.pressEventCamera))
        {
            OnSelectRight();
        }
        else
            return;

        UpdateTextValues();
    }

    public void OnSubmit(BaseEventData eventData)
    {

    }

    void UpdateTextValues()
    {
        // Outside play mode, or while disabled, the label keeps its old text, and an empty list
        // also leaves it unchanged.
        if (!this.IsActive() || !IsInteractable() || !UnityEngine.Application.isPlaying)
            return;

        if (m_options.Count > 0)
        {
            m_selectedText.text = m_options[CurrentlySelectedIndex];
        }
    }

    void UpdateArrows()
    {
        //Update the display of the arrows depending on the currently selected option.
        if (CurrentlySelectedIndex == 0)
        {
            m_LeftBaseImage.enabled = false;
            m_LeftFocusImage.enabled = false;
        }
        else
        {
            m_LeftBaseImage.enabled = true;
            m_LeftFocusImage.enabled = true;
        }

        if (CurrentlySelectedIndex == m_options.Count - 1)
        {
            // With one option both arrows are hidden, and with no options only the right one
            // shows, since Count - 1 is then -1.
            m_RightBaseImage.enabled = false;
            m_RightFocusImage.enabled = false;
        }
        else
        {
            m_RightBaseImage.enabled = true;
            m_RightFocusImage.enabled = true;
        }
    }

    void OnSelectLeft()
    {//Handles toggling the switch off and on.
        int newIndex = CurrentlySelectedIndex - 1;

        if (newIndex >= 0)
        {
            CurrentlySelectedIndex = newIndex;
        }
        else
        {
            if (m_wrap)
            {
                // Wraps from the first option to the last, so index 0 of three goes to 2; without
                // wrapping it stays at 0.
                CurrentlySelectedIndex = m_options.Count - 1;
            }
            else
            {
                CurrentlySelectedIndex = 0;
            }
        }
        UpdateArrows();

        // Sent after every left press, including one that stays at 0 at the start of the list.
        MenuManager.HandleSwitchSelectionChanged();
    }

    void OnSelectRight()
    {//Handles toggling the switch off and on.
        int newIndex = CurrentlySelectedIndex + 1;

        if (newIndex < m_options.Count)
        {
            CurrentlySelectedIndex = newIndex;
        }
        else
        {
            if (m_wrap)
            {
                CurrentlySelectedIndex = 0;
            }
            else
            {
                CurrentlySelectedIndex = m_options.Count - 1;
            }
        }
        UpdateArrows();

        MenuManager.HandleSwitchSelectionChanged();
    }


    public override void OnMove(AxisEventData eventdata)
    {
        // Left and right change the option; only up and down move the selection.
        switch (eventdata.moveDir)
        {
                //Left
            case MoveDirection.Left:
                OnSelectLeft();
                UpdateTextValues();
                    break;

                    //Right
            case MoveDirection.Right:
                OnSelectRight();
                UpdateTextValues();
                    break;

                    //Up
            case MoveDirection.Up:
                {
                    // Up and down go to Selectable's normal navigation to neighbouring controls.
                    base.OnMove(eventdata);
                    break;
                }

                    //Down
            case MoveDirection.Down:
                base.OnMove(eventdata);
                break;
        }
    }
}
