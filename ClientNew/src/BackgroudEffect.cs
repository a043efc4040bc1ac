using System;
using System.Collections.Generic;

public class BackgroudEffect
{
    public static short id_water1;
    public static bool isFog;
    public static int nCloud;
    /// <summary>
    /// The background effect types running in the map.
    /// </summary>
    public static List<int> vBgEffect = new List<int>();
    private static readonly int[] WEATHER_TYPES = { 0, 1, 3, 11, 12, 14 };

    public static void addEffect(int typeEffect)
    {
        // Each type runs once: adding one that runs already changes nothing.
        if (!vBgEffect.Contains(typeEffect))
            vBgEffect.Add(typeEffect);
    }

    public static void clearAll()
    {
        vBgEffect.Clear();
    }

    public static void clearWeatherEffects()
    {
        // The weather types KeyValueAction's "weather" sets: rain 0 and 12, autumn leaves 1, storm 3,
        // snow 11, fog 14.
        foreach (int type in WEATHER_TYPES)
            vBgEffect.Remove(type);
    }

    public static bool HasEffect(int typeEffect)
    {
        return vBgEffect.Contains(typeEffect);
    }

    public static void removeEffectType(int typeEffect)
    {
        vBgEffect.Remove(typeEffect);
    }
}
