using System;
using RALDARO.ClientNew.Network.Core;

public class ItemOption
{
    public sbyte activeCard;
    public byte optionId;
    public int[] param;

    public ItemOption(byte optionId, int[] param)
    {
        this.optionId = optionId;
        this.param = param;
    }

    public static ItemOption ReadPacket(CmdModel packet)
    {
        // An option is its id and one parameter, as the radar cards carry them (-127).
        byte optionId = packet.Read<byte>();
        int param = packet.Read<int>();
        return new ItemOption(optionId, new int[] { param });
    }
}
