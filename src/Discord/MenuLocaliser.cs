/*
 * Localises the text of UI Text and InputField components. LocalizeMenu walks a hierarchy and
 * attaches a MenuLocaliser to each Text that doesn't have one yet and has no DeviceSpecificText.
 * That localiser takes the component's current text as its key and writes the localised result
 * back, and it repeats this every time it is enabled. LocalisedString wraps one key: it looks the
 * key up through Localisation, or through the English table when asked to, and strips the braces
 * from "{name}" segments in the result.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Discord
{
    [System.Serializable]
    public class LocalisedString
    {
        /// <summary>
        /// Only this key is marked for serialization; the other private fields stay at their
        /// defaults after Unity deserializes the object.
        /// </summary>
        [SerializeField, TextArea]
        private string m_unlocalisedValue = string.Empty;
        private bool m_structured;
        private bool m_AlwaysEnglish;
        private string m_localisedValue = string.Empty;
        private string m_language = string.Empty;

        public LocalisedString(string value, bool alwaysEnglish = false)
        {
            m_AlwaysEnglish = alwaysEnglish;
            // Going through the setter runs Init and Rebuild, so the localised text is ready as
            // soon as the object is constructed.
            Value = value;
        }

        public string UnlocalisedValue
        {
            get { return m_unlocalisedValue; }
        }

        public string Value
        {
            // Calls Rebuild before returning, which refreshes the text whenever m_language differs
            // from the current language name.
            get
            {
                Rebuild();
                return m_localisedValue;
            }

            set
            {
                m_unlocalisedValue = value;
                Init();
                Rebuild();
            }
        }

        void Init()
        {
            // Only a first guess; ParseInputStrings overwrites it based on the localised text.
            m_structured = this.UnlocalisedValue.Contains("{");
        }

        /// <summary>
        /// Picks the English lookup when m_AlwaysEnglish is set and the current-language lookup
        /// otherwise, then passes the result through ParseInputStrings.
        /// </summary>
        void Rebuild()
        {
            if (m_language != Localisation.GetCurrentLanguageName())
            {
                if (m_AlwaysEnglish)
                {
                    m_localisedValue = this.ParseInputStrings(Localisation.GetStringEnglish(m_unlocalisedValue));
                }
                else
                {
                    m_localisedValue = this.ParseInputStrings(Localisation.GetString(m_unlocalisedValue));
                }
            }
        }

        /// <summary>
        /// Replaces each "{name}" with "name", keeping the inner text exactly as written, and
        /// copies every other character through. A '{' with no later '}' is kept. Example: "Press
        /// {Jump} now" becomes "Press Jump now", and "a{b" stays "a{b".
        /// </summary>
        string ParseInputStrings(string localisedValue)
        {
            m_structured = localisedValue.Contains("{");

            if (m_structured)
            {
                System.Text.StringBuilder rebuildString = new System.Text.StringBuilder();

                for (int i = 0; i < localisedValue.Length; i++)
                {
                    char currentChar = localisedValue[i];

                    if (currentChar == '{')
                    {
                        // start hunting for a sub value
                        int toChar = localisedValue.IndexOf('}', i);

                        if (toChar != -1)
                        {
                            i++; // move past the '{'
                            string LookupName = localisedValue.Substring(i, toChar - i);
                            rebuildString.Append(LookupName);
                            // Places i on the '}' so the loop's increment steps past it.
                            i = toChar;
                        }
                        else
                        {
                            rebuildString.Append(currentChar);
                        }
                    }
                    else
                    {
                        rebuildString.Append(currentChar);
                    }
                }

                localisedValue = rebuildString.ToString();
            }
            else
            {
                return localisedValue;
            }

            return localisedValue;
        }
    }

    /// <summary>
    /// Binds one Text or InputField to the key it originally showed and rewrites that component
    /// with the localised string.
    /// </summary>
    public class MenuLocaliser : MonoBehaviour
    {
        public enum ComponentType
        {
            Text,
            InputField
        }

        public Component m_Item;
        public ComponentType m_Type;
        /// <summary>
        /// The lookup key passed to LocalisedString; it is never replaced by the localised result.
        /// </summary>
        public string m_OriginalText;
        private LocalisedString m_Localiser;
        /// <summary>
        /// Built lazily by ValidateFixingFunction from m_Type, and stays null while m_Item is null.
        /// </summary>
        VoidDelegate m_FixingFunction = null;

        /// <summary>
        /// The cached LocalisedString is dropped, so the next fix builds one for the new key.
        /// </summary>
        public void SetOriginalText(string text)
        {
            m_OriginalText = text;
            m_Localiser = null;

            ValidateFixingFunction();

            if (m_FixingFunction != null)
            {
                m_FixingFunction();
            }
        }

        /// <summary>
        /// Includes inactive objects. The font pass then covers every Text under root, including
        /// ones skipped by the localiser pass.
        /// </summary>
        public static void LocalizeMenu(GameObject root)
        {
            LocalizeMenuType<UnityEngine.UI.Text>(root, ComponentType.Text);

            if (FontLocaliser.Exists)
            {
                // now go through and handle the fonts of all texts
                UnityEngine.UI.Text[] unhandledTexts = root.GetComponentsInChildren<UnityEngine.UI.Text>(true);
                for (int textIdx = 0, imax = unhandledTexts.Length; textIdx < imax; ++textIdx)
                {
                    FontLocaliser.Instance.LocaliseText(unhandledTexts[textIdx]);
                }
            }
        }

        /// <summary>
        /// Gathers the instance ids of components that already have a MenuLocaliser, then adds one
        /// to each remaining component of the type, except those whose object carries
        /// DeviceSpecificText.
        /// </summary>
        private static void LocalizeMenuType<CompType>(GameObject root, ComponentType typeID)
            where CompType : Component
        {
            CompType[] all = root.GetComponentsInChildren<CompType>(true);
            MenuLocaliser[] handled = root.GetComponentsInChildren<MenuLocaliser>(true);

            HashSet<int> ids = new HashSet<int>();

            int count = handled.Length;
            for (int i = 0; i < count; ++i)
            {
                ids.Add(handled[i].m_Item.GetInstanceID());
            }

            count = all.Length;
            for (int i = 0; i < count; ++i)
            {
                CompType comp = all[i];
                int id = comp.GetInstanceID();
                if (!ids.Contains(id) && comp.gameObject.GetComponent<DeviceSpecificText>() == null)
                {
                    MenuLocaliser loc = comp.gameObject.AddComponent<MenuLocaliser>();
                    // AddComponent on an active object runs OnEnable before this line, while
                    // m_Item is still null, so nothing is written until Init binds the item.
                    loc.Init(comp, typeID);
                    ids.Add(id);
                }
            }
        }

        /// <summary>
        /// The item and type must be set before the text is read and the fixing function is built.
        /// With a Text or InputField type and a non-null item, the function always exists by the
        /// call below.
        /// </summary>
        private void Init(Component item, ComponentType itemType)
        {
            m_Item = item;
            m_Type = itemType;

            m_OriginalText = GetInitialTextFromTarget();

            ValidateFixingFunction();
            m_FixingFunction();
        }

        /// <summary>
        /// Rewrites the text on every enable, so a language change is picked up when the object is
        /// shown again.
        /// </summary>
        void OnEnable()
        {
            ValidateFixingFunction();

            if (m_FixingFunction != null)
            {
                m_FixingFunction();
            }
        }

        /// <summary>
        /// Binds only once, so a later change to m_Type does not switch the function used.
        /// </summary>
        private void ValidateFixingFunction()
        {
            if (m_FixingFunction == null && m_Item != null)
            {
                switch (m_Type)
                {
                    case ComponentType.Text:
                        m_FixingFunction += this.FixText;
                        break;

                    case ComponentType.InputField:
                        m_FixingFunction += this.FixInputField;
                        break;
                }
            }
        }

        string GetInitialTextFromTarget()
        {
            switch (m_Type)
            {
                case ComponentType.Text:
                    return ((UnityEngine.UI.Text)m_Item).text;

                case ComponentType.InputField:
                    return ((UnityEngine.UI.InputField)m_Item).text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Creates the LocalisedString on first use. An AlwaysEnglish component on this object
        /// selects the English table.
        /// </summary>
        string GetLocalisedText()
        {
            if (m_Localiser == null)
            {
                m_Localiser = new LocalisedString(m_OriginalText, GetComponent<AlwaysEnglish>() != null);
            }

            return m_Localiser.Value;
        }

        /// <summary>
        /// The key stays in m_OriginalText, so running this again just writes the same localised
        /// text.
        /// </summary>
        private void FixText()
        {
            UnityEngine.UI.Text text = m_Item as UnityEngine.UI.Text;
            text.text = GetLocalisedText();
        }

        private void FixInputField()
        {
            UnityEngine.UI.InputField input = m_Item as UnityEngine.UI.InputField;
            input.text = GetLocalisedText();
        }
    }
}
