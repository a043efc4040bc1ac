using System;

public class SoundMn
{
    private static SoundMn instance;
    public static int RAIN;

    public static SoundMn gI()
    {
        if (instance == null)
            instance = new SoundMn();
        return instance;
    }

    public void explode_1()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// The options screen reads its texts from the current state when drawn, so no text is kept
    /// here to rebuild.
    /// </summary>
    public void getStrOption()
    {
    }

    public void gong()
    {
        throw new NotImplementedException();
    }

    public void HP_MPup()
    {
        throw new NotImplementedException();
    }

    public void loadSound(int mapID)
    {
        throw new NotImplementedException();
    }

    public void rain()
    {
        throw new NotImplementedException();
    }

    public void stopAll()
    {
        throw new NotImplementedException();
    }

    public void taitaoPause()
    {
        throw new NotImplementedException();
    }
}
