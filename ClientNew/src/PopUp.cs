using System;

public class PopUp
{
    public static void loadBg()
    {
        // The popup background /mainImage/imgPopup.png: popups here are drawn in the theme's
        // colours, so none is loaded.
    }
}
