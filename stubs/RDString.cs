// Stand-in for the game's RDString (not the game): one language and its font data.
using UnityEngine;

public class FontData
{
    public Font font = new Font();
}

public static class RDString
{
    public static SystemLanguage language = SystemLanguage.English;
    public static FontData GetFontDataForLanguage(SystemLanguage language) => new FontData();
}
