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

    public void DoneCrackBallScr(short[] values)
    {
        throw new NotImplementedException();
    }

    public void SetCrackBallScr(short[] values, byte isBa, int clanBallTime, short value)
    {
        throw new NotImplementedException();
    }
}
