using System;

public class ChatPopup
{
    public static void addChatPopup(string chatMessage, int time, Npc npc)
    {
        throw new NotImplementedException();
    }
}
