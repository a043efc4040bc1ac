using RALDARO.ClientNew.Localization;
using RALDARO.ClientNew.Network.Core;

namespace ClientNew.Tests;

/// <summary>
/// LocalizationBridge with an i18n.json delivered as a -74 resource file into the resources cache.
/// </summary>
[Collection("Client")]
public class LocalizationTests(ClientHarness client)
{
    private const string I18n = """
        {"version": 4,
         "templates": {
           "5": {"v": 1, "vi": "Chào {0}", "en": "Hello {0}", "params": ["raw"]},
           "7": {"vi": "{0}/{1}", "en": "{0}/{1}", "params": ["NUMBER", "bogus"]}},
         "buttons": {"3": {"v": 2, "vi": "Mở", "en": "Open", "key": "open"}, "4": {"vi": "Đi {a}", "en": "Go {a}"}},
         "rules": {"ui": {"Xin chào": "Hi"}}}
        """;

    private void Download(string path, string text) =>
        client.Feed(-74, ClientHarness.Payload(m => m.writeByte(2).writeUTF(path).writeInt(System.Text.Encoding.UTF8.GetByteCount(text)).write(System.Text.Encoding.UTF8.GetBytes(text))));

    [Fact]
    public void DownloadedI18nResolvesEveryMarkerForm()
    {
        Download("/configs/i18n/i18n.json", I18n);
        Assert.Equal(4, LocalizationBridge.CurrentVersion);
        try
        {
            mResources.language = 1;
            Assert.Equal("Hello Ana", LocalizationBridge.Resolve("@tpl:5|Ana"));
            Assert.Equal("!Open", LocalizationBridge.Resolve("!@btn:open"));
            Assert.Equal("Open", LocalizationBridge.Resolve("@btn:3"));
            // A label whose braces are no placeholder is shown as stored.
            Assert.Equal("Go {a}", LocalizationBridge.Resolve("@btn:4|x"));
            Assert.Equal("-2.500", LocalizationBridge.Resolve("@num:-2500"));
            Assert.Equal("x", LocalizationBridge.Resolve("@num:x"));
            Assert.Equal("hard", LocalizationBridge.Resolve("@lvl:2"));
            Assert.Equal("@zzz", LocalizationBridge.Resolve("@zzz"));
            Assert.Equal("Hi", LocalizationBridge.Resolve("Xin chào"));
            // Parameter types are read from the names, in any case; an unknown name stays raw.
            Assert.Equal("1.000/1000", LocalizationBridge.Resolve("@tpl:7|1000|1000"));

            mResources.language = 0;
            Assert.Equal("Chào Ana", LocalizationBridge.Resolve("@tpl:5|Ana"));
            Assert.Equal("Xin chào", LocalizationBridge.Resolve("Hi"));
        }
        finally { mResources.language = 0; }

        // The same file is what the next start loads from the cache.
        Assert.Contains("\"version\": 4", RALDARO.ClientNew.Infrastructure.GodotAdapters.Resources.ReadConfigText("configs/i18n/i18n.json"));
    }

    [Fact]
    public void PulledEntryAnswersAStaleButton()
    {
        Download("/configs/i18n/i18n.json", I18n);
        using var server = AuthTests.Connected();
        try
        {
            mResources.language = 1;
            // Version 9 is newer than the cached 2: the cached text shows while the pull is out.
            Assert.Equal("Open", LocalizationBridge.Resolve("@btn:9:3"));
            var (cmd, payload) = server.ReadFrame();
            Assert.Equal(Service.CMD_REQUEST, cmd);
            Assert.Equal(new byte[] { 0, 0, 0, 2, 1, 0, 0, 0, 3 }, payload);

            client.Feed(-30, ClientHarness.Payload(m => m.writeByte(127).writeByte(2)
                .writeByte(1).writeInt(3).writeShort(9).writeUTF("Mở ra").writeUTF("Open up").writeByte(0)));

            Assert.Equal("Open up", LocalizationBridge.Resolve("@btn:9:3"));
            // The answer is also written into the cached file the next start loads.
            Assert.True(SpinWait.SpinUntil(() => RALDARO.ClientNew.Infrastructure.GodotAdapters.Resources.ReadConfigText("configs/i18n/i18n.json")!.Contains("Open up"), 5000));
        }
        finally { mResources.language = 0; }
    }
}
