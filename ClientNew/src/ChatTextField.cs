/// <summary>
/// A lazily made single instance whose only state is whether the chat field is shown.
/// </summary>
public class ChatTextField
{
    private static ChatTextField instance;
    public bool isShow;

    public static ChatTextField gI()
    {
        if (instance == null)
            instance = new ChatTextField();
        return instance;
    }
}
