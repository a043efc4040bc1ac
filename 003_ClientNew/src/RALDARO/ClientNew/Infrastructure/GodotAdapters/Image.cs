using System;

namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    /// <summary>
    /// An image of the game, made from encoded file bytes or from ARGB pixels.
    /// </summary>
    public class Image
    {
        public static Image createImage(ReadOnlySpan<byte> data)
        {
            throw new NotImplementedException();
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
