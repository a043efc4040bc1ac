/*
 * Two static fields hold a shared drawing font and logo image.
 */
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class GraphicsMode
{
    public static mFont DrawFont;
    public static Image imgLogo;
}
