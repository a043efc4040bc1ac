using System.Collections.Generic;

/// <summary>
/// The item sets the server has sent, by set id.
/// </summary>
public class SetActivationClientRegistry
{
    private static readonly Dictionary<short, SetInfo> sets = new Dictionary<short, SetInfo>();

    public static void Clear()
    {
        sets.Clear();
    }

    /// <summary>
    /// Adds the set, or replaces the one with the same id.
    /// </summary>
    public static void Register(SetActivationClientRegistry.SetInfo setInfo)
    {
        sets[setInfo.SetId] = setInfo;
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
