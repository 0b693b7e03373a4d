/*
 * Holds a fixed table of display strings, built once by the static constructor and keyed first by
 * an uppercase underscored text key and then by a language code. Each of the 20 keys carries the
 * same seven codes: en, fr, it, de, es, ja and zh-CN. Callers read Texts[key][code]. The indexer
 * throws KeyNotFoundException for an unknown key or code, so lookups built from outside input need
 * TryGetValue. Nothing here falls back to English when a code is missing.
 */
using System.Collections.Generic;

public static class LanguageKeyAll
{
    /// <summary>
    /// Public and writable, so any code can replace or change the table after the constructor fills
    /// it. Keys and codes use the default string comparer, which is ordinal and case-sensitive, so
    /// "en" matches but "EN" or "zh-cn" does not.
    /// </summary>
    public static Dictionary<string, Dictionary<string, string>> Texts;

    /// <summary>
    /// Runs once, before the first access to Texts. Dictionary.Add throws on a repeated key, so a
    /// key added twice here makes the type initializer fail, and every later use of the class then
    /// throws TypeInitializationException.
    /// </summary>
    static LanguageKeyAll()
    {
        // The table is filled in a local and published only at the end, so Texts is never seen
        // half built.
        Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();
        // Each entry pairs a key with its own inner dictionary of translations. The inner
        // collection initializers also call Add, so a language code listed twice in one block
        // fails the same way as a repeated outer key.
        result.Add("PRIVATE_LOBBY", new Dictionary<string, string>
        {
            { "en", "Private Lobby" },
            { "fr", "Salon priv\u00e9" },
            { "it", "Lobby privata" },
            { "de", "Privater Raum" },
            { "es", "Sala privada" },
            { "ja", "\u30d7\u30e9\u30a4\u30d9\u30fc\u30c8\u30ed\u30d3\u30fc" },
            { "zh-CN", "\u79c1\u4eba\u623f\u95f4" }
        });
        // The English texts of the PLAYING_, PRACTICING and IN_MAIN_MENU keys read as short status
        // lines that describe what the player is currently doing.
        result.Add("PLAYING_ONLINE_MATCH", new Dictionary<string, string>
        {
            { "en", "Playing Online Match" },
            { "fr", "Joue \u00e0 un match en ligne" },
            { "it", "\u00c8 in un incontro online" },
            { "de", "Spielt ein Online Match" },
            { "es", "Jugando partida en l\u00ednea" },
            { "ja", "\u30aa\u30f3\u30e9\u30a4\u30f3\u30de\u30c3\u30c1\u3092\u30d7\u30ec\u30a4\u4e2d" },
            { "zh-CN", "\u6b63\u5728\u8fdb\u884c\u5728\u7ebf\u6bd4\u8d5b" }
        });
        result.Add("PRACTICING", new Dictionary<string, string>
        {
            { "en", "Practicing" },
            { "fr", "S\u2019entra\u00eene" },
            { "it", "Si sta allenando" },
            { "de", "Trainiert" },
            { "es", "Practicando" },
            { "ja", "\u30c8\u30ec\u30fc\u30cb\u30f3\u30b0\u30e2\u30fc\u30c9\u3067\u7df4\u7fd2\u4e2d" },
            { "zh-CN", "\u6b63\u5728\u7ec3\u4e60" }
        });
        result.Add("IN_MAIN_MENU", new Dictionary<string, string>
        {
            { "en", "In Main Menu" },
            { "fr", "Est dans le menu principal" },
            { "it", "\u00c8 nel menu" },
            { "de", "im Hauptmen\u00fc" },
            { "es", "En men\u00fa principal" },
            { "ja", "\u30e1\u30a4\u30f3\u30e1\u30cb\u30e5\u30fc" },
            { "zh-CN", "\u5728\u4e3b\u83dc\u5355\u754c\u9762" }
        });
        // The key name says lobby, but the English value is only the word "Friends". Callers must
        // pass this exact key string to get that label.
        result.Add("PRIVATE_LOBBY_FRIENDS", new Dictionary<string, string>
        {
            { "en", "Friends" },
            { "fr", "Amis" },
            { "it", "Amici" },
            { "de", "Freunde" },
            { "es", "Amigos" },
            { "ja", "\u30d5\u30ec\u30f3\u30c9" },
            { "zh-CN", "\u79c1\u4eba\u623f\u95f4" }
        });
        result.Add("PLAYING_RANKED_MATCH", new Dictionary<string, string>
        {
            { "en", "Competing in Ranked Match" },
            { "fr", "Joue \u00e0 un match class\u00e9" },
            { "it", "Gareggiare il una partita classificata" },
            { "de", "spielt ein Ranglistenmatch" },
            { "es", "Competir en una partida clasificatoria" },
            { "ja", "\u30e9\u30f3\u30af\u30de\u30c3\u30c1\u4e2d" },
            { "zh-CN", "\u5728\u6392\u4f4d\u6bd4\u8d5b\u4e2d" }
        });
        // The STAT_ keys hold only label text for counters and ratings. No numbers are stored in
        // this table.
        result.Add("STAT_RANKED_WINS", new Dictionary<string, string>
        {
            { "en", "Ranked Wins" },
            { "fr", "Victoires class\u00e9es" },
            { "it", "Vincite classificate" },
            { "de", "Ranglistensiege" },
            { "es", "Clasificatorias ganadas" },
            { "ja", "\u30e9\u30f3\u30af\u30de\u30c3\u30c1 \u52dd\u5229\u6570" },
            { "zh-CN", "\u6392\u4f4d\u8d5b\u80dc\u5229" }
        });
        result.Add("STAT_RANKED_ELO", new Dictionary<string, string>
        {
            { "en", "Ranked ELO" },
            { "fr", "Elo class\u00e9s" },
            { "it", "ELO classificato" },
            { "de", "Ranglisten ELO" },
            { "es", "ELO de clasificatorias" },
            { "ja", "\u30e9\u30f3\u30af\u30de\u30c3\u30c1 ELO" },
            { "zh-CN", "\u6392\u4f4d\u7b49\u7ea7\u5206" }
        });
        result.Add("STAT_OFFLINE_AI_WINS", new Dictionary<string, string>
        {
            { "en", "Offline Wins vs AI" },
            { "fr", "Victoires hors-ligne contre IA" },
            { "it", "Vittorie offline contro l'AI" },
            { "de", "Offline Siege vs KI" },
            { "es", "Victorias contra la IA sin conexi\u00f3n" },
            { "ja", "\u30aa\u30d5\u30e9\u30a4\u30f3 \u5bfeAI\u6226\u52dd\u5229\u6570" },
            { "zh-CN", "\u79bb\u7ebf\u6218\u80dc\u7535\u8111\u6570" }
        });
        result.Add("STAT_ONLINE_1V1_WINS", new Dictionary<string, string>
        {
            { "en", "1v1 Online Wins" },
            { "fr", "Victoires en ligne 1v1" },
            { "it", "Vittorie offline 1v1" },
            { "de", "1v1 Online Siege" },
            { "es", "Victorias en l\u00ednea uno contra uno" },
            { "ja", "\u500b\u4eba\u6226(\u30aa\u30f3\u30e9\u30a4\u30f3)  \u52dd\u5229\u6570" },
            { "zh-CN", "\u5728\u7ebf\u4e00\u5bf9\u4e00\u80dc\u5229" }
        });
        result.Add("STAT_ARCADE_TOWERS_COMPLETED", new Dictionary<string, string>
        {
            { "en", "Arcade Towers Completed" },
            { "fr", "Tours d'arcade termin\u00e9es" },
            { "it", "Torri arcade completate" },
            { "de", "Arcade T\u00fcrme abgeschlossen" },
            { "es", "Torres arcade completadas" },
            { "ja", "\u30a2\u30fc\u30b1\u30fc\u30c9\u30bf\u30ef\u30fc \u30af\u30ea\u30a2\u56de\u6570" },
            { "zh-CN", "\u8857\u673a\u5854\u5b8c\u6210\u6570" }
        });
        // The key says COUCH_MATCH while the English text says "Couch Fighting", so the key and
        // the displayed wording need not match word for word.
        result.Add("PLAYING_COUCH_MATCH", new Dictionary<string, string>
        {
            { "en", "Couch Fighting" },
            { "fr", "Fait une partie relax" },
            { "it", "Combattimento da divano" },
            { "de", "spielt ein lokales Match" },
            { "es", "Combate con tus amigos" },
            { "ja", "\u30ab\u30b8\u30e5\u30a2\u30eb\u30de\u30c3\u30c1\u4e2d" },
            { "zh-CN", "\u6c99\u53d1\u5927\u6218\u4e2d" }
        });
        // The three arcade keys differ only in the difficulty word: EASY, MEDIUM or HARD. A caller
        // can therefore assemble one from a difficulty name, for example "PLAYING_ARCADE_" +
        // "HARD" + "_MATCH".
        result.Add("PLAYING_ARCADE_EASY_MATCH", new Dictionary<string, string>
        {
            { "en", "Climbing Easy Arcade Tower" },
            { "fr", "Monte dans la tour d'arcade facile" },
            { "it", "Torre arcade arrampicata facile" },
            { "de", "erklimmt einfachen Arcade Turm" },
            { "es", "En la Torre arcade (f\u00e1cil)" },
            { "ja", "\u30a2\u30fc\u30b1\u30fc\u30c9\u30bf\u30ef\u30fc(\u30a4\u30fc\u30b8\u30fc) \u30d7\u30ec\u30a4\u4e2d" },
            { "zh-CN", "\u6500\u767b\u5bb9\u6613\u6a21\u5f0f\u8857\u673a\u5854" }
        });
        result.Add("PLAYING_ARCADE_MEDIUM_MATCH", new Dictionary<string, string>
        {
            { "en", "Climbing Medium Arcade Tower" },
            { "fr", "Monte dans la tour d'arcade moyenne" },
            { "it", "Torre arcade arrampicata medio" },
            { "de", "erklimmt mittleren Arcade Turm" },
            { "es", "En la Torre arcade (medio)" },
            { "ja", "\u30a2\u30fc\u30b1\u30fc\u30c9\u30bf\u30ef\u30fc(\u30ce\u30fc\u30de\u30eb) \u30d7\u30ec\u30a4\u4e2d" },
            { "zh-CN", "\u6500\u767b\u666e\u901a\u96be\u5ea6\u8857\u673a\u5854" }
        });
        result.Add("PLAYING_ARCADE_HARD_MATCH", new Dictionary<string, string>
        {
            { "en", "Climbing Hard Arcade Tower" },
            { "fr", "Monte dans la tour d'arcade difficile" },
            { "it", "Torre arcade arrampicata difficile" },
            { "de", "erklimmt schweren Arcade Turm" },
            { "es", "En la Torre arcade (dif\u00edcil)" },
            { "ja", "\u30a2\u30fc\u30b1\u30fc\u30c9\u30bf\u30ef\u30fc(\u30cf\u30fc\u30c9) \u30d7\u30ec\u30a4\u4e2d" },
            { "zh-CN", "\u6500\u767b\u56f0\u96be\u6a21\u5f0f\u8857\u673a\u5854" }
        });
        // PLAYING_VS_AI is the status line, while STAT_OFFLINE_AI_WINS above is the counter label.
        // The two are separate keys with separate translations.
        result.Add("PLAYING_VS_AI", new Dictionary<string, string>
        {
            { "en", "Fighting the AI" },
            { "fr", "Affronte l'IA" },
            { "it", "Combattimento contro l'AI" },
            { "de", "spielt gegen die KI" },
            { "es", "Contra la IA" },
            { "ja", "\u5bfeAI\u6226\u4e2d" },
            { "zh-CN", "\u5bf9\u6218\u7535\u8111" }
        });
        result.Add("PRACTICING_ADVANCED_SKILLS", new Dictionary<string, string>
        {
            { "en", "Practicing advanced skills" },
            { "fr", "S'exerce aux capacit\u00e9s avanc\u00e9es" },
            { "it", "Pratica con le abilit\u00e0 avanzate" },
            { "de", "\u00fcbt fortgeschrittene Moves" },
            { "es", "Practicando habilidades avanzadas" },
            { "ja", "\u5fdc\u7528\u30b9\u30ad\u30eb\u3092\u7df4\u7fd2\u4e2d" },
            { "zh-CN", "\u7ec3\u4e60\u8fdb\u9636\u6280\u80fd" }
        });
        result.Add("WAITING_IN_ONLINE_PRIVATE_LOBBY", new Dictionary<string, string>
        {
            { "en", "Waiting in Online Private Lobby" },
            { "fr", "Attend dans un salon priv\u00e9" },
            { "it", "In attesa nella lobby privata online" },
            { "de", "wartet in privater Online Lobby" },
            { "es", "Esperando en la sala privada en l\u00ednea" },
            { "ja", "\u30d7\u30e9\u30a4\u30d9\u30fc\u30c8\u30ed\u30d3\u30fc\u30aa\u30f3\u30e9\u30a4\u30f3\u3067\u5f85\u3061\u53d7\u3051\u4e2d" },
            { "zh-CN", "\u5728\u7ebf\u79c1\u4eba\u623f\u95f4\u7b49\u5f85\u4e2d" }
        });
        result.Add("DELETE_CORRUPT_DATA_PS4", new Dictionary<string, string>
        {
            { "en", "Save Data Corrupted! Do you want to Delete it?" },
            { "fr", "Donn\u00e9es de sauvegarde corrompues \u00a0! Voulez-vous les supprimer\u00a0?" },
            { "it", "Dati di salvataggio corrotti! Vuoi cancellarli?" },
            { "de", "Speicherdaten besch\u00e4digt! M\u00f6chtest du sie l\u00f6schen?" },
            { "es", "\u00a1Los datos de guardado est\u00e1n da\u00f1ados! \u00bfQuieres borrarlos?" },
            { "ja", "\u30bb\u30fc\u30d6\u30c7\u30fc\u30bf\u304c\u7834\u640d\u3057\u3066\u3044\u307e\u3059\u3002\u524a\u9664\u3057\u307e\u3059\u304b\uff1f" },
            { "zh-CN", "\u4fdd\u5b58\u6570\u636e\u635f\u574f\uff01\u4f60\u60f3\u5220\u9664\u5b83\uff1f" }
        });
        // Uses the same pattern as the save-data prompt but for match replay data. Every
        // translation ends in a yes/no question, so the text reads as a confirmation prompt.
        result.Add("DELETE_CORRUPT_MATCHREPLAY_PS4", new Dictionary<string, string>
        {
            { "en", "Match Replay Data Corrupted! Do you want to Delete it?" },
            { "fr", "Donn\u00e9es de replay du match corrompues\u00a0! Voulez-vous les supprimer\u00a0?" },
            { "it", "Dati del replay della partita corrotti! Vuoi cancellarli?" },
            { "de", "Match Replay Daten besch\u00e4digt! M\u00f6chtest du sie l\u00f6schen?" },
            { "es", "\u00a1Los datos de la repetici\u00f3n de la partida est\u00e1n da\u00f1ados! \u00bfQuieres borrarlos?" },
            { "ja", "\u8a66\u5408\u306e\u30ea\u30d7\u30ec\u30a4\u30c7\u30fc\u30bf\u304c\u7834\u640d\u3057\u3066\u3044\u307e\u3059\u3002\u524a\u9664\u3057\u307e\u3059\u304b\uff1f" },
            { "zh-CN", "\u6bd4\u8d5b\u56de\u653e\u6570\u636e\u635f\u574f\uff01\u4f60\u60f3\u5220\u9664\u5b83\uff1f" }
        });
        // This single assignment publishes the finished table, with all 20 keys already in place.
        Texts = result;
    }
}
