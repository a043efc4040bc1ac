using System;

public class ChooseCharScr
{
    public static PlayerData[] playerData;

    /// <summary>
    /// How many of playerData the screen lists.
    /// </summary>
    public int nChar;

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }

    public void updateChooseCharacter(byte value)
    {
        nChar = value;
    }
}
