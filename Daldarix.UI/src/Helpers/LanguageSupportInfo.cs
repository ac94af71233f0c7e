/*
 * Fixed tables of the cultures the application offers, together with the names used to choose help
 * and tutorial content for each. SupportedLanguages returns one of two read-only lists, selected
 * by its flag, that hold the same fourteen cultures in different orders. The two lookup methods
 * turn a culture into a help language name or a short tutorial code. When a culture has no entry,
 * they fall back to the English default and log an error.
 */
using Daldarix.Common.Base.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Daldarix.UI.Helpers;

public static class LanguageSupportInfo
{
    /// <summary>
    /// Used only to report cultures that are missing from the lookup tables.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger();

    /// <summary>
    /// Gets a readonly collection of the supported languages.
    /// </summary>
    public static IEnumerable<CultureInfo> SupportedLanguages(bool is3DxWorks)
    {
        // Each call builds fresh CultureInfo objects. Both branches contain the same cultures with
        // en-US first, and only the order of the rest differs.
        if (is3DxWorks)
        {
            return new ReadOnlyCollection<CultureInfo>(new List<CultureInfo>()
            {
                new CultureInfo("en-US"),
                new CultureInfo("fr-FR"),
                new CultureInfo("ja-JP"),
                new CultureInfo("ko-KR"),
                new CultureInfo("ru-RU"),
                new CultureInfo("de-DE"),
                new CultureInfo("pt-BR"),
                new CultureInfo("zh-CN"),
                new CultureInfo("es-ES"),
                new CultureInfo("it-IT"),
                new CultureInfo("zh-TW"),
                new CultureInfo("cs-CZ"),
                new CultureInfo("pl-PL"),
                new CultureInfo("tr-TR"),
            });
        }

        return new ReadOnlyCollection<CultureInfo>(new List<CultureInfo>()
        {
            new CultureInfo("en-US"),
            new CultureInfo("cs-CZ"),
            new CultureInfo("es-ES"),
            new CultureInfo("fr-FR"),
            new CultureInfo("it-IT"),
            new CultureInfo("ja-JP"),
            new CultureInfo("ko-KR"),
            new CultureInfo("pl-PL"),
            new CultureInfo("ru-RU"),
            new CultureInfo("tr-TR"),
            new CultureInfo("de-DE"),
            new CultureInfo("zh-CN"),
            new CultureInfo("zh-TW"),
            new CultureInfo("pt-BR"),
        });
    }

    /// <summary>
    /// Keys match by CultureInfo equality, which compares culture names. Any CultureInfo for
    /// "fr-FR" therefore finds its entry, but the neutral "fr" does not.
    /// </summary>
    public static ReadOnlyDictionary<CultureInfo, string> HelpLanguageNames { get; } = new ReadOnlyDictionary<CultureInfo, string>(new Dictionary<CultureInfo, string>
    {
        {new CultureInfo("en-US"), "English"},
        {new CultureInfo("cs-CZ"), "Czech"},
        {new CultureInfo("es-ES"), "Spanish"},
        {new CultureInfo("fr-FR"), "French"},
        {new CultureInfo("it-IT"), "Italian"},
        {new CultureInfo("ja-JP"), "Japanese"},
        {new CultureInfo("ko-KR"), "Korean"},
        {new CultureInfo("pl-PL"), "Polish"},
        {new CultureInfo("ru-RU"), "Russian"},
        {new CultureInfo("tr-TR"), "Turkish"},
        {new CultureInfo("de-DE"), "German"},
        {new CultureInfo("zh-CN"), "Chinese-simplified"},
        {new CultureInfo("zh-TW"), "Chinese"},
        {new CultureInfo("pt-BR"), "Portuguese-brazilian"},
    });

    /// <summary>
    /// Most codes are the two-letter language part, but the Chinese and Brazilian Portuguese
    /// entries use region-based codes ("cn", "tw", "br"). For those, TwoLetterISOLanguageName would
    /// give a different value.
    /// </summary>
    public static ReadOnlyDictionary<CultureInfo, string> TutorialsLanguageNames { get; } = new ReadOnlyDictionary<CultureInfo, string>(new Dictionary<CultureInfo, string>
    {
        {new CultureInfo("en-US"), "en"},
        {new CultureInfo("cs-CZ"), "cs"},
        {new CultureInfo("es-ES"), "es"},
        {new CultureInfo("fr-FR"), "fr"},
        {new CultureInfo("it-IT"), "it"},
        {new CultureInfo("ja-JP"), "ja"},
        {new CultureInfo("ko-KR"), "ko"},
        {new CultureInfo("pl-PL"), "pl"},
        {new CultureInfo("ru-RU"), "ru"},
        {new CultureInfo("tr-TR"), "tr"},
        {new CultureInfo("de-DE"), "de"},
        {new CultureInfo("zh-CN"), "cn"},
        {new CultureInfo("zh-TW"), "tw"},
        {new CultureInfo("pt-BR"), "br"},
    });

    /// <summary>
    /// These fallbacks match the en-US entries of the two tables.
    /// </summary>
    public static readonly string DEFAULT_HELP_LANGUAGE = "English";
    public static readonly string DEFAULT_TUTORIAL_LANGUAGE = "en";

    public static string GetLanguageNameForHelp(CultureInfo cultureInfo)
    {
        // For example, de-DE returns "German", while en-GB has no entry, so an error is logged and
        // "English" is returned. A null culture makes TryGetValue throw ArgumentNullException.
        if (!HelpLanguageNames.TryGetValue(cultureInfo, out var langName))
        {
            langName = DEFAULT_HELP_LANGUAGE;
            Log.Error($"Couldn't determine tutorial URL for culture ({cultureInfo})! Falling back to {langName}.");
        }
        return langName;
    }

    public static string GetLanguageNameForTutorials(CultureInfo cultureInfo)
    {
        // For example, zh-CN returns "cn", while a neutral culture such as "de" is missing and
        // yields "en" along with an error log.
        if (!TutorialsLanguageNames.TryGetValue(cultureInfo, out var langName))
        {
            langName = DEFAULT_TUTORIAL_LANGUAGE;
            Log.Error($"Couldn't determine tutorial URL for culture ({cultureInfo})! Falling back to {langName}.");
        }
        return langName;
    }
}
