using System;

public class ItemOption
{
    public sbyte activeCard;

    public ItemOption(byte value, int[] values)
    {
    }

    public static ItemOption ReadPacket(CmdModel packet)
    {
        throw new NotImplementedException();
    }
}
