using System;

public class CrackBallScr
{
    private static CrackBallScr instance;

    public static CrackBallScr gI()
    {
        if (instance == null)
            instance = new CrackBallScr();
        return instance;
    }

    public short[] idBalls;
    public short[] idResults;

    /// <summary>
    /// The cracked balls' results; the screen stays open to show them.
    /// </summary>
    public void DoneCrackBallScr(short[] ids)
    {
        idResults = ids;
    }

    public void SetCrackBallScr(short[] ids, byte isBa, int clanBallTime, short value)
    {
        idBalls = ids;
        idResults = null;
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }
}
