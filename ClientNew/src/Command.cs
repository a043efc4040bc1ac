/*
 * A menu entry made of a caption, an action id and one payload in p. The payload is a character, a
 * string array or a boxed short depending on the constructor, so a reader must cast it back to
 * that type. The button images are static and shared by every command.
 */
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
    public string caption;
    public int idAction;
    public object p;

    public Command(string caption, int actionId, Char target)
    {
        this.caption = caption;
        idAction = actionId;
        p = target;
    }

    public Command(string caption, GameCanvas listener, int actionId, string[] data)
    {
        this.caption = caption;
        idAction = actionId;
        p = data;
    }

    public Command(string caption, GameCanvas listener, int actionId, short data)
    {
        this.caption = caption;
        idAction = actionId;
        p = data;
    }
}
