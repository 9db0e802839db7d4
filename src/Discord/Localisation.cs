/*
 * Stores translated strings in a LocalisationSet asset, keyed by reference id and then by language
 * name, and serves them through the static Localisation facade. The facade loads the asset from
 * Resources the first time a lookup or language change needs it, and remembers a failed load so it
 * is not retried. Lookups use the current language, which starts as English and changes only to a
 * name in the asset's supported list, after which OnLanguageChange subscribers receive the new
 * name. LocalisedMenu hands its GameObject to MenuLocaliser on Awake.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Discord
{
    /// <summary>
    /// Editor-created asset; Localisation loads the one at Resources path 'Localisation/Default'.
    /// </summary>
    [CreateAssetMenu(menuName = "Localisation Set", order = 1000)]
    public class LocalisationSet : ScriptableObject
    {
        /// <summary>
        /// One reference id together with its text for each language name.
        /// </summary>
        [System.Serializable]
        public class LocalisedString
        {
            [SerializeField]
            private string m_referenceString = string.Empty;
            public string ReferenceString
            {
                get
                {
                    return m_referenceString;
                }
                set
                {
                    m_referenceString = value;
                }
            }

            [SerializeField]
            private LanguageTextDictionary m_localisedStrings = new LanguageTextDictionary();
            public Dictionary<string, string> LocalisedStrings
            {
                get
                {
                    return m_localisedStrings.Data;
                }
            }

            /// <summary>
            /// A language with no entry yields the literal 'UNLOCALIZED', not the reference string,
            /// so gaps show on screen.
            /// </summary>
            public string GetLocalisedStringForLanguage(string language)
            {
                string localised;
                if (m_localisedStrings.Data.TryGetValue(language, out localised))
                {
                    return localised;
                }

                return "UNLOCALIZED";
            }
        }

        [System.Serializable]
        private class LanguageTextDictionary : SerializedDictionary<string, string> { }

        [System.Serializable]
        private class LocalisedStringDictionary : SerializedDictionary<string, LocalisedString> { }

        [SerializeField]
        private List<string> m_supportedLanguages = new List<string>();
        /// <summary>
        /// Builds a new array on each call, so callers cannot alter the stored list;
        /// HandleLangChangeInternal checks requests against it.
        /// </summary>
        public string[] SupportedLanguages
        {
            get
            {
                return m_supportedLanguages.ToArray();
            }
        }

        [SerializeField]
        private LocalisedStringDictionary m_localisedStrings = new LocalisedStringDictionary();
        public Dictionary<string, LocalisedString> LocalisedStrings
        {
            get
            {
                return m_localisedStrings.Data;
            }
        }

        [SerializeField]
        private string m_defaultLanguage = string.Empty;
        public string DefaultLanguage
        {
            get
            {
                return m_defaultLanguage;
            }
        }

        /// <summary>
        /// Two fallbacks: an unknown id returns the id itself, while a known id lacking the
        /// language returns 'UNLOCALIZED'. E.g. id 'X' with no entry gives 'X'; id 'X' with only an
        /// English entry, asked for French, gives 'UNLOCALIZED'.
        /// </summary>
        public string GetLocalisedString(string id, string language)
        {
            LocalisedString localisedString;

            if (m_localisedStrings.Data.TryGetValue(id, out localisedString))
            {
                return localisedString.GetLocalisedStringForLanguage(language);
            }

            return id;
        }

        /// <summary>
        /// Duplicate names are ignored, keeping the list unique.
        /// </summary>
        public void AddSupportedLanguage(string name)
        {
            if (!m_supportedLanguages.Contains(name))
            {
                m_supportedLanguages.Add(name);
            }
        }

        /// <summary>
        /// Removing an absent name does nothing.
        /// </summary>
        public void RemoveSupportedLanguage(string name)
        {
            if (m_supportedLanguages.Contains(name))
            {
                m_supportedLanguages.Remove(name);
            }
        }

        /// <summary>
        /// Creates the id's entry on first use and otherwise overwrites that language's text; it
        /// does not add the language to the supported list, so AddSupportedLanguage is needed
        /// before the language can be selected.
        /// </summary>
        public void SetLocalisedString(string referenceString, string value, string language)
        {
            LocalisedString localisedString;
            if (m_localisedStrings.Data.TryGetValue(referenceString, out localisedString))
            {
                localisedString.LocalisedStrings[language] = value;
            }
            else
            {
                localisedString = new LocalisedString();
                localisedString.ReferenceString = referenceString;
                localisedString.LocalisedStrings[language] = value;
                m_localisedStrings[referenceString] = localisedString;
            }
        }

        public void SetDefaultLanguage(string name)
        {
            m_defaultLanguage = name;
        }

        /// <summary>
        /// Empties translations and languages and resets the default language to empty.
        /// </summary>
        public void Clear()
        {
            m_localisedStrings.Clear();
            m_supportedLanguages.Clear();
            m_defaultLanguage = string.Empty;
        }

        public int LocalisedStringsCount()
        {
            return m_localisedStrings.Data.Count;
        }
    }

    /// <summary>
    /// Static entry points all route to Singleton&lt;Localisation&gt;.Instance, which holds the
    /// loaded set and current language.
    /// </summary>
    public class Localisation : DiscordSystem<Localisation>
    {
        /// <summary>
        /// Initial language, set without checking the supported list.
        /// </summary>
        private string m_CurrentLanguage = "English";

        private LocalisationSet m_LocalisationSet;

        private const string c_FilePath = "Localisation/Default";

        /// <summary>
        /// Set after one failed Resources.Load so later lookups skip retrying and simply return
        /// ids.
        /// </summary>
        private bool m_localisationSetNotFound = false;

        void TryLoadLocalisationSet()
        {
            if (m_LocalisationSet == null && !m_localisationSetNotFound)
            {
                m_LocalisationSet = Resources.Load(c_FilePath, typeof(LocalisationSet)) as LocalisationSet;

                if (m_LocalisationSet == null)
                {
                    m_localisationSetNotFound = true;
                }
            }
        }

        /// <summary>
        /// The static event forwards add and remove to this instance delegate, so handlers live on
        /// the singleton instance.
        /// </summary>
        private System.Action<string> m_onLanguageChange;
        public static event System.Action<string> OnLanguageChange
        {
            add
            {
                Singleton<Localisation>.Instance.m_onLanguageChange += value;
            }

            remove
            {
                Singleton<Localisation>.Instance.m_onLanguageChange -= value;
            }
        }

        /// <summary>
        /// Also exposed as a console command taking the language name.
        /// </summary>
        [CommandLine("SetCurrentLanguage", "Set the current language e.g.: 'SetCurrentLanguage Portuguese'")]
        public static void SetCurrentLanguage(string lang)
        {
            Singleton<Localisation>.Instance.HandleLangChangeInternal(lang);
        }

        public static string GetCurrentLanguageName()
        {
            return Singleton<Localisation>.Instance.m_CurrentLanguage;
        }

        public static string GetString(string id)
        {
            return Singleton<Localisation>.Instance.GetStringInternal(id);
        }

        public static string GetStringEnglish(string id)
        {
            return Singleton<Localisation>.Instance.GetStringEnglishInternal(id);
        }

        private string GetStringInternal(string id)
        {
            // This is a last ditch effort to load the localisation set from wherever we are.
            if (m_LocalisationSet == null)
            {
                TryLoadLocalisationSet();
            }

            // Without a set, the id itself is shown.
            if (m_LocalisationSet != null)
            {
                return m_LocalisationSet.GetLocalisedString(id, m_CurrentLanguage);
            }

            return id;
        }

        private string GetStringEnglishInternal(string id)
        {
            // This is a last ditch effort to load the localisation set from wherever we are.
            if (m_LocalisationSet == null)
            {
                TryLoadLocalisationSet();
            }

            if (m_LocalisationSet != null)
            {
                // Fixed key 'English'; a set storing English under another key gives 'UNLOCALIZED'
                // here.
                return m_LocalisationSet.GetLocalisedString(id, "English");
            }

            return id;
        }

        /// <summary>
        /// A request equal to the current language, or a name missing from the supported list
        /// (compared case-sensitively), changes nothing and fires no event.
        /// </summary>
        private void HandleLangChangeInternal(string lang)
        {
            if (m_LocalisationSet == null)
            {
                TryLoadLocalisationSet();
            }

            if (m_CurrentLanguage != lang)
            {
                string[] supportedLanguages = m_LocalisationSet.SupportedLanguages;
                foreach (string supportLang in supportedLanguages)
                {
                    if (supportLang == lang)
                    {
                        m_CurrentLanguage = lang;

                        // Listeners get the name exactly as requested; FontLocaliser upper-cases
                        // it for its own lookup.
                        if (m_onLanguageChange != null)
                        {
                            m_onLanguageChange(lang);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Localises its whole GameObject once, on Awake, through MenuLocaliser.
    /// </summary>
    public class LocalisedMenu : MonoBehaviour
    {
        void Awake()
        {
            MenuLocaliser.LocalizeMenu(gameObject);
        }
    }
}
