using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This is a hack for PS4 offline achievements. There's no support for multiple languages.
/// So, we get the texts for all languages from here.
/// </summary>
public class LocalizedTextsAllLanguages
{
    /// <summary>
    /// Language codes that each key may be stored under in LanguageKeyAll.Texts.
    /// </summary>
    public static string[] SupportedLanguages = new string[] { "en", "fr", "it", "de", "es", "ja", "zh-CN" };

    //List of keys that we support for the trophies
    public static List<string> LocalizedKeys = new List<string>()
    {
        "PLAYING_RANKED_MATCH",
        "STAT_RANKED_WINS",
        "STAT_RANKED_ELO",
        "STAT_OFFLINE_AI_WINS",
        "STAT_ONLINE_1V1_WINS",
        "STAT_ARCADE_TOWERS_COMPLETED",
        "PLAYING_COUCH_MATCH", //this one might not be localized but it's ok.
        // presences
        "PLAYING_ARCADE_EASY_MATCH",
        "PLAYING_ARCADE_MEDIUM_MATCH",
        "PLAYING_ARCADE_HARD_MATCH",
        "PLAYING_VS_AI",
        "PRACTICING_ADVANCED_SKILLS",
        "WAITING_IN_ONLINE_PRIVATE_LOBBY",
        "IN_MAIN_MENU",
        "PLAYING_ONLINE_MATCH",
        "PRACTICING",
        "PLAYING_RANKED_MATCH",

        "DELETE_CORRUPT_DATA_PS4",
        "DELETE_CORRUPT_MATCHREPLAY_PS4",
        
        "PRIVATE_LOBBY",
        "PRIVATE_LOBBY_FRIENDS"
    };

    /// <summary>
    /// Falls back to Localization.Get in the current language, with an error logged, when the key
    /// or the language is missing. It never returns null because of a miss here.
    /// </summary>
    public static string Get(string key, string language)
    {
        if (LanguageKeyAll.Texts.ContainsKey(key))
        {
            if (LanguageKeyAll.Texts[key].ContainsKey(language))
            {
                return LanguageKeyAll.Texts[key][language];
            }
            else
            {
                Debug.LogError("Language not found for all languages dictionary: " + language);
                return Localization.Get(key);
            }
        }

        Debug.LogError("Key not found for all languages dictionary: " + key);
        return Localization.Get(key);
    }

}
