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

    public void DoneCrackBallScr(short[] ids)
    {
        throw new NotImplementedException();
    }

    public void SetCrackBallScr(short[] ids, byte isBa, int clanBallTime, short value)
    {
        throw new NotImplementedException();
    }
}
