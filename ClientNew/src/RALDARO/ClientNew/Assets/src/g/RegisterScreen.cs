using System;

namespace RALDARO.ClientNew.Assets.src.g;

/// <summary>
/// The registration screen command 42 opens.
/// </summary>
public class RegisterScreen
{
    public RegisterScreen(sbyte type)
    {
        // Nothing here draws the screen, so the server's type byte is not kept.
    }

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }
}
