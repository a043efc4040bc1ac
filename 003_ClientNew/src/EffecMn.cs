using System;

public class EffecMn
{
    public static MyVector vEff = new MyVector();

    public static void addEff(Effect eff)
    {
        throw new NotImplementedException();
    }
}
