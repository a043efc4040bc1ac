using System;

/// <summary>
/// What an npc says to the player, shown over the game with the npc's menu beneath it.
/// </summary>
public class ChatPopup
{
    /// <summary>
    /// The popup being shown, or null.
    /// </summary>
    public static ChatPopup currChatPopup;
    public string[] says;
    public Npc c;

    /// <summary>
    /// Replaces the popup being shown. The text is cut into lines at its line breaks.
    /// </summary>
    public static void addChatPopup(string chatMessage, int time, Npc npc)
    {
        ChatPopup chatPopup = new ChatPopup();
        chatPopup.says = chatMessage.Split('\n');
        chatPopup.c = npc;
        currChatPopup = chatPopup;
    }
}
