using System;

namespace RALDARO.ClientNew.Engine;

/// <summary>
/// Turns a total experience into the level it reaches and the percent done of the next one.
/// </summary>
public class LevelExpEngine
{
    public static (int level, double percent) CalculateLevelAndExp(long exp)
    {
        // Nothing the server sends holds the experience each level needs, so the curve is chosen
        // here: level L starts at 100 * (L - 1)^2 experience. percent is in hundredths of a percent
        // (0 to 10000), the scale the HUD divides by 100. Example: 150 experience is level 2 at 1666.
        if (exp <= 0)
            return (1, 0);
        int level = (int)Math.Sqrt(exp / 100.0) + 1;
        long start = 100L * (level - 1) * (level - 1);
        long next = 100L * level * level;
        return (level, Math.Floor((exp - start) * 10000.0 / (next - start)));
    }
}
