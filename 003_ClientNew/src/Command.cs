using RALDARO.ClientNew.Engine;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class Command
{
    public static Image btn0left;
    public static Image btn0mid;
    public static Image btn0right;
    public static Image btn1left;
    public static Image btn1mid;
    public static Image btn1right;
    public string caption2;

    public Command(string text, int value, Char charFocus)
    {
    }

    public Command(string text, GameCanvas gameCanvas, int value, string[] texts)
    {
    }

    public Command(string text, GameCanvas gameCanvas, int value1, short value2)
    {
    }
}
