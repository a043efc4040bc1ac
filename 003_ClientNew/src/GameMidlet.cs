using RALDARO.ClientNew.Engine;

public class GameMidlet
{
    public static GameCanvas gameCanvas;
    public static string IP;
    public static int PORT;
    public static string VERSION;
}
