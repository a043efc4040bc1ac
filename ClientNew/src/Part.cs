/// <summary>
/// A part made of an array of PartImage entries, pi.
/// </summary>
public class Part
{
    public PartImage[] pi;
}
