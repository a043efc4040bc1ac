/// <summary>
/// An item option's id, name and type, as plain fields.
/// </summary>
public class ItemOptionTemplate
{
    public int id;
    public string name;
    public sbyte type;
}
