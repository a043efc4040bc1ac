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
        /// <summary>The decoded pixels.</summary>
        internal Godot.Image image;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data)
        {
            var decoded = new Godot.Image();
            if (decoded.LoadPngFromBuffer(data) != Godot.Error.Ok)
                return false;
            image = decoded;
            width = decoded.GetWidth();
            height = decoded.GetHeight();
            return true;
        }
    }
}
