/*
 * Swaps UI Text fonts per language using inspector-authored lists that map an original font to a
 * replacement font and size scale. HandleBoot normalises the language names, selects the English
 * list, then follows Localisation language changes to choose the active list. LocaliseText applies
 * the active list to one Text.
 */
using UnityEngine;
using UnityEngine.UI;
using Discord;
using System;
using System.Globalization;
using System.Collections.Generic;


public class FontLocaliser : DiscordSystem<FontLocaliser>
{

    [Serializable]
    public class FontLanguageItem
    {
        public Font m_Original;
        public Font m_Replacement;
        /// <summary>
        /// Multiplies the original size; e.g. scale 1.25 on a 20-point original gives
        /// RoundToInt(25.0) = 25.
        /// </summary>
        public float m_Scale;
    }

    [Serializable]
    public class FontLanguage
    {
        public string m_LanguageName;

        public List<FontLanguageItem> m_Items = new List<FontLanguageItem>();
    }

    public List<FontLanguage> m_Mappings = new List<FontLanguage>();

    /// <summary>
    /// Null until HandleBoot runs, and stays null if no English list exists; LocaliseText reads it,
    /// so call it only after HandleBoot.
    /// </summary>
    private FontLanguage m_Current = null;

    public void LocaliseText(Text target)
    {
        FontLocaliseInfo originalFont = target.GetComponent<FontLocaliseInfo>();

        Font originalFontFace = target.font;
        float originalFontSize = target.fontSize;

        if (originalFont != null)
        {
            originalFontFace = originalFont.font;
            originalFontSize = originalFont.size;
        }
        else
        {
            // The first visit records the Text's current font and size; later visits read them
            // back, so repeated language switches scale from the original rather than from an
            // already scaled size.
            originalFont = target.gameObject.AddComponent<FontLocaliseInfo>();
            originalFont.font = originalFontFace;
            originalFont.size = originalFontSize;
        }

        int mappingCount = m_Current.m_Items.Count;
        for (int i = 0; i < mappingCount; ++i)
        {
            FontLanguageItem item = m_Current.m_Items[i];

            // Matched against the recorded original, not target.font; if several items match, the
            // last one wins, and with no match the Text is left as it is.
            if (item.m_Original == originalFontFace)
            {
                target.font = item.m_Replacement;
                target.fontSize = Mathf.RoundToInt(item.m_Scale * originalFontSize);
            }
        }
    }

    /// <summary>
    /// The names are upper-cased first, so GetLanguage (which upper-cases only the query) finds a
    /// mapping authored in any case, English included.
    /// </summary>
    public void HandleBoot()
    {
        int count = m_Mappings.Count;
        for (int i = 0; i < count; ++i)
        {
            m_Mappings[i].m_LanguageName = m_Mappings[i].m_LanguageName.ToUpper(CultureInfo.InvariantCulture);
        }

        // Applied directly before subscribing so m_Current is set even if no language change ever
        // arrives.
        OnLanguageChange("ENGLISH"); // Set the default to english.

        Localisation.OnLanguageChange += OnLanguageChange;
    }

    private FontLanguage GetLanguage(string name)
    {
        // Invariant upper-casing keeps culture-specific casing rules from changing the match.
        string nameUpper = name.ToUpper(CultureInfo.InvariantCulture);

        int count = m_Mappings.Count;
        for (int i = 0; i < count; ++i)
        {
            if (nameUpper.Equals(m_Mappings[i].m_LanguageName))
            {
                return m_Mappings[i];
            }
        }

        return null;
    }

    private void OnLanguageChange(string newLanguage)
    {
        FontLanguage newFontLanguage = GetLanguage(newLanguage);

        // Unknown languages, or an AlwaysEnglish component on this system's GameObject, fall back
        // to the English list, which may itself be null.
        if (newFontLanguage == null || gameObject.GetComponent<AlwaysEnglish>() != null)
        {
            newFontLanguage = GetLanguage("ENGLISH");
        }

        m_Current = newFontLanguage;
    }
}
