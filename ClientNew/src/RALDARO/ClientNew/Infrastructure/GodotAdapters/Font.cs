namespace RALDARO.ClientNew.Infrastructure.GodotAdapters
{
    /// <summary>
    /// A font Resources.Load made from a .ttf, with the size it is drawn at natively.
    /// </summary>
    public class Font
    {
        public Godot.Font godotFont;
        public int defaultFontSize;
    }
}
