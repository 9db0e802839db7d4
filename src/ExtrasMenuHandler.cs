/*
 * Extras menu where each toggle stands for one extra, keyed by its parent object's name, and is on
 * when the player pref for that extra's category holds that name. The menu reloads when it opens,
 * when it regains focus and, while it is open, whenever club rewards are redeemed or ownership
 * changes. Cancelling writes every toggle back to the prefs, lets ExtrasManager apply the extras
 * and saves the game before it fades out and closes. Clicking an extra's name opens its locked
 * deeplink instead.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;
using UnityEngine.UI;
using System.Linq;

public class ExtrasMenuHandler : MenuHandler
{
    public List<SwitchSelector> m_Switches = new List<SwitchSelector>();
    public GameObject m_ExtrasMenuPrefab;
    public GameObject m_BackButton;

    private List<Toggle> m_toggles;
    private List<ExtraParams> m_params;

    private List<int> m_originals;
    private List<bool> m_originalBools;

    private List<string> m_tempNames = new List<string>();

    public override bool ContainsSelectables()
    {
        return true;
    }

    private void SetupSwitch(SwitchSelector switchObject, string category, int index)
    {
        string currentlyEquipped = BubblesGame.GetPlayerPrefsString(category);

        m_tempNames.Add("Default " + category);
        m_tempNames.AddRange(ExtrasManager.GetExtrasNames(category));

        m_originals[index] = Mathf.Max(m_tempNames.IndexOf(currentlyEquipped),0);

        switchObject.Options = m_tempNames.ToArray();
        switchObject.CurrentlySelectedIndex = m_originals[index];

        m_tempNames.Clear();
    }

    private void SetupToggle(Toggle obj, int index)
    {
        // The parent object's name is the key used to look up the extra's parameters.
        string objName = obj.transform.parent.name;

        ExtraParams ep = ExtrasManager.GetParams(objName);

        // A toggle with no parameters keeps a null entry and stays off, and ApplyToggles skips it.
        if (ep != null)
        {
            m_params[index] = ep;
            m_originalBools[index] = (BubblesGame.GetPlayerPrefsString(ep.m_Category).Equals(objName));
        }

        obj.isOn = m_originalBools[index];
    }

    public override void OnMenuOpen()
    {
        PauseManager.PauseGame(this);

        LoadMenu();

        // Paired with the removals in OnMenuClose so these handlers are attached only while the
        // menu is open.
        ClubRewards.Instance.OnRedeemed += RefreshMenu;
        UPlay.Instance.OnOwnershipAdded += RefreshMenu;
        UPlay.Instance.OnOwnershipRemoved += RefreshMenu;
    }

    public override void OnMenuClose()
    {
        ClubRewards.Instance.OnRedeemed -= RefreshMenu;
        UPlay.Instance.OnOwnershipAdded -= RefreshMenu;
        UPlay.Instance.OnOwnershipRemoved -= RefreshMenu;
    }

    private void RefreshMenu()
    {
        LoadMenu();
    }

    public override void OnMenuGainFocus()
    {
        LoadMenu();
    }

    private void LoadMenu()
    {
        LoadToggles();

        // This lookup includes inactive toggles, so the first toggle is selected only when it is
        // active; otherwise the first active button gets focus.
        Toggle toggle = GetComponentInChildren<Toggle>(true);
        if (toggle != null && toggle.isActiveAndEnabled)
        {
            SelectOption(toggle.gameObject);
        }
        else
        {
            Button button = GetComponentInChildren<Button>();
            if (button != null)
            {
                SelectOption(button.gameObject);
            }
        }        
    }

    private void LoadToggles()
    {
        // Inactive toggles are included so the same index in m_toggles, m_params and
        // m_originalBools always refers to the same toggle.
        m_toggles = GetComponentsInChildren<Toggle>(true).ToList();
        int count = m_toggles.Count;

        // Filled with count false values so SetupToggle can write by index.
        m_originalBools = new List<bool>(new bool[count]);

        // This only reserves capacity; the loop adds a null before each SetupToggle call so the
        // index it writes exists.
        m_params = new List<ExtraParams>(count);

        for (int i = 0; i < count; i++)
        {
            m_params.Add(null);
            SetupToggle(m_toggles[i], i);
        }
    }

    private void LoadSwitches()
    {
        List<string> categories = ExtrasManager.Categories;

        int count = categories.Count;

        int switchCount = m_Switches.Count;

        m_originals = new List<int>(new int[switchCount]);

        count = Mathf.Min(count, switchCount);

        for (int i = 0; i < count; i++)
        {
            SetupSwitch(m_Switches[i], categories[i], i);
        }
    }

    public override bool OnMenuCancel()
    {
        // There is no Apply button here: every cancel writes the toggles and saves.
        ApplySettings();
        FadeCloseMenuThenHandle(new VoidDelegate(ReturnToPreviousMenu));
        return true;
    }

    public override void OnMenuClick(string name)
    {
        if (name.Equals("Back"))
        {
            MenuManager.Instance.SignalCancelEvent();
        }        
        else
        {
            // Any other click name is treated as an extra's name, and names with no parameters are
            // ignored.
            ExtraParams ep = ExtrasManager.GetParams(name);
            if (ep != null)
            {
                ep.OpenLockedDeeplink();
            }
        }
    }

    public void ReturnToPreviousMenu()
    {
        PauseManager.UnPause(this);
        MenuManager.CloseMenu(this);
    }

    private void ApplySettings()
    {
        ApplyToggles();

        ExtrasManager.ApplyExtras();

        BubblesGame.BubblesInstance.SaveGame();
    }

    private void ApplySwitches()
    {
        int count = m_Switches.Count;

        List<string> categories = ExtrasManager.Categories;

        for (int i = 0; i < count; i++)
        {
            m_originals[i] = m_Switches[i].CurrentlySelectedIndex;
            BubblesGame.SetPlayerPrefsValue(categories[i], m_Switches[i].CurrentlySelected);
        }
    }

    private void ApplyToggles()
    {
        int count = m_toggles.Count;
        for (int i = 0; i < count; i++)
        {
            ExtraParams ep = m_params[i];
            // Hidden or disabled toggles count as off, which resets their category to the default
            // when it holds their extra.
            m_originalBools[i] = m_toggles[i].isActiveAndEnabled ? m_toggles[i].isOn : false;
            if (ep == null)
            {
                continue;
            }
            // A toggle that is on writes its extra's name into the category. A toggle that is off
            // writes "Default <category>" only when the category holds its own extra, so off
            // toggles for other extras leave it alone. When two toggles of one category are on,
            // the later index wins.
            if (m_originalBools[i] || BubblesGame.GetPlayerPrefsString(ep.m_Category).Equals(ep.m_RegName))
                BubblesGame.SetPlayerPrefsValue(ep.m_Category, m_originalBools[i] ? ep.m_RegName : "Default " + ep.m_Category);
        }
    }
}
