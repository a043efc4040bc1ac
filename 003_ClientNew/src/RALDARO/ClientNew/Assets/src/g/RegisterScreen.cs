using System;

namespace RALDARO.ClientNew.Assets.src.g;

/// <summary>
/// The registration screen command 42 opens, with the type byte the server sent.
/// </summary>
public class RegisterScreen
{
    public sbyte type;

    public RegisterScreen(sbyte type)
    {
        this.type = type;
    }

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }
}
