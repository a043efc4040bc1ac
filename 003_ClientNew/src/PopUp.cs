using System;

public class PopUp
{
    /// <summary>
    /// The popup background and its border piece bd3 (null while not in the resources).
    /// </summary>
    public static RALDARO.ClientNew.Infrastructure.GodotAdapters.Image imgPopup;
    public static RALDARO.ClientNew.Infrastructure.GodotAdapters.Image imgBd3;

    public static void loadBg()
    {
        imgPopup = RALDARO.ClientNew.Engine.GameCanvas.loadImage("/mainImage/imgPopup.png");
        imgBd3 = RALDARO.ClientNew.Engine.GameCanvas.loadImage("/mainImage/bd3.png");
    }
}
