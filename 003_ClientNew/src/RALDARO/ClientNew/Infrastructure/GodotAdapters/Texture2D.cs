using System;

namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    /// <summary>
    /// A texture Resources.Load decodes from PNG bytes; LoadImage gives false when the bytes are no
    /// image.
    /// </summary>
    public class Texture2D
    {
        private int width;
        private int height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data)
        {
            throw new NotImplementedException();
        }
    }
}
