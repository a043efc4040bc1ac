/*
 * Tests for the quest model and ServerConfig. The quest test switches the language to 1 with two
 * translation entries, and restores it in a finally block. The server.json theory overwrites the
 * harness's file, clears the private load flag through reflection so that Load reads the file
 * again, and restores the file and the static settings afterwards.
 */
using System.Reflection;

namespace ClientNew.Tests;

/// <summary>
/// Dungeon.cs: a quest (Task) translated and wrapped to the panel; ServerConfig.Load from
/// server.json (user:// here) in each form it reads.
/// </summary>
[Collection("Client")]
public class QuestTests(ClientHarness client)
{
    /// <summary>
    /// Load reads server.json only while this private static flag is false, so each case resets it.
    /// </summary>
    private static readonly FieldInfo IsLoaded = typeof(ServerConfig).GetField("isLoaded", BindingFlags.NonPublic | BindingFlags.Static)!;

    [Fact]
    public void QuestIsTranslatedAndWrappedKeepingEmptySteps()
    {
        // Maps both Vietnamese words to English, so the quest's name and step name are translated.
        RALDARO.ClientNew.Localization.LocalizationBridge.ViToEnMap["Nhiệm vụ"] = "Quest";
        RALDARO.ClientNew.Localization.LocalizationBridge.ViToEnMap["Bước"] = "Step";
        RALDARO.ClientNew.Localization.mResources.language = 1;
        try
        {
            // Forty words are too wide for one panel line and must wrap.
            string detail = string.Join(" ", Enumerable.Repeat("word", 40));
            var task = new Task(3, 1, "Nhiệm vụ", detail, ["Bước", null], [-1, -1], 5, ["Bước", null]);

            Assert.Equal(["Quest"], task.names);
            Assert.True(task.details.Length > 1);
            // Joining the wrapped lines with spaces gives back the full text, so no word is lost
            // or split.
            Assert.Equal(detail, string.Join(" ", task.details));
            // Each line must fit within 20 pixels less than the panel width, measured with the
            // tahoma_7 font.
            Assert.All(task.details, line => Assert.True(mFont.tahoma_7.getWidth(line) <= Panel.WIDTH_PANEL - 20));
            // A step the quest frame left empty stays null for the panel to skip.
            Assert.Equal(["Step", null], task.subNames);
            Assert.Equal(["Step", null], task.contentInfo);
        }
        finally { RALDARO.ClientNew.Localization.mResources.language = 0; }
    }

    [Theory]
    [InlineData("""{"server": " 127.0.0.1:7000 ", "server_name": "Test"}""", "127.0.0.1", 7000, "Test")]
    [InlineData("""{"server": "https://127.0.0.1/game"}""", "127.0.0.1", 443, "Obvitia Server")]
    [InlineData("""{"server": "127.0.0.1"}""", "127.0.0.1", 14445, "Obvitia Server")]
    [InlineData("""{"server_host": "localhost", "server_port": "7001"}""", "localhost", 7001, "Obvitia Server")]
    [InlineData("""{"server_host": "localhost", "server_port": 7002, "auto_download_resource": false}""", "localhost", 7002, "Obvitia Server")]
    public void ServerJsonFormsSetTheAddress(string json, string host, int port, string name)
    {
        string path = Path.Combine(client.UserDir, "server.json");
        string saved = File.ReadAllText(path);
        var (cluster, savedHost, savedPort, savedName) = (ServerConfig.ClusterUrl, ServerConfig.Host, ServerConfig.Port, ServerConfig.ServerName);
        try
        {
            // Every case also gets a cluster_url padded with spaces, which must come back trimmed.
            File.WriteAllText(path, json.Replace("}", ", \"cluster_url\": \" https://127.0.0.1:9/c.json \"}"));
            IsLoaded.SetValue(null, false);
            // Cases: host:port with spaces is trimmed; an https URL gives port 443; a bare host
            // gives 14445; server_host with server_port is read as a string or a number; a missing
            // name gives the default.
            ServerConfig.Load();

            Assert.Equal((host, port, name), (ServerConfig.Host, ServerConfig.Port, ServerConfig.ServerName));
            Assert.Equal("https://127.0.0.1:9/c.json", ServerConfig.ClusterUrl);
            // Auto download stays on unless the JSON sets it to false.
            Assert.Equal(!json.Contains("false"), ServerConfig.AutoDownloadResource);
        }
        finally
        {
            // Restores the file and the statics that Load changed, so later tests see the
            // harness's server.
            File.WriteAllText(path, saved);
            (ServerConfig.ClusterUrl, ServerConfig.Host, ServerConfig.Port, ServerConfig.ServerName) = (cluster, savedHost, savedPort, savedName);
            ServerConfig.AutoDownloadResource = true;
        }
    }
}
