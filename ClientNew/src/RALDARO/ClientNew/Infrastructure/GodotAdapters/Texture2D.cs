using System;

namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    /// <summary>
    /// A texture Resources.Load decodes from PNG bytes; LoadImage gives false when the bytes are no
    /// image.
    /// </summary>
    public class Texture2D
    {
        /// <summary>The decoded pixels.</summary>
        internal Godot.Image image;

        public Texture2D(int width, int height)
        {
            // The size that counts is the decoded image's.
        }

        public bool LoadImage(byte[] data)
        {
            var decoded = new Godot.Image();
            if (decoded.LoadPngFromBuffer(data) != Godot.Error.Ok)
                return false;
            image = decoded;
            return true;
        }
    }
}
