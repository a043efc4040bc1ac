/*
 * Holds the client's UI palette as mutable static colors, alpha values and a text flag, starting
 * from hardcoded classic defaults. LoadTheme reads a JSON theme asset, resets to those defaults,
 * picks one theme definition using the root "selectedTheme" value, and overwrites each field whose
 * property parses. The Parse helpers keep the prior value when a property is absent or malformed.
 * RemapColor lets code that passes classic literal colors receive the loaded theme's equivalents,
 * but only while SelectedThemeId is not "classic". SelectedThemeId is the switch between those two
 * modes, and only LoadTheme changes it.
 */
using System;
using System.Text.Json;
using Godot;
using RALDARO.ClientNew.Infrastructure.GodotAdapters;

public static class UITheme
{
    // Classic RALDARO defaults (can be overridden by file loading)
    public static int PanelBorder = 0x664400;         // Brown border
    public static int PanelBackground = 0xDAC9B4;      // Beige background
    public static int TopInfoBackground = 0x000000;    // Black top info background
    public static int PopupBorder = 0x000000;          // Black popup border
    public static int PopupBackground = 0xFFFFFF;      // White popup background
    
    public static int TabSelectedBg = 0x67D988;        // Selected tab background
    public static int TabNormalBg = 0xFFF0B0;          // Light beige normal tab background
    public static int DividerLine = 0xCE5E0C;          // Divider line color
    public static int BottomBar = 0xB49F84;            // Bottom bar color
    
    public static int SlotNormal = 0xB49F84;           // Normal slot color
    public static int SlotSelected = 0x919600;         // Selected slot color
    public static int RowNormal = 0xEFECE7;            // Pale grey row
    public static int RowSelected = 0xF9FF4A;          // Yellow selected row

    public static float PanelAlpha = 1.0f;
    public static float PopupAlpha = 1.0f;
    public static bool UseWhiteText = false;

    /// <summary>
    /// RemapColor compares this with an exact, case-sensitive match, and ResetToDefault leaves it
    /// untouched.
    /// </summary>
    public static string SelectedThemeId = "classic";
    public static string CurrentThemeName = "Classic RALDARO";

    /// <summary>
    /// Restores every color, both alpha values, the text flag and the display name to the classic
    /// values declared above, while SelectedThemeId keeps its current value.
    /// </summary>
    public static void ResetToDefault()
    {
        PanelBorder = 0x664400;
        PanelBackground = 0xDAC9B4;
        TopInfoBackground = 0x000000;
        PopupBorder = 0x000000;
        PopupBackground = 0xFFFFFF;
        TabSelectedBg = 0x67D988;
        TabNormalBg = 0xFFF0B0;
        DividerLine = 0xCE5E0C;
        BottomBar = 0xB49F84;
        SlotNormal = 0xB49F84;
        SlotSelected = 0x919600;
        RowNormal = 0xEFECE7;
        RowSelected = 0xF9FF4A;
        PanelAlpha = 1.0f;
        PopupAlpha = 1.0f;
        UseWhiteText = false;
        CurrentThemeName = "Classic RALDARO";
    }

    /// <summary>
    /// With SelectedThemeId exactly "classic", the input is returned unchanged. Otherwise several
    /// classic shades collapse onto one theme field: for example, 0xFFFB84 and 0xF9FF4A both return
    /// RowSelected. Unlisted colors pass through as is. Because the check is case-sensitive, an id
    /// of "Classic" still goes through the mapping.
    /// </summary>
    public static int RemapColor(int rgb)
    {
        if (SelectedThemeId == "classic")
        {
            return rgb;
        }

        // Map Classic source colors to dynamic theme colors if they were hardcoded in code
        if (rgb == 0xE7DFD2 || rgb == 0xEFECE7 || rgb == 0xFFD084)
        {
            return RowNormal;
        }
        if (rgb == 0xF9FF4A || rgb == 0xFFFB84)
        {
            return RowSelected;
        }
        if (rgb == 0x987B55 || rgb == 0xB49F84)
        {
            return SlotNormal;
        }
        if (rgb == 0x919600 || rgb == 0x6F6455)
        {
            return SlotSelected;
        }
        if (rgb == 0xDAC9B4)
        {
            return PanelBackground;
        }
        if (rgb == 0x664400)
        {
            return PanelBorder;
        }

        return rgb;
    }

    public static void LoadTheme()
    {
        try
        {
            // Tries the path with the "res/" prefix first and falls back to the one without it.
            var data = Resources.Load("res/mainImage/theme.json", typeof(TextAsset)) as TextAsset ?? Resources.Load("mainImage/theme.json", typeof(TextAsset)) as TextAsset;
            // Returning before ResetToDefault keeps whatever palette is already set when the asset
            // is missing or empty.
            if (data == null || data.bytes == null || data.bytes.Length == 0)
            {
                return;
            }
            // Resetting first means a property the chosen theme omits takes the classic default,
            // not a value from an earlier load. If parsing then throws, the defaults stay in place
            // and the catch only logs.
            ResetToDefault();

            using (JsonDocument doc = JsonDocument.Parse(data.bytes))
            {
                JsonElement root = doc.RootElement;

                // 1. Determine Selected Theme ID or Name from root element
                string selected = null;
                // When this stays null or empty, the array search below prefers a "classic" entry
                // instead of matching by name.
                if (root.TryGetProperty("selectedTheme", out JsonElement sel))
                {
                    selected = sel.GetString();
                }

                // 2. Select specific custom theme definition
                JsonElement chosenTheme = default;
                bool foundTheme = false;
                if (root.TryGetProperty("themes", out JsonElement themesElem))
                {
                    if (themesElem.ValueKind == JsonValueKind.Array)
                    {
                        JsonElement defaultTheme = default;
                        bool hasDefault = false;
                        foreach (JsonElement tElem in themesElem.EnumerateArray())
                        {
                            // The first entry is the fallback unless a "classic" entry replaces it
                            // further down.
                            if (!hasDefault) { defaultTheme = tElem; hasDefault = true; }
                            
                            string tId = tElem.TryGetProperty("id", out JsonElement idE) ? idE.GetString() : null;
                            string tName = tElem.TryGetProperty("name", out JsonElement nameE) ? nameE.GetString() : null;

                            // A selection matches either id or name case-insensitively and stops
                            // at the first hit. The stored id prefers the entry's own id over the
                            // requested text.
                            if (!string.IsNullOrEmpty(selected))
                            {
                                if (string.Equals(tId, selected, StringComparison.OrdinalIgnoreCase) ||
                                    string.Equals(tName, selected, StringComparison.OrdinalIgnoreCase))
                                {
                                    chosenTheme = tElem;
                                    foundTheme = true;
                                    SelectedThemeId = tId ?? selected;
                                    break;
                                }
                            }
                            else
                            {
                                // If no specific theme selected, prefer classic if present
                                if (string.Equals(tId, "classic", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The loop does not break here, so when several entries have
                                    // id "classic", the last one becomes the fallback.
                                    defaultTheme = tElem;
                                }
                            }
                        }

                        // Fallback to classic or first entry if nothing selected/found
                        if (!foundTheme && hasDefault)
                        {
                            chosenTheme = defaultTheme;
                            foundTheme = true;
                            SelectedThemeId = defaultTheme.TryGetProperty("id", out JsonElement dIdE) ? dIdE.GetString() : "classic";
                        }
                    }
                    else if (themesElem.ValueKind == JsonValueKind.Object)
                    {
                        // "themes" is an object. Check if it has the key matching selected theme or "classic"
                        if (!string.IsNullOrEmpty(selected) && themesElem.TryGetProperty(selected, out JsonElement specific))
                        {
                            chosenTheme = specific;
                            foundTheme = true;
                            SelectedThemeId = selected;
                        }
                        else if (themesElem.TryGetProperty("classic", out JsonElement cObj))
                        {
                            chosenTheme = cObj;
                            foundTheme = true;
                            SelectedThemeId = "classic";
                        }
                    }
                }

                // If no themes section or no match, use the root element
                if (!foundTheme)
                {
                    // Treats the root as a flat theme. For example,
                    // {"selectedTheme":"night","panelBorder":"#112233"} gives SelectedThemeId
                    // "night" and PanelBorder 0x112233; without selectedTheme the id becomes
                    // "custom".
                    chosenTheme = root;
                    SelectedThemeId = selected ?? "custom";
                }

                // 3. Load values from chosen theme element
                if (chosenTheme.ValueKind == JsonValueKind.Object)
                {
                    // Display name comes from "name", then "themeName", then the selection text. A
                    // JSON null keeps the default name.
                    if (chosenTheme.TryGetProperty("name", out JsonElement nEl))
                    {
                        CurrentThemeName = nEl.GetString() ?? CurrentThemeName;
                    }
                    else if (chosenTheme.TryGetProperty("themeName", out JsonElement tnEl))
                    {
                        CurrentThemeName = tnEl.GetString() ?? CurrentThemeName;
                    }
                    else if (!string.IsNullOrEmpty(selected))
                    {
                        CurrentThemeName = selected;
                    }

                    PanelBorder = ParseColorProperty(chosenTheme, "panelBorder", PanelBorder);
                    PanelBackground = ParseColorProperty(chosenTheme, "panelBackground", PanelBackground);
                    // Passes a literal default rather than the current field, which equals it
                    // after ResetToDefault.
                    TopInfoBackground = ParseColorProperty(chosenTheme, "topInfoBackground", 0x000000);
                    PopupBorder = ParseColorProperty(chosenTheme, "popupBorder", PopupBorder);
                    PopupBackground = ParseColorProperty(chosenTheme, "popupBackground", PopupBackground);
                    
                    TabSelectedBg = ParseColorProperty(chosenTheme, "tabSelectedBg", TabSelectedBg);
                    TabNormalBg = ParseColorProperty(chosenTheme, "tabNormalBg", TabNormalBg);
                    DividerLine = ParseColorProperty(chosenTheme, "dividerLine", DividerLine);
                    BottomBar = ParseColorProperty(chosenTheme, "bottomBar", BottomBar);
                    
                    SlotNormal = ParseColorProperty(chosenTheme, "slotNormal", SlotNormal);
                    SlotSelected = ParseColorProperty(chosenTheme, "slotSelected", SlotSelected);
                    RowNormal = ParseColorProperty(chosenTheme, "rowNormal", RowNormal);
                    RowSelected = ParseColorProperty(chosenTheme, "rowSelected", RowSelected);

                    PanelAlpha = ParseFloatProperty(chosenTheme, "panelAlpha", PanelAlpha);
                    PopupAlpha = ParseFloatProperty(chosenTheme, "popupAlpha", PopupAlpha);
                    UseWhiteText = ParseBoolProperty(chosenTheme, "useWhiteText", UseWhiteText);
                }

                Godot.GD.Print($"[UITheme] Loaded theme '{CurrentThemeName}' (ID: {SelectedThemeId}, Alpha: {PanelAlpha}, WhiteText: {UseWhiteText}) successfully.");
            }
        }
        catch (Exception ex)
        {
            Godot.GD.PrintErr("[UITheme] Error loading theme: " + ex.Message);
        }
    }

    /// <summary>
    /// Accepts a JSON integer, read as decimal, or a string of hex digits with an optional "#" or
    /// "0x" prefix. So "#DAC9B4" and "0xDAC9B4" both give 0xDAC9B4, while the number 664400 stays
    /// decimal 664400. Fractional numbers, other kinds and unparsable text return defaultVal.
    /// </summary>
    private static int ParseColorProperty(JsonElement element, string propName, int defaultVal)
    {
        if (!element.TryGetProperty(propName, out JsonElement prop)) return defaultVal;

        if (prop.ValueKind == JsonValueKind.Number && prop.TryGetInt32(out int intVal))
        {
            return intVal;
        }
        if (prop.ValueKind == JsonValueKind.String)
        {
            string strVal = prop.GetString();
            if (string.IsNullOrWhiteSpace(strVal)) return defaultVal;
            // Trimming comes before prefix removal, so " #664400 " still parses.
            strVal = strVal.Trim();
            if (strVal.StartsWith("#")) strVal = strVal.Substring(1);
            if (strVal.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) strVal = strVal.Substring(2);
            if (int.TryParse(strVal, System.Globalization.NumberStyles.HexNumber, null, out int parsed))
            {
                return parsed;
            }
        }
        return defaultVal;
    }

    /// <summary>
    /// Takes a JSON number or a string parsed with the invariant culture, so "0.75" reads the same
    /// under any locale. Anything else returns defaultVal.
    /// </summary>
    private static float ParseFloatProperty(JsonElement element, string propName, float defaultVal)
    {
        if (!element.TryGetProperty(propName, out JsonElement prop)) return defaultVal;

        if (prop.ValueKind == JsonValueKind.Number && prop.TryGetSingle(out float floatVal))
        {
            return floatVal;
        }
        if (prop.ValueKind == JsonValueKind.String && float.TryParse(prop.GetString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float strFloat))
        {
            return strFloat;
        }
        return defaultVal;
    }

    /// <summary>
    /// Accepts JSON true/false literals, or strings that bool.TryParse accepts such as "True" or
    /// "false". Other values, including the numbers 0 and 1, return defaultVal.
    /// </summary>
    private static bool ParseBoolProperty(JsonElement element, string propName, bool defaultVal)
    {
        if (!element.TryGetProperty(propName, out JsonElement prop)) return defaultVal;

        if (prop.ValueKind == JsonValueKind.True) return true;
        if (prop.ValueKind == JsonValueKind.False) return false;
        if (prop.ValueKind == JsonValueKind.String && bool.TryParse(prop.GetString(), out bool strBool))
        {
            return strBool;
        }
        return defaultVal;
    }
}
