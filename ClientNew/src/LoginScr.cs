/*
 * Login screen state: static login flags, times and server name, plus user and password text
 * fields; switchToMe makes this the current screen.
 */
using System;

public class LoginScr
{
    public static long currTimeLogin;
    public static bool isContinueToLogin;
    public static bool isLoggingIn;
    public static bool isUpdateData;
    public static bool isUpdateItem;
    public static long lastTimeLogin;
    public static string serverName;
    public static short timeLogin;
    public bool isLogin2;
    public TField tfPass;
    public TField tfUser;

    public LoginScr()
    {
        tfUser = new TField();
        tfPass = new TField();
        // The password field gets the password input type, unlike the user field.
        tfPass.setIputType(TField.INPUT_TYPE_PASSWORD);
    }

    public void switchToMe()
    {
        RALDARO.ClientNew.Engine.GameCanvas.currentScreen = this;
    }
}
