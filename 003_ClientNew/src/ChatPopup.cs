using System;

public class ChatPopup
{
    public static void addChatPopup(string chatMessage, int value, Npc npc)
    {
        throw new NotImplementedException();
    }
}
