/*
 * Shows the end-of-round screen. OnEnable picks the new or old high-score prompt from player data,
 * stops every child animator and starts Activate. After m_RoundEndDelay seconds, Activate restarts
 * the animators, accepts menu clicks and selects the default option. Restart reloads the level
 * through the loading screen, and Quit fades out and returns to the main menu.
 */
using UnityEngine;
using System.Collections;
using Discord;

using UnityEngine.UI;

public class WinScreenHandler : MenuHandler
{

    public GameObject m_NewHighScorePrompt;
    public GameObject m_OldHighScorePrompt;
    private Animator[] m_animators;
    private bool m_activateOptions = false;
    public float m_RoundEndDelay = 0.25f;

    public override bool ContainsSelectables()
    {
        return true;
    }

    void OnEnable()
    {
    	if (BootLoader.Booted)
    	{
	        bool newHighScore = BubblesGame.GetPlayerDataBool("NewHighScore");
	        m_NewHighScorePrompt.SetActive(newHighScore);
	        m_OldHighScorePrompt.SetActive(!newHighScore);

	        m_animators = GetComponentsInChildren<Animator>();
	        if (m_animators != null)
	        {
	            for (int a = 0, length = m_animators.Length; a < length; ++a)
	            {
	                // The animators stay off during the delay so their animations start only once
	                // the screen is ready.
	                m_animators[a].enabled = false;
	            }
	        }

	        m_activateOptions = false;

	        StartCoroutine(Activate());
	    }
    }

    private IEnumerator Activate()
    {
        yield return YieldUtils.Seconds(m_RoundEndDelay);

        if (m_animators != null)
        {
            for (int a = 0, length = m_animators.Length; a < length; ++a)
            {
                m_animators[a].enabled = true;
            }
        }

        m_activateOptions = true;

        if (m_DefaultSelection != null)
        {
            SelectOption(m_DefaultSelection);
        }
    }
    
    public override void OnMenuClick(string name)
    {
        // Clicks before Activate finishes are dropped, so a press carried over from play can't
        // choose an option.
        if (!m_activateOptions)
            return;

        if(name.Equals("Restart"))
        {
            GotoLoadingScreenCloseThenHandle(RestartPlaySection);
        }
        else if(name.Equals("Quit"))
        {
        	FadeCloseMenuThenHandle(CloseApplication);
        }
    }

    public void RestartPlaySection()
    {
        PlayStateMk2.Instance.RestartLevel();
    }

    public void CloseApplication()
    {
        // The game goes back to the main menu; the application keeps running.
        PlayStateMk2.Instance.ReturnToMainMenu();
    }
}
