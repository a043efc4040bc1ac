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

    public static ClientInput gI()
    {
        if (instance == null)
            instance = new ClientInput();
        return instance;
    }

    public void setInput(int count, string title)
    {
        throw new NotImplementedException();
    }
}
