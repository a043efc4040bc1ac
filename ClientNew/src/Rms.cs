using System;

/// <summary>
/// The client's record store: each record is one file under user://rms, named by its key.
/// </summary>
public class Rms
{
    private static string pathOf(string key)
    {
        return System.IO.Path.Combine(Godot.ProjectSettings.GlobalizePath("user://rms"), key);
    }

    public static void clearAll()
    {
        string dir = Godot.ProjectSettings.GlobalizePath("user://rms");
        if (System.IO.Directory.Exists(dir))
            System.IO.Directory.Delete(dir, true);
    }

    public static void DeleteStorage(string key)
    {
        string path = pathOf(key);
        if (System.IO.File.Exists(path))
            System.IO.File.Delete(path);
    }

    /// <summary>
    /// Null when nothing is stored under the key.
    /// </summary>
    public static byte[] loadRMS(string key)
    {
        string path = pathOf(key);
        return System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
    }

    /// <summary>
    /// -1 when nothing is stored under the key.
    /// </summary>
    public static int loadRMSInt(string key)
    {
        string text = loadRMSString(key);
        return text != null && int.TryParse(text, out int value) ? value : -1;
    }

    public static string loadRMSString(string key)
    {
        byte[] data = loadRMS(key);
        return data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public static void saveRMS(string key, byte[] data)
    {
        string path = pathOf(key);
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        System.IO.File.WriteAllBytes(path, data ?? Array.Empty<byte>());
    }

    public static void saveRMSInt(string key, int value)
    {
        saveRMSString(key, value.ToString());
    }

    public static void saveRMSString(string key, string value)
    {
        saveRMS(key, System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty));
    }
}
