using System;

namespace RALDARO.ClientNew.GameplayModes;

/// <summary>
/// Boss rules of the game mode: which characters count as bosses, and the notices the server
/// sends about them.
/// </summary>
public class ElleViaMode
{
    public static void CheckBossNotice(string text)
    {
        throw new NotImplementedException();
    }

    public static bool isBoss(Char c)
    {
        throw new NotImplementedException();
    }
}
