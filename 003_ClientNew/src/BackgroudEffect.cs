using System;

public class BackgroudEffect
{
    public static short id_water1;
    public static bool isFog;
    public static int nCloud;

    public static void addEffect(int typeEffect)
    {
        throw new NotImplementedException();
    }

    public static void clearAll()
    {
        throw new NotImplementedException();
    }

    public static void clearWeatherEffects()
    {
        throw new NotImplementedException();
    }

    public static bool HasEffect(int typeEffect)
    {
        throw new NotImplementedException();
    }

    public static void removeEffectType(int typeEffect)
    {
        throw new NotImplementedException();
    }
}
