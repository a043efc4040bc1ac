using System;

public class Sound
{
    public static void sTopSoundBG(int id)
    {
        throw new NotImplementedException();
    }
}
