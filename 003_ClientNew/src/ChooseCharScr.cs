using System;

public class ChooseCharScr
{
    public static PlayerData[] playerData;

    public void switchToMe()
    {
        throw new NotImplementedException();
    }

    public void updateChooseCharacter(byte value)
    {
        throw new NotImplementedException();
    }
}
