using System;

namespace RALDARO.ClientNew.Infrastructure.Collections;

public class Res
{
    public static int abs(int i)
    {
        return i >= 0 ? i : -i;
    }

    /// <summary>
    /// A number from a up to b, b left out. Example: random(0, 3) gives 0, 1 or 2.
    /// </summary>
    public static int random(int a, int b)
    {
        return Random.Shared.Next(a, b);
    }

    /// <summary>
    /// Cuts text at every separator. The pieces start at index start, so the first start entries
    /// of the result stay null. Example: split("a/b", "/", 0) gives ["a", "b"].
    /// </summary>
    public static string[] split(string text, string separator, int start)
    {
        string[] parts = text.Split(separator);
        string[] result = new string[start + parts.Length];
        Array.Copy(parts, 0, result, start, parts.Length);
        return result;
    }

    public static void err(string s)
    {
        Godot.GD.PrintErr(s);
    }

    /// <summary>
    /// Server text writes a line break as a backslash followed by n. Example: a\nb as sent gives
    /// a, a line break, then b.
    /// </summary>
    public static string changeString(string str)
    {
        return str.Replace("\\n", "\n");
    }

    /// <summary>
    /// Groups of three digits separated by dots. Example: formatNumber(-1234567) gives
    /// "-1.234.567".
    /// </summary>
    public static string formatNumber(long number)
    {
        return number.ToString("#,0", new System.Globalization.NumberFormatInfo { NumberGroupSeparator = ".", NegativeSign = "-" });
    }
}
