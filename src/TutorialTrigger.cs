/*
 * Shows on this object's Text how many more followers the UnlockTrigger-tagged object still needs,
 * recomputed every physics step.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialTrigger : MonoBehaviour
{
    public GameObject m_UnlockTrigger;

    private UnlockTransform m_UnlockTransform;
    private Text m_text;

    private int m_AmountNeeded;

    void Start()
    {
        m_text = GetComponent<Text>();

        m_UnlockTrigger = GameObject.FindWithTag("UnlockTrigger");
        m_UnlockTransform = m_UnlockTrigger.GetComponent<UnlockTransform>();
    }

    void FixedUpdate()
    {
        // Example: 10 needed and 3 current gives "Find 7 more followers!".
        m_AmountNeeded = m_UnlockTransform.m_BubblesNeeded - m_UnlockTransform.m_CurrentBubbles;
        m_text.text = "Find " + m_AmountNeeded + " more followers!";
    }
}
