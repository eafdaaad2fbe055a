namespace Script.Util;

/// <summary>
/// Debugging helpers for scripts; it holds none yet.
/// </summary>
public static class Debug
{
}
