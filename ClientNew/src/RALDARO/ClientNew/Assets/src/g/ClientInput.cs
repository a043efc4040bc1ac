using System;

namespace RALDARO.ClientNew.Assets.src.g;

/// <summary>
/// The input dialog the server opens with command -125. setInput must fill tf before the handler
/// names and types its fields.
/// </summary>
public class ClientInput
{
    private static ClientInput instance;

    public TField[] tf;
    public string title;

    public static ClientInput gI()
    {
        if (instance == null)
            instance = new ClientInput();
        return instance;
    }

    /// <summary>
    /// Opens the dialog with count empty fields of type any.
    /// </summary>
    public void setInput(int count, string title)
    {
        this.title = title;
        tf = new TField[count];
        for (int i = 0; i < count; i++)
            tf[i] = new TField();
    }
}
