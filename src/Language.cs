global using SupportLanguage = Language;
global using LanguageType = Language;

/// <summary>
/// The language the game is built for (GameEnviroment.CurLanguage); windows compare against it to
/// pick texts, fonts and offers. SupportLanguage and LanguageType name the same enum.
/// </summary>
public enum Language
{
    English,
    Chinese,
    ChineseSimplified,
    zh_cn,
    kr,
    Thailand,
    Indonesian,
    Afrikaans,
    JSON,
}
