// Stands in for the Godot 4 engine's C# API (GodotSharp): FileAccess and DirAccess over real files
// (res:// and user:// resolved by ProjectSettings.GlobalizePath).
using System.Text;

namespace Godot;

public class FileAccess : RefCounted
{
    public enum ModeFlags : long
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3
    }

    private FileStream? _stream;

    private FileAccess(FileStream stream) => _stream = stream;

    public static bool FileExists(string path) => File.Exists(ProjectSettings.GlobalizePath(path));

    /// <summary>Null when the file cannot be opened, as in Godot.</summary>
    public static FileAccess Open(string path, ModeFlags flags)
    {
        string file = ProjectSettings.GlobalizePath(path);
        try
        {
            // Any other flag value, such as Godot's WriteRead (7), creates or truncates the file
            // for reading and writing, as WriteRead does.
            FileStream stream = flags switch
            {
                ModeFlags.Read => new FileStream(file, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite),
                ModeFlags.Write => new FileStream(file, FileMode.Create, System.IO.FileAccess.Write),
                ModeFlags.ReadWrite => new FileStream(file, FileMode.Open, System.IO.FileAccess.ReadWrite),
                _ => new FileStream(file, FileMode.Create, System.IO.FileAccess.ReadWrite)
            };
            return new FileAccess(stream);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors give null; an empty path throws ArgumentException, where
            // Godot's Open returns null.
            return null!;
        }
    }

    /// <summary>The whole file as UTF-8 text, whatever the read position; it is left where it was.</summary>
    public string GetAsText(bool skipCr = false)
    {
        if (_stream == null) return string.Empty;
        long position = _stream.Position;
        _stream.Position = 0;
        byte[] bytes = new byte[_stream.Length];
        _stream.ReadExactly(bytes);
        _stream.Position = position;
        string text = Encoding.UTF8.GetString(bytes);
        return skipCr ? text.Replace("\r", string.Empty) : text;
    }

    public bool StoreBuffer(byte[] buffer)
    {
        if (_stream == null || !_stream.CanWrite) return false;
        _stream.Write(buffer);
        return true;
    }

    public void Close()
    {
        _stream?.Dispose();
        _stream = null;
    }

    protected override void Dispose(bool disposing)
    {
        Close();
        base.Dispose(disposing);
    }
}

public class DirAccess : RefCounted
{
    public static Error MakeDirRecursiveAbsolute(string path)
    {
        try
        {
            Directory.CreateDirectory(ProjectSettings.GlobalizePath(path));
            return Error.Ok;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Error.CantCreate;
        }
    }
}
