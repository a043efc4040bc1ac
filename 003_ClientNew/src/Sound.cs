using System;

public class Sound
{
    public static void sTopSoundBG(int value)
    {
        throw new NotImplementedException();
    }
}
