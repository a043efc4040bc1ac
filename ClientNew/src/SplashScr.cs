/*
 * Holds only the logo image, in a static field other code reads.
 */
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class SplashScr
{
    public static Image imgLogo;
}
