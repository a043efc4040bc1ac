/*
 * Tests that a theme.json delivered through a -74 resource packet sets UITheme in each JSON shape
 * it accepts. These are a themes array with or without selectedTheme, a themes object keyed by id,
 * and a bare theme object, which becomes id "custom". Colours are given as "#", "0x" or bare hex
 * text, and alpha and flags as strings or native JSON values.
 */
namespace ClientNew.Tests;

/// <summary>
/// UITheme.LoadTheme from a theme.json delivered as a -74 resource file, in each shape it reads.
/// </summary>
[Collection("Client")]
public class ThemeTests(ClientHarness client)
{
    [Theory]
    [InlineData("""{"selectedTheme": "dark", "themes": [{"id": "classic"}, {"id": "dark", "name": "Dark", "rowNormal": "#202020", "panelAlpha": "0.5", "useWhiteText": "true"}]}""", "dark", "Dark")]
    [InlineData("""{"themes": [{"id": "first", "rowNormal": 2105376}, {"id": "classic", "rowNormal": "0x202020", "panelAlpha": 0.5, "useWhiteText": true}]}""", "classic", "Classic RALDARO")]
    [InlineData("""{"selectedTheme": "dark", "themes": {"dark": {"themeName": "Dark", "rowNormal": "202020", "panelAlpha": 0.5, "useWhiteText": true}}}""", "dark", "Dark")]
    [InlineData("""{"name": "Dark", "rowNormal": "#202020", "panelAlpha": 0.5, "useWhiteText": true}""", "custom", "Dark")]
    public void DownloadedThemeSetsColours(string json, string id, string name)
    {
        // Resets first, so values from an earlier case cannot make a later one pass.
        UITheme.ResetToDefault();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
        // Type 2 with the path /mainImage/theme.json is how the handler knows the file is the
        // theme.
        client.Feed(-74, ClientHarness.Payload(m => m.writeByte(2).writeUTF("/mainImage/theme.json").writeInt(bytes.Length).write(bytes)));

        Assert.Equal(id, UITheme.SelectedThemeId);
        Assert.Equal(name, UITheme.CurrentThemeName);
        Assert.Equal(0x202020, UITheme.RowNormal);
        Assert.Equal(0.5f, UITheme.PanelAlpha);
        Assert.True(UITheme.UseWhiteText);
        // Keys the theme leaves out keep their classic values.
        Assert.Equal(0x664400, UITheme.PanelBorder);
    }
}
