/*
 * Shows a timed on-screen notification that slides in from the right edge, holds, slides back out
 * and then destroys itself. Init stores the type, text, offline flag and values, places the panel
 * off-screen and localises it. Update reapplies the visible parts each frame and drives the
 * position from an animation curve. The Open methods show the Uplay overlay at a chosen section.
 */
using Discord;
using UnityEngine;
using UnityEngine.UI;

public class UplayNotification : MonoBehaviour
{
	public enum Type
	{
		Action,
		Reward,
		Badge,
		Challenge,
		Error
	}

	[Header("Set in Inspector")]
	public GameObject m_Panel;
	public GameObject m_ActionTitleRoot;
	public GameObject m_BadgeTitleRoot;
	public GameObject m_RewardTitleRoot;
	public GameObject m_ChallengeTitleRoot;
	public GameObject m_ErrorTitleRoot;

	public GameObject m_XPIconRoot;
	public GameObject m_PointsIconRoot;
	public GameObject m_RewardIconRoot;
	public GameObject m_BadgeIconRoot;

	public GameObject m_PlainBack;
	public GameObject m_RewardBack;
	public GameObject m_TargetBack;

	public Text m_Title;
	public Text m_Points;
	public Text m_XP;

	public float m_ShowTime = 5.0f;

	[Header("Set Dynamically")] 
	public AnimationCurve m_XPos = new AnimationCurve(new Keyframe(0, 230), new Keyframe(1, -35), new Keyframe(4, -35), new Keyframe(5, 230));
	private float   m_Age;
	private Type    m_Type;
    private bool    m_Offline;
    private int     m_PointsValue;
    private int     m_XPValue;

	private void ActivateObjects()
	{
		switch (m_Type)
		{
			case Type.Action:
				m_TargetBack.SetActive(true);
				m_ActionTitleRoot.SetActive(true);
				break;
			case Type.Reward:
				m_RewardBack.SetActive(true);
				m_RewardTitleRoot.SetActive(true);
				break;
			case Type.Badge:
				m_TargetBack.SetActive(true);
				m_BadgeTitleRoot.SetActive(true);
				break;
			case Type.Challenge:
				m_TargetBack.SetActive(true);
				m_ChallengeTitleRoot.SetActive(true);
				break;
			case Type.Error:
				m_PlainBack.SetActive(true);
				m_ErrorTitleRoot.SetActive(true);
				break;
			// Unlisted type values fall back to the error styling.
			default:
				m_PlainBack.SetActive(true);
				m_ErrorTitleRoot.SetActive(true);
				break;
		}

		// Offline, non-error notifications hide the title and skip the XP, points and icon setup.
		if (m_Offline && m_Type != Type.Error)
		{
			m_Title.gameObject.SetActive(false);
			return;
		}

	    // A value of zero or below leaves its icon and text hidden.
	    if (m_XPValue > 0)
	    {
	        m_XP.text = m_XPValue.ToString();
	        m_XPIconRoot.gameObject.SetActive(true);
	    }

	    if (m_PointsValue > 0)
	    {
	        m_Points.text = m_PointsValue.ToString();
	        m_PointsIconRoot.SetActive(true);
	    }

        if (m_Type == Type.Badge)
		{
			m_BadgeIconRoot.SetActive(true);
		}
		else if (m_Type == Type.Reward)
		{
			m_RewardIconRoot.SetActive(true);
		}
	}

	public void Init(Type titleType, string text, bool offline, int points = 0, int xp = 0)
	{
		// Starts 500 pixels past the right edge so nothing shows before the first Update.
		m_Panel.transform.position = new Vector3(Screen.width + 500, Screen.height, 0);
		m_Type = titleType;
		m_Offline = offline;
		m_Title.text = text;
	    m_XPValue = xp;
	    m_PointsValue = points;

        ActivateObjects();

		MenuLocaliser.LocalizeMenu(this.gameObject);
	}

	private void Update()
	{
		// Runs every frame, so these objects stay active even if something else disables them.
		ActivateObjects();
		
		if (m_Age < m_ShowTime)
		{
			Vector3 pos = new Vector3(m_XPos.Evaluate(m_Age), -35.0f, 0);
			pos.x += Screen.width;
			pos.y += Screen.height;

			m_Panel.transform.position = pos;

			// The step is capped at 0.033 seconds so a long frame cannot skip most of the slide.
			// Unscaled time keeps it moving while the game's time scale is zero.
			m_Age += Mathf.Min(0.033f, Time.unscaledDeltaTime);
		}
		else
		{
			// With the default show time of 5, removal happens once the curve has brought the
			// panel back to 230 off-screen.
			Destroy(gameObject);
		}

	}

	public void OpenUplayPanel()
	{
		UPlay.ShowUplayOverlay(UPLAY_OVERLAY_Section.UPLAY_OverlaySection_Home);
	}

	public void OpenUplayRewardsPanel()
	{
		UPlay.ShowUplayOverlay(UPLAY_OVERLAY_Section.UPLAY_OverlaySection_Rewards);
	}

	public void OpenUplayActionsPanel()
	{
		UPlay.ShowUplayOverlay(UPLAY_OVERLAY_Section.UPLAY_OverlaySection_Actions);
	}
}
