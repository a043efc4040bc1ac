/*
 * Holds a text field's state: its name, its input type and its text, with currentTField shared
 * statically.
 */
using System;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public class TField
{
    public static TField currentTField;
    public static Image imgTf;
    public static int INPUT_TYPE_ANY = 0;
    public static int INPUT_TYPE_NUMERIC = 1;
    public static int INPUT_TYPE_PASSWORD = 2;
    public string name;
    public int inputType = INPUT_TYPE_ANY;
    public string text = string.Empty;

    public void setIputType(int inputType)
    {
        this.inputType = inputType;
    }

    public void setText(string newText)
    {
        // A null text becomes empty, so setText never leaves text null.
        text = newText ?? string.Empty;
    }
}
