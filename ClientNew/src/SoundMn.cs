using System;

/// <summary>
/// The game's sound effects, each played through Sound by its own name (the file sound/&lt;name&gt;),
/// and the rain loop, background sound RAIN.
/// </summary>
public class SoundMn
{
    private static readonly string[] names = { "explode_1", "gong", "HP_MPup", "rain", "taitaoPause" };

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
        Sound.play("explode_1");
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
        Sound.play("gong");
    }

    public void HP_MPup()
    {
        Sound.play("HP_MPup");
    }

    /// <summary>
    /// Reads every sound's clip ahead of play. No file is named per map, so every map loads the
    /// same set.
    /// </summary>
    public void loadSound(int mapID)
    {
        for (int i = 0; i < names.Length; i++)
            Sound.getClip(names[i]);
    }

    public void rain()
    {
        Sound.playBG(RAIN, "rain");
    }

    /// <summary>Stops the background sounds; effects played once end by themselves.</summary>
    public void stopAll()
    {
        Sound.stopAllBG();
    }

    public void taitaoPause()
    {
        Sound.play("taitaoPause");
    }
}
