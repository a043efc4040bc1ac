using Godot;

/// <summary>
/// Console log of the client: lines go to the host's output, warnings to its error output.
/// </summary>
public class Cout
{
    public static void LogWarning(string text)
    {
        GD.PrintErr(text);
    }

    public static void println(string text)
    {
        GD.Print(text);
    }
}
