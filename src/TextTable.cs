using UnityEngine;

/// <summary>
/// Makes the texts of the build's language (GameEnviroment.LanguageStr, shipped as
/// Resources/&lt;language&gt; in "Key = text" lines) the ones Localization hands to the windows.
/// </summary>
public class TextTable
{
    public TextTable()
    {
        string language = GameEnviroment.Instance.LanguageStr;
        TextAsset asset = Resources.Load(language) as TextAsset;
        if (asset != null)
        {
            Localization.Set(language, asset.bytes);
        }
    }
}
