// Stands in for the Godot 4 engine's C# API (GodotSharp): fonts and audio. Fonts hold their file's
// bytes, audio streams their data. There is no text shaping and no audio output here: every
// character measures half the font size wide, a line the font size high with its baseline at four
// fifths; a stream that does not loop ends at once (Finished raised with the next deferred calls),
// one that loops plays until stopped.
namespace Godot;

public class Font : Resource
{
    public Vector2 GetStringSize(string text, HorizontalAlignment alignment = HorizontalAlignment.Left, float width = -1f, int fontSize = 16) =>
        new(text.Length * fontSize / 2f, fontSize);

    public float GetAscent(int fontSize = 16) => fontSize * 0.8f;
}

public class FontFile : Font
{
    public byte[] Data { get; set; } = Array.Empty<byte>();
}

public class AudioStream : Resource
{
    internal virtual bool Loops => false;
}

public class AudioStreamMP3 : AudioStream
{
    public byte[] Data { get; set; } = Array.Empty<byte>();
    public bool Loop { get; set; }
    internal override bool Loops => Loop;
}

public class AudioStreamOggVorbis : AudioStream
{
    private byte[] _data = Array.Empty<byte>();

    public bool Loop { get; set; }
    internal override bool Loops => Loop;

    /// <summary>Null unless the bytes start as an Ogg stream does.</summary>
    public static AudioStreamOggVorbis LoadFromBuffer(byte[] streamData)
    {
        if (streamData == null || !streamData.AsSpan().StartsWith("OggS"u8)) return null!;
        return new AudioStreamOggVorbis { _data = (byte[])streamData.Clone() };
    }
}

public class AudioStreamWav : AudioStream
{
    public enum FormatEnum : long
    {
        Format8Bits = 0,
        Format16Bits = 1
    }

    public enum LoopModeEnum : long
    {
        Disabled = 0,
        Forward = 1
    }

    public byte[] Data { get; set; } = Array.Empty<byte>();
    public FormatEnum Format { get; set; }
    public int LoopBegin { get; set; }
    public int LoopEnd { get; set; }
    public LoopModeEnum LoopMode { get; set; }
    public int MixRate { get; set; } = 44100;
    public bool Stereo { get; set; }
    internal override bool Loops => LoopMode != LoopModeEnum.Disabled;
}

public class AudioStreamPlayer : Node
{
    public event Action? Finished;

    public StringName Bus { get; set; } = "Master";
    public bool Playing { get; set; }
    public AudioStream? Stream { get; set; }
    public float VolumeDb { get; set; }

    public void Play(float fromPosition = 0f)
    {
        if (Stream == null) return;
        Playing = true;
        if (!Stream.Loops) Callable.From(End).CallDeferred();
    }

    private void End()
    {
        if (!Playing) return;
        Playing = false;
        Finished?.Invoke();
    }

    public void Stop() => Playing = false;
}
