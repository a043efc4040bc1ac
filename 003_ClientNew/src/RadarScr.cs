using System;

public class RadarScr
{
    private static RadarScr instance;
    public static MyVector list = new MyVector();
    public static MyVector listUse = new MyVector();

    public static RadarScr gI()
    {
        if (instance == null)
            instance = new RadarScr();
        return instance;
    }

    public static void SetListUse()
    {
        throw new NotImplementedException();
    }

    public static void SetNum(int value1, int value2)
    {
        throw new NotImplementedException();
    }

    public void SetRadarScr(MyVector list, int value, short count)
    {
        throw new NotImplementedException();
    }

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }
}
