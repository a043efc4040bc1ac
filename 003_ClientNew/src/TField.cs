using System;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class TField
{
    public static TField currentTField;
    public static Image imgTf;
    public static int INPUT_TYPE_ANY;
    public static int INPUT_TYPE_NUMERIC;
    public static int INPUT_TYPE_PASSWORD;
    public string name;

    public void setIputType(int inputType)
    {
        throw new NotImplementedException();
    }

    public void setText(string username)
    {
        throw new NotImplementedException();
    }
}
