using System;

namespace RALDARO.ClientNew.GameplayModes;

/// <summary>
/// Boss rules of the game mode: which characters count as bosses, and the notices the server
/// sends about them.
/// </summary>
public class ElleViaMode
{
    /// <summary>
    /// The last server notice that speaks of a boss, or null.
    /// </summary>
    public static string lastBossNotice;

    public static void CheckBossNotice(string text)
    {
        if (text.Contains("boss", StringComparison.OrdinalIgnoreCase))
        {
            lastBossNotice = text;
        }
    }

    /// <summary>
    /// A character is a boss when the last boss notice names it.
    /// </summary>
    public static bool isBoss(Char c)
    {
        string name = c?.cName?.Trim();
        return !string.IsNullOrEmpty(name) && lastBossNotice != null && lastBossNotice.Contains(name, StringComparison.OrdinalIgnoreCase);
    }
}
