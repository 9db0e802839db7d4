using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Discord;

/// \brief Manager for the `ExtraSwitch`s.
///
/// To be able to change states of various GameObjects dynamically, attach those to objects with
/// `ExtraSwitch` derived components, name and register them.
/// 
/// `ExtraSwitch`s grouping belongs to same category is also supported. Only one item per category can
/// be used at a time.
public class ExtrasManager : Singleton<ExtrasManager>
{
    /// <summary>
    /// Keyed by registration name; several switches can share one name and are shown or hidden
    /// together.
    /// </summary>
    Dictionary<string, List<ExtraSwitch>> m_registeredExtras = new Dictionary<string, List<ExtraSwitch>>();
    /// <summary>
    /// Keyed by category; holds the switches currently shown for that category.
    /// </summary>
    Dictionary<string, List<ExtraSwitch>> m_activeExtras = new Dictionary<string, List<ExtraSwitch>>();

    /// \brief Gets the registered categories.
    /// \return List of all registered categories.
    public static List<string> Categories
    {
        get
        {
            if (Exists)
            {
                return AvailableExtras.Select(param => { return param.m_Category; }).Distinct().ToList();
            }
            else return null;
        }
    }

    /// \brief Gets a list of all `ExtraParams`.
    /// \return List of all `ExtraParams`.
    static List<ExtraParams> s_availableExtras = null;

    /// <summary>
    /// The cached list holds this manager's children, so the next manager gathers its own.
    /// </summary>
    protected override void OnDestroy()
    {
        s_availableExtras = null;
        base.OnDestroy();
    }
    public static List<ExtraParams> AvailableExtras
    {
        get
        {
            if (Exists)
            {
                if (s_availableExtras == null)
                {
                    s_availableExtras = Instance.GetComponentsInChildren<ExtraParams>(true).ToList();
                }
                return s_availableExtras;
            }
            else return null;
        }
    }
    
    /// \brief Registers an extra to be shown or hidden based on preferences.
    /// \param extra Object of the registering extra.
    public static void Register(ExtraSwitch extra)
    {
        if (Exists)
        {
            Instance.RegisterInternal(extra, extra.m_RegisterName);
        }
    }

    void RegisterInternal(ExtraSwitch extra, string name)
    {
        List<ExtraSwitch> list = null;
        if (!m_registeredExtras.TryGetValue(name, out list))
        {
            list = new List<ExtraSwitch>();
            m_registeredExtras[name] = list;
        }

        list.Add(extra);
        var param = GetParams(name);
        var category = param != null ? param.m_Category : null;
        // A switch is shown at registration only if its ExtraParams exists and its name is the
        // saved choice for its category; otherwise it is hidden, with param possibly null.
        if (param != null && name.Equals(BubblesGame.GetPlayerPrefsString(category)))
        {
            List<ExtraSwitch> activeList = null;
            if (!m_activeExtras.TryGetValue(category, out activeList))
            {
                activeList = new List<ExtraSwitch>();
                m_activeExtras[category] = activeList;
            }

            activeList.Add(extra);

            extra.Show(param);
        }
        else
        {
            extra.Hide(param);
        }
    }

    /// \brief Unregisters a currently registered extra object.
    /// \param extra Object of the unregistering extra.
    public static void Unregister(ExtraSwitch extra)
    {
        if (Exists)
        {
            Instance.UnregisterInternal(extra, extra.m_RegisterName);
        }
    }

    void UnregisterInternal(ExtraSwitch extra, string name)
    {
        List<ExtraSwitch> list = null;
        if (m_registeredExtras.TryGetValue(name, out list))
        {
            list.Remove(extra);
        }

        List<ExtraSwitch> activeList = null;
        // GetParams must find this name here, or the call throws.
        if (m_activeExtras.TryGetValue(GetParams(name).m_Category, out activeList))
        {
            activeList.Remove(extra);
        }
    }

    /// \brief Gets the registered extras' names sorted by category.
    /// \param category Category to filter by.
    /// \return List of all registered ExtraSwitch names.
    public static List<string> GetExtrasNames(string category)
    {
        return AvailableExtras.Where(param => { return param.m_Category.Equals(category); }).Select(param => { return param.m_RegName; }).ToList();
    }

    /// \brief Applies the saved player preferences to the registered extras.
    public static void ApplyExtras()
    {
        if (Exists)
        {
            Instance.ApplyExtrasInternal();
        }
    }

    /// <summary>
    /// For each category: a saved "Default..." choice hides the current switches; an unlocked
    /// choice replaces them; a locked choice is turned back in the save to the current or default
    /// choice.
    /// </summary>
    void ApplyExtrasInternal()
    {
        int count = Categories.Count;
        for (int i = 0; i < count; ++i)
        {
            var category = Categories[i];
            var activeExtra = BubblesGame.GetPlayerPrefsString(category);
            List<ExtraSwitch> currentlyActive = null;
            List<ExtraSwitch> toBeActivated = null;
            bool wasActive = m_activeExtras.TryGetValue(category, out currentlyActive);

            // Catches the default only when something is active; otherwise the default goes
            // through the lookup and then falls back to "Default " + category.
            if (activeExtra.StartsWith("Default") && wasActive)
            {
                // Default activated. Only deactivated currently active extra and leave the rest.
                HideList(currentlyActive);
                continue;
            }

            bool enabled = BubblesGame.GetPlayerStatus(activeExtra);

            if (enabled)
            {
                bool foundMapping = m_registeredExtras.TryGetValue(activeExtra, out toBeActivated);

                if (foundMapping)
                {
                    if (wasActive)
                    {
                        HideList(currentlyActive);
                    }

                    ShowList(toBeActivated);

                    m_activeExtras[category] = new List<ExtraSwitch>(toBeActivated);
                }
            }
            else
            {
                if (wasActive)
                {
                    // A locked saved choice falls back to the first active switch's name, so the
                    // save matches what is shown.
                    BubblesGame.SetPlayerPrefsValue(category, currentlyActive[0].m_RegisterName);
                }
                else
                {
                    BubblesGame.SetPlayerPrefsValue(category, "Default " + category);
                }
            }
        }
    }

    void ShowList(List<ExtraSwitch> list)
    {
        for (int j = 0, innerCount = list.Count; j < innerCount; ++j)
        {
            list[j].Show(GetParams(list[j].m_RegisterName));
        }
    }

    void HideList(List<ExtraSwitch> list)
    {
        for (int j = 0, innerCount = list.Count; j < innerCount; ++j)
        {
            list[j].Hide(GetParams(list[j].m_RegisterName));
        }
    }

    /// \brief Gets the `ExtraParams` with the given name.
    /// \param name `ExtraParams` name.
    /// \return `ExtraParams` object with the given name or null.
    public static ExtraParams GetParams(string name)
    {
        if (Exists)
        {
            // Matches registration names exactly, so m_RegName must match the switch's
            // m_RegisterName.
            return AvailableExtras.Find(param => { return param.m_RegName.Equals(name); });
        }
        else return null;
    }

    /// \brief Enables all `ExtraSwitch`s regardless of rewards and DLCs associated with them.
    public static void EnableAll()
    {
        // Unlocks by writing the registration names as save statuses, the same keys
        // ApplyExtrasInternal checks.
        for (int i = 0, count = AvailableExtras.Count; i < count; ++i)
        {
            BubblesGame.AddPlayerStatus(AvailableExtras[i].m_RegName, PlayerData.StatusLifetime.Eternity);
        }
    }
}
