using System;

public class PopUp
{
    /// <summary>
    /// The popup background (null while not in the resources).
    /// </summary>
    public static RALDARO.ClientNew.Infrastructure.GodotAdapters.Image imgPopup;

    public static void loadBg()
    {
        imgPopup = RALDARO.ClientNew.Engine.GameCanvas.loadImage("/mainImage/imgPopup.png");
    }
}
