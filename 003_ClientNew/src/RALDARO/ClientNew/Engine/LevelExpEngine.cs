using System;

namespace RALDARO.ClientNew.Engine;

/// <summary>
/// Turns a total experience into the level it reaches and the percent done of the next one.
/// </summary>
public class LevelExpEngine
{
    public static (int level, double percent) CalculateLevelAndExp(long exp)
    {
        throw new NotImplementedException();
    }
}
