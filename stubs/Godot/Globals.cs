// Stands in for the Godot 4 engine's C# API (GodotSharp): GD, Engine, Mathf, ProjectSettings,
// ResourceLoader and ThemeDB.
namespace Godot;

public static class GD
{
    public static void Print(string what) => Console.WriteLine(what);

    public static void PrintErr(string what) => Console.Error.WriteLine(what);

    /// <summary>
    /// There is no import step here, so a file is loaded as it lies on disk, by its extension:
    /// .mp3/.ogg give audio streams, .png an ImageTexture, .ttf/.otf a FontFile. Anything else,
    /// a missing file or a file that does not decode gives null, as a failed load does in Godot.
    /// </summary>
    public static T Load<T>(string path) where T : class
    {
        string file = ProjectSettings.GlobalizePath(path);
        if (!File.Exists(file)) return null!;
        byte[] data = File.ReadAllBytes(file);
        Resource? resource = Path.GetExtension(file).ToLowerInvariant() switch
        {
            ".mp3" => new AudioStreamMP3 { Data = data },
            ".ogg" => AudioStreamOggVorbis.LoadFromBuffer(data),
            ".png" => LoadTexture(data),
            ".ttf" or ".otf" => new FontFile { Data = data },
            _ => null
        };
        return (resource as T)!;
    }

    private static ImageTexture? LoadTexture(byte[] data)
    {
        var image = new Image();
        return image.LoadPngFromBuffer(data) == Error.Ok ? ImageTexture.CreateFromImage(image) : null;
    }
}

public static class Engine
{
    public static int MaxFps { get; set; }
    public static double TimeScale { get; set; } = 1.0;
}

public static class Mathf
{
    public static float LinearToDb(float linear) => (float)(Math.Log(linear) * 8.6858896380650365530225783783321);
}

public static class ProjectSettings
{
    /// <summary>Names the folder user:// stands for; unset, it is the usual per-user data folder.</summary>
    public const string UserDirVariable = "GODOT_USER_DIR";

    /// <summary>
    /// res:// is the application folder, user:// the per-user data folder (GODOT_USER_DIR, else
    /// ~/.local/share/godot/app_userdata/&lt;program name&gt; or the platform's equivalent), made on
    /// first use as the engine makes it at start. Other paths come back unchanged.
    /// </summary>
    public static string GlobalizePath(string path)
    {
        if (path.StartsWith("res://", StringComparison.Ordinal))
            return Path.Combine(AppContext.BaseDirectory, path.Substring(6));
        if (path.StartsWith("user://", StringComparison.Ordinal))
            return Path.Combine(UserDir(), path.Substring(7));
        return path;
    }

    private static string UserDir()
    {
        string? dir = Environment.GetEnvironmentVariable(UserDirVariable);
        if (string.IsNullOrEmpty(dir))
        {
            string app = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "Godot";
            dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "godot", "app_userdata", app);
        }
        Directory.CreateDirectory(dir);
        return dir;
    }
}

public static class ResourceLoader
{
    public static bool Exists(string path, string typeHint = "") => File.Exists(ProjectSettings.GlobalizePath(path));
}

public static class ThemeDB
{
    public static Font FallbackFont { get; set; } = new FontFile();
}
