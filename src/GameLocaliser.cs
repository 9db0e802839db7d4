/*
 * During pre-boot, converts the locale code reported by the UPlay system into a Localisation
 * language name and applies it. A null or empty code leaves the current language untouched, while
 * any unlisted code selects English. The chosen name still has to be in the localisation set's
 * supported list to take effect, since SetCurrentLanguage ignores other names.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

public class GameLocaliser : BootExtension
{
    public override void PreBoot()
    {
        SetLanguage(Singleton<UPlay>.Instance.GetLanguageCode());
    }

    private static Dictionary<string, int> CountryMap;

    private void SetLanguage(string localeCode)
    {
        // Returning here, unlike the default case, keeps whatever language is already set, which
        // is English at start.
        if (string.IsNullOrEmpty(localeCode))
        {
            return;
        }
        
        string language = null;

        // Exact, case-sensitive matching on the whole code: for example 'de-AT' or 'de-de' reaches
        // the default and gives English.
        switch (localeCode)
        {
            case "de-DE":
                {
                    language = "German";
                }
                break;
            
            case "es-ES":
                {
                    language = "Spanish";
                }
                break;
            
            case "es-MX":
                {
                    language = "Latin American Spanish";
                }
                break;
            
            case "fr-FR":
                {
                    language = "French";
                }
                break;
            
            case "it-IT":
                {
                    language = "Italian";
                }
                break;
            
            case "ja-JP":
                {
                    language = "Japanese";
                }
                break;
            
            // Either spelling of the Korean code selects Korean.
            case "ko-KO":
            case "ko-KR":
                {
                    language = "Korean";
                }
                break;

            case "pt-BR":
                {
                    language = "Brazilian Portuguese";
                }
                break;
            
            case "ru-RU":
                {
                    language = "Russian";
                }
                break;

            case "zh-CN":
                {
                    language = "Simplified Chinese";
                }
                break;
            
            case "zh-TW":
                {
                    language = "Traditional Chinese";
                }
                break;
            
            // Every unlisted code selects English, which also switches back from another language
            // if one was set earlier.
            default:
                {
                    language = "English";
                }
                break;
        }

        // Apply language.
        Localisation.SetCurrentLanguage(language);
    }
}
