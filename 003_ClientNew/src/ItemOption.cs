using System;
using RALDARO.ClientNew.Network.Core;

public class ItemOption
{
    public sbyte activeCard;

    public ItemOption(byte optionId, int[] param)
    {
    }

    public static ItemOption ReadPacket(CmdModel packet)
    {
        throw new NotImplementedException();
    }
}
