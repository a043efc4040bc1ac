using System;

public class TransportScr
{
    private static TransportScr instance;
    public long curr;
    public long last;
    public short maxTime;
    public int time;
    public sbyte type;

    /// <summary>
    /// Creates the one shared instance on first call, without locking.
    /// </summary>
    public static TransportScr gI()
    {
        if (instance == null)
            instance = new TransportScr();
        return instance;
    }

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }
}
