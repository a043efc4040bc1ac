using System;
using RALDARO.ClientNew.Network.Core;

public class ItemOption
{
    public sbyte activeCard;
    public byte optionId;
    public int param;

    public ItemOption(byte optionId, int[] param)
    {
        this.optionId = optionId;
        this.param = param[0];
    }

    public static ItemOption ReadPacket(CmdModel packet)
    {
        // An option on the wire: its id as a byte, then its value as an int.
        byte optionId = packet.Read<byte>();
        return new ItemOption(optionId, new int[] { packet.Read<int>() });
    }
}
