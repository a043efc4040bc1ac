namespace RALDARO.ClientNew.Infrastructure.Collections;

public static class Mathf
{
    /// <summary>
    /// Keeps value between min and max. Example: Clamp(0f, 0.0001f, 1f) gives 0.0001.
    /// </summary>
    public static float Clamp(float value, float min, float max)
    {
        if (value < min)
            return min;
        if (value > max)
            return max;
        return value;
    }
}
