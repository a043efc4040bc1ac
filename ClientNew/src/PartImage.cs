/// <summary>
/// Holds one image id, an entry of a Part's pi array.
/// </summary>
public class PartImage
{
    public int id;
}
