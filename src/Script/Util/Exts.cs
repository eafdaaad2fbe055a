namespace Script.Util;

public static class Exts
{
    /// <summary>
    /// Writes the value's text to the mod's log and returns the value unchanged.
    /// </summary>
    public static T Log<T>(this T value)
    {
        Main.Logger.Log(value?.ToString());
        return value;
    }
}
