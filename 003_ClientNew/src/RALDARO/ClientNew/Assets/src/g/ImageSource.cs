using System;

namespace RALDARO.ClientNew.Assets.src.g;

/// <summary>
/// One entry of the image source list the server sends with command -111.
/// </summary>
public class ImageSource
{
    public static MyVector vSource = new MyVector();

    public string id;
    public int version;

    public ImageSource(string id, int version)
    {
        this.id = id;
        this.version = version;
    }

    public static void checkRMS()
    {
        throw new NotImplementedException();
    }

    public static void saveRMS()
    {
        throw new NotImplementedException();
    }
}
