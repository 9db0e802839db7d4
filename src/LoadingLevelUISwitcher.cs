/*
 * Refreshes the loading screen every frame once the game has booted. It shows the page matching
 * the stored LevelID and, when player sessions exist, that page's progress object. It then shows
 * exactly one of four control images: the controller when player 0 uses a pad, or when there are
 * no players but a pad is connected; the left-handed keyboard for a left-handed player; otherwise
 * the French or the right-hand keyboard, chosen by the current keyboard layout name. The
 * disclaimer is hidden on each of these frames.
 */
using UnityEngine;
using Discord;
using Discord.Extern;

public class LoadingLevelUISwitcher : MonoBehaviour
{
    public GameObject[] m_Pages;
    public GameObject[] m_progress;

    public GameObject m_ControllerImage;
    public GameObject m_KeyboardRightImage;
    public GameObject m_KeyboardLeftImage;
    public GameObject m_KeyboardFrenchImage;

    public GameObject m_Disclaimer;

    private void Update()
    {
        if (BootLoader.Booted && (m_Pages != null))
        {           
            // A negative LevelID shows the first page.
            int level = Mathf.Max(0, BubblesGame.GetPlayerDataInt("LevelID"));

            int count = m_Pages.Length; ;
            // m_progress is read with the same index, so it needs at least as many entries as
            // m_Pages; null entries are skipped.
            for (int i = 0; i < count; i++)
            {
                m_Pages[i].gameObject.SetActive(i == level);
                if (m_progress[i] != null)
                {
                    m_progress[i].gameObject.SetActive( i == level && PlayerSessionManager.AnyPlayers);
                }
            }

            if (PlayerSessionManager.AnyPlayers)
            {
                // With players present, pad use by player 0 takes priority over handedness and
                // keyboard layout.
                if (InputSystem.IsPlayerUsingPad(0))
                {
                    m_ControllerImage.SetActive(true);
                    m_KeyboardRightImage.SetActive(false);
                    m_KeyboardLeftImage.SetActive(false);
                    m_KeyboardFrenchImage.SetActive(false);
                }
                else if (InputSystem.IsLeftHanded())
                {
                    m_ControllerImage.SetActive(false);
                    m_KeyboardRightImage.SetActive(false);
                    m_KeyboardLeftImage.SetActive(true);
                    m_KeyboardFrenchImage.SetActive(false);
                }
                else
                {
                    string layout = User32.GetKeyboardLayoutName();

                    // Only these two layout names pick the French image; any other layout gets the
                    // right-hand keyboard.
                    bool french = layout.Equals("0000040C") || layout.Equals("0000080C");

                    if(french)
                    {
                        m_ControllerImage.SetActive(false);
                        m_KeyboardRightImage.SetActive(false);
                        m_KeyboardLeftImage.SetActive(false);
                        m_KeyboardFrenchImage.SetActive(true);
                    }
                    else
                    {
                        m_ControllerImage.SetActive(false);
                        m_KeyboardRightImage.SetActive(true);
                        m_KeyboardLeftImage.SetActive(false);
                        m_KeyboardFrenchImage.SetActive(false);
                    }                   
                }
            }
            else if (InputSystem.AnyPadsConnected())
            {
                m_ControllerImage.SetActive(true);
                m_KeyboardRightImage.SetActive(false);
                m_KeyboardLeftImage.SetActive(false);
                m_KeyboardFrenchImage.SetActive(false);
            }
            else
            {
                string layout = User32.GetKeyboardLayoutName();

                bool french = layout.Equals("0000040C") || layout.Equals("0000080C");

                if (french)
                {
                    m_ControllerImage.SetActive(false);
                    m_KeyboardRightImage.SetActive(false);
                    m_KeyboardLeftImage.SetActive(false);
                    m_KeyboardFrenchImage.SetActive(true);
                }
                else
                {
                    m_ControllerImage.SetActive(false);
                    m_KeyboardRightImage.SetActive(true);
                    m_KeyboardLeftImage.SetActive(false);
                    m_KeyboardFrenchImage.SetActive(false);
                }
            }


            m_Disclaimer.SetActive(false);
        }
    }
}
