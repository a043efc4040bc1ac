using System;

public class WorldWeatherEngine
{
    public static void Update()
    {
        throw new NotImplementedException();
    }
}
