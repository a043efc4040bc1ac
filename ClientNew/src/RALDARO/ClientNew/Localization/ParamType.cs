namespace RALDARO.ClientNew.Localization
{
    /// <summary>
    /// How LocalizationBridge resolves one parameter of a template. Unknown names become Raw.
    /// </summary>
    public enum ParamType
    {
        Raw,
        Boss,
        Map,
        Item,
        Mob,
        Npc,
        Number,
        Level,
        Currency,
        Option,
        Slot
    }
}
