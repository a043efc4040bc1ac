/*
 * A lazily made single screen that switchToMe installs as the canvas's current screen.
 */
using System;

public class CreateCharScr
{
    public static CreateCharScr instance;
    public static bool isCreateChar;

    public static CreateCharScr gI()
    {
        if (instance == null)
            instance = new CreateCharScr();
        return instance;
    }

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }
}
