/// <summary>
/// A static list of effects that addEff appends to, repeats included.
/// </summary>
public class EffecMn
{
    public static MyVector vEff = new MyVector();

    public static void addEff(Effect eff)
    {
        vEff.addElement(eff);
    }
}
