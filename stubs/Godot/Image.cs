// Stands in for the Godot 4 engine's C# API (GodotSharp): Image, holding its pixels as RGBA8 bytes
// in memory, and the texture classes that hold an Image. PNG files are decoded here.
using System.IO.Compression;

namespace Godot;

public class Image : Resource
{
    public enum Format : long
    {
        Rgba8 = 5
    }

    private int _width;
    private int _height;
    private byte[] _data = Array.Empty<byte>();

    public static Image CreateEmpty(int width, int height, bool useMipmaps, Format format) =>
        CreateFromData(width, height, useMipmaps, format, new byte[width * height * 4]);

    /// <summary>data holds width*height RGBA8 pixels, row by row.</summary>
    public static Image CreateFromData(int width, int height, bool useMipmaps, Format format, byte[] data)
    {
        // A size mismatch throws here, where Godot reports an error without throwing; useMipmaps
        // and format are ignored, the bytes always being RGBA8.
        if (data.Length != width * height * 4)
            throw new ArgumentException($"Expected {width * height * 4} bytes of RGBA8 data, got {data.Length}.");
        return new Image { _width = width, _height = height, _data = (byte[])data.Clone() };
    }

    public int GetWidth() => _width;

    public int GetHeight() => _height;

    public byte[] GetData() => (byte[])_data.Clone();

    public void SetPixel(int x, int y, Color color)
    {
        // There is no bounds check: an x past the width writes into the next row and a point past
        // the data throws, where Godot reports an error and changes nothing.
        int i = (y * _width + x) * 4;
        _data[i] = ToByte(color.R);
        _data[i + 1] = ToByte(color.G);
        _data[i + 2] = ToByte(color.B);
        _data[i + 3] = ToByte(color.A);
    }

    public Color GetPixel(int x, int y)
    {
        int i = (y * _width + x) * 4;
        return new Color(_data[i] / 255f, _data[i + 1] / 255f, _data[i + 2] / 255f, _data[i + 3] / 255f);
    }

    private static byte ToByte(float channel) => (byte)Math.Clamp((int)MathF.Round(channel * 255f), 0, 255);

    public Error LoadPngFromBuffer(byte[] buffer) => LoadPngFromBuffer((ReadOnlySpan<byte>)buffer);

    /// <summary>Decodes a non-interlaced PNG of any colour type and bit depth into RGBA8.</summary>
    public Error LoadPngFromBuffer(ReadOnlySpan<byte> buffer)
    {
        ReadOnlySpan<byte> signature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
        if (buffer.Length < 8 || !buffer[..8].SequenceEqual(signature)) return Error.FileUnrecognized;
        int width = 0, height = 0, depth = 0, colorType = 0, interlace = 0;
        byte[] palette = Array.Empty<byte>(), paletteAlpha = Array.Empty<byte>();
        using var compressed = new MemoryStream();
        try
        {
            for (int pos = 8; pos + 8 <= buffer.Length;)
            {
                int length = (int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(buffer[pos..]);
                ReadOnlySpan<byte> type = buffer.Slice(pos + 4, 4);
                ReadOnlySpan<byte> body = buffer.Slice(pos + 8, length);
                // Chunk CRCs are skipped unchecked, while Godot's PNG decoding checks them.
                pos += 12 + length;
                if (type.SequenceEqual("IHDR"u8))
                {
                    width = (int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(body);
                    height = (int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(body[4..]);
                    depth = body[8];
                    colorType = body[9];
                    interlace = body[12];
                }
                else if (type.SequenceEqual("PLTE"u8)) palette = body.ToArray();
                else if (type.SequenceEqual("tRNS"u8)) paletteAlpha = body.ToArray();
                else if (type.SequenceEqual("IDAT"u8)) compressed.Write(body);
                else if (type.SequenceEqual("IEND"u8)) break;
            }
        }
        catch (ArgumentOutOfRangeException)
        {
            return Error.FileCorrupt;
        }
        int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
        // Interlaced files are refused and every image ends as RGBA8, where Godot decodes
        // interlaced PNGs and keeps formats such as L8 or RGB8.
        if (width <= 0 || height <= 0 || channels == 0 || interlace != 0) return Error.FileUnrecognized;

        int bitsPerPixel = channels * depth;
        int stride = (width * bitsPerPixel + 7) / 8;
        int step = Math.Max(1, bitsPerPixel / 8);
        byte[] raw = new byte[height * (stride + 1)];
        try
        {
            compressed.Position = 0;
            using var inflate = new ZLibStream(compressed, CompressionMode.Decompress);
            inflate.ReadExactly(raw);
        }
        catch (Exception ex) when (ex is InvalidDataException or EndOfStreamException)
        {
            return Error.FileCorrupt;
        }

        byte[] pixels = new byte[width * height * 4];
        byte[] previous = new byte[stride];
        byte[] line = new byte[stride];
        int max = (1 << Math.Min(depth, 8)) - 1;
        for (int y = 0; y < height; y++)
        {
            int filter = raw[y * (stride + 1)];
            Array.Copy(raw, y * (stride + 1) + 1, line, 0, stride);
            for (int i = 0; i < stride; i++)
            {
                int left = i >= step ? line[i - step] : 0, up = previous[i], upLeft = i >= step ? previous[i - step] : 0;
                line[i] += (byte)(filter switch
                {
                    1 => left,
                    2 => up,
                    3 => (left + up) / 2,
                    4 => Paeth(left, up, upLeft),
                    _ => 0
                });
            }
            for (int x = 0; x < width; x++)
            {
                int o = (y * width + x) * 4;
                int Sample(int c)
                {
                    int bit = (x * channels + c) * depth;
                    if (depth >= 8) return line[bit / 8];
                    return (line[bit / 8] >> (8 - depth - bit % 8)) & max;
                }
                if (colorType == 3)
                {
                    int index = Sample(0);
                    if (index * 3 + 2 < palette.Length)
                        (pixels[o], pixels[o + 1], pixels[o + 2]) = (palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2]);
                    pixels[o + 3] = index < paletteAlpha.Length ? paletteAlpha[index] : (byte)255;
                    continue;
                }
                int Scaled(int c) => depth >= 8 ? Sample(c) : Sample(c) * 255 / max;
                bool color = colorType == 2 || colorType == 6;
                pixels[o] = (byte)Scaled(0);
                pixels[o + 1] = (byte)Scaled(color ? 1 : 0);
                pixels[o + 2] = (byte)Scaled(color ? 2 : 0);
                pixels[o + 3] = colorType == 4 ? (byte)Scaled(1) : colorType == 6 ? (byte)Scaled(3) : (byte)255;
            }
            (previous, line) = (line, previous);
        }
        _width = width;
        _height = height;
        _data = pixels;
        return Error.Ok;
    }

    private static int Paeth(int a, int b, int c)
    {
        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
        return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
    }
}

public class Texture : Resource { }

public class Texture2D : Texture
{
    public virtual int GetWidth() => 0;

    public virtual int GetHeight() => 0;

    public virtual Image GetImage() => null!;
}

public class ImageTexture : Texture2D
{
    private Image _image = new();

    public static ImageTexture CreateFromImage(Image image)
    {
        var texture = new ImageTexture();
        texture.SetImage(image);
        return texture;
    }

    /// <summary>The texture keeps its own copy, as the engine uploads the pixels.</summary>
    public void SetImage(Image image) =>
        _image = Image.CreateFromData(image.GetWidth(), image.GetHeight(), false, Image.Format.Rgba8, image.GetData());

    public override int GetWidth() => _image.GetWidth();

    public override int GetHeight() => _image.GetHeight();

    public override Image GetImage() => Image.CreateFromData(_image.GetWidth(), _image.GetHeight(), false, Image.Format.Rgba8, _image.GetData());
}
