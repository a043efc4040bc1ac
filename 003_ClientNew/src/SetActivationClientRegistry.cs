using System;
using System.Collections.Generic;

public class SetActivationClientRegistry
{
    public static void Clear()
    {
        throw new NotImplementedException();
    }

    public static void Register(SetActivationClientRegistry.SetInfo setInfo)
    {
        throw new NotImplementedException();
    }

    public class SetBonusInfo
    {
        public short OptionId;
        public int[] Params;
        public bool ScaleByLevel;
    }

    public class SetInfo
    {
        public List<SetActivationClientRegistry.SetBonusInfo> Bonuses = new List<SetActivationClientRegistry.SetBonusInfo>();
        public string Name;
        public byte RequiredCount;
        public bool ScaleByLevel;
        public short SetId;
    }
}
