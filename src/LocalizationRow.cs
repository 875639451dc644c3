/// <summary>
/// One translated text of the LoadLanguage reply and of the cache file.
/// </summary>
public class LocalizationRow
{
    public string Key;
    public string Content;
}
