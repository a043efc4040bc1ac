using System;

namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    /// <summary>
    /// An image of the game, made from encoded file bytes or from ARGB pixels.
    /// </summary>
    public class Image
    {
        /// <summary>
        /// The pixels, in the engine's image.
        /// </summary>
        public Godot.Image image;

        public static Image createImage(ReadOnlySpan<byte> data)
        {
            // Bytes that are no PNG image throw, as a decoder does.
            var image = new Godot.Image();
            if (image.LoadPngFromBuffer(data) != Godot.Error.Ok)
                throw new ArgumentException("The bytes are no PNG image.");
            return new Image { image = image };
        }

        public static Image createImage(byte[] data, int offset, int length)
        {
            return createImage(data.AsSpan(offset, length));
        }

        public static Image createRGBImage(int[] rgb, int w, int h, bool processAlpha)
        {
            // rgb holds w*h ARGB pixels row by row; without processAlpha every pixel is opaque.
            byte[] rgba = new byte[w * h * 4];
            for (int i = 0; i < w * h; i++)
            {
                int argb = rgb[i];
                rgba[i * 4] = (byte)(argb >> 16);
                rgba[i * 4 + 1] = (byte)(argb >> 8);
                rgba[i * 4 + 2] = (byte)argb;
                rgba[i * 4 + 3] = processAlpha ? (byte)(argb >>> 24) : (byte)255;
            }
            return new Image { image = Godot.Image.CreateFromData(w, h, false, Godot.Image.Format.Rgba8, rgba) };
        }

        private Godot.ImageTexture _texture;

        /// <summary>The texture the engine draws, made from image when first drawn.</summary>
        public Godot.ImageTexture texture => image == null ? null : _texture ??= Godot.ImageTexture.CreateFromImage(image);
    }
}
