/*
 * Slides a panel with a title and a message in from the right edge of the screen, holds it there,
 * slides it out again and destroys itself. Init fills and localises the texts and parks the panel
 * off-screen. Update then places the panel from the m_XPos curve until m_ShowTime passes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UPlayPopup : MonoBehaviour {
	public Text m_Title;
	public Text m_Message;
	public GameObject m_Panel;

    private float m_Age;
    public float m_ShowTime = 5.0f;
    public AnimationCurve m_XPos = new AnimationCurve(
                new Keyframe(0.0f, 230.0f),
                new Keyframe(1.0f, -35.0f),
                new Keyframe(4.0f, -35.0f),
                new Keyframe(5.0f, 230.0f));

    public void Init(string title, string text)
    {
        m_Title.text = title;
        m_Message.text = text;

        m_Panel.transform.position = new Vector3(Screen.width + 500, Screen.height, 0.0f);

        Discord.MenuLocaliser.LocalizeMenu(gameObject);
        m_Title.gameObject.SetActive(false);
        m_Title.gameObject.SetActive(true);
        m_Message.gameObject.SetActive(false);
        m_Message.gameObject.SetActive(true);
    }

    void Update()
    {
        if (m_Age < m_ShowTime)
        {
            Vector3 pos = new Vector3(m_XPos.Evaluate(m_Age), -35.0f, 0.0f);
            pos.x += Screen.width;
            pos.y += Screen.height;

            m_Panel.transform.position = pos;
            // Unscaled time keeps the panel moving while the game is paused. The 0.033 cap limits
            // one long frame to about a 33 ms step of the curve.
            m_Age += Mathf.Min(0.033f, Time.unscaledDeltaTime);
        }
        else
        {
            Destroy(gameObject);
        }

    }
}
