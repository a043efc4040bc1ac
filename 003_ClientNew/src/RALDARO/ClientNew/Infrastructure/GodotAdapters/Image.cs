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
            throw new NotImplementedException();
        }

        public static Image createRGBImage(int[] rgb, int w, int h, bool processAlpha)
        {
            throw new NotImplementedException();
        }
    }
}
