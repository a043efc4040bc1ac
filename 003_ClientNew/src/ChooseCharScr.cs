using System;

public class ChooseCharScr
{
    public static PlayerData[] playerData;

    /// <summary>
    /// How many of playerData the screen lists; the selection starts at the first.
    /// </summary>
    public int nChar;
    public int indexSelect;

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }

    public void updateChooseCharacter(byte value)
    {
        nChar = value;
        indexSelect = 0;
    }
}
