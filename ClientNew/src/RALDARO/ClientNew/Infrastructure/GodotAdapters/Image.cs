using System;

namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    /// <summary>
    /// An image of the game, made from encoded file bytes or from ARGB pixels.
    /// </summary>
    public class Image
    {
        /// <summary>The pixels as the engine draws them.</summary>
        public Godot.Texture2D texture;

        /// <summary>Decodes PNG bytes; null when they are no image.</summary>
        public static Image createImage(ReadOnlySpan<byte> data)
        {
            var img = new Godot.Image();
            if (img.LoadPngFromBuffer(data) != Godot.Error.Ok)
                return null;
            return new Image { texture = Godot.ImageTexture.CreateFromImage(img) };
        }

        public static Image createImage(byte[] data, int offset, int length)
        {
            return createImage(new ReadOnlySpan<byte>(data, offset, length));
        }

        /// <summary>
        /// rgb holds w x h pixels as 0xAARRGGBB, row by row. Without processAlpha every pixel is
        /// opaque. An all-zero 1 x 1 image is the blank placeholder for art that has not arrived.
        /// </summary>
        public static Image createRGBImage(int[] rgb, int w, int h, bool processAlpha)
        {
            byte[] data = new byte[w * h * 4];
            for (int i = 0; i < w * h; i++)
            {
                int argb = rgb[i];
                data[i * 4] = (byte)(argb >> 16);
                data[i * 4 + 1] = (byte)(argb >> 8);
                data[i * 4 + 2] = (byte)argb;
                data[i * 4 + 3] = processAlpha ? (byte)(argb >> 24) : (byte)0xFF;
            }
            var img = Godot.Image.CreateFromData(w, h, false, Godot.Image.Format.Rgba8, data);
            return new Image { texture = Godot.ImageTexture.CreateFromImage(img) };
        }
    }
}
