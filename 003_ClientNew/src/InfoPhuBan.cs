using System;

public class InfoPhuBan
{
    public int maxLife;

    public InfoPhuBan(int value1, int value2, string text1, string text2, int value3, int value4)
    {
    }

    public void updateLife(int value1, int value2, int value3)
    {
        throw new NotImplementedException();
    }

    public void updatePoint(int value1, int value2, int value3)
    {
        throw new NotImplementedException();
    }

    public void updateTime(int value, int time)
    {
        throw new NotImplementedException();
    }
}
