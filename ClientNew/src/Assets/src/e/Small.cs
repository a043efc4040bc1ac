using RALDARO.ClientNew.Infrastructure.GodotAdapters;

namespace Assets.src.e;

/// <summary>
/// One small image of SmallImage.imgNew, kept under its id.
/// </summary>
public class Small
{
    public Image img;

    public Small(Image img, int id)
    {
        this.img = img;
    }
}
