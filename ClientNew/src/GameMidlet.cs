/*
 * Static connection settings: IP and PORT take ServerConfig's Host and Port when the type is
 * initialised.
 */
using RALDARO.ClientNew.Engine;

public class GameMidlet
{
    public static GameCanvas gameCanvas;
    public static string IP = ServerConfig.Host;
    public static int PORT = ServerConfig.Port;
    public static string VERSION;
}
