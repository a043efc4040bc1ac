using System;

public class NinjaUtil
{
    /// <summary>
    /// The day of a time the server sends in seconds since 1970, in local time. Example: 0 gives
    /// "01/01/1970" in UTC.
    /// </summary>
    public static string getDate(int seconds)
    {
        return DateTimeOffset.FromUnixTimeSeconds(seconds).ToLocalTime().ToString("dd/MM/yyyy");
    }
}
