using System.Reflection;

namespace ClientNew.Tests;

/// <summary>
/// Dungeon.cs: ServerConfig.Load from server.json (user:// here) in each form it reads.
/// </summary>
[Collection("Client")]
public class QuestTests(ClientHarness client)
{
    private static readonly FieldInfo IsLoaded = typeof(ServerConfig).GetField("isLoaded", BindingFlags.NonPublic | BindingFlags.Static)!;

    [Theory]
    [InlineData("""{"server": " 127.0.0.1:7000 ", "server_name": "Test"}""", "127.0.0.1", 7000, "Test")]
    [InlineData("""{"server": "https://127.0.0.1/game"}""", "127.0.0.1", 443, "Obvitia Server")]
    [InlineData("""{"server": "127.0.0.1"}""", "127.0.0.1", 14445, "Obvitia Server")]
    [InlineData("""{"server_host": "127.0.0.2", "server_port": "7001"}""", "127.0.0.2", 7001, "Obvitia Server")]
    [InlineData("""{"server_host": "127.0.0.3", "server_port": 7002, "auto_download_resource": false}""", "127.0.0.3", 7002, "Obvitia Server")]
    public void ServerJsonFormsSetTheAddress(string json, string host, int port, string name)
    {
        string path = Path.Combine(client.UserDir, "server.json");
        string saved = File.ReadAllText(path);
        var (cluster, savedHost, savedPort, savedName) = (ServerConfig.ClusterUrl, ServerConfig.Host, ServerConfig.Port, ServerConfig.ServerName);
        try
        {
            File.WriteAllText(path, json.Replace("}", ", \"cluster_url\": \" https://127.0.0.1:9/c.json \"}"));
            IsLoaded.SetValue(null, false);
            ServerConfig.Load();

            Assert.Equal((host, port, name), (ServerConfig.Host, ServerConfig.Port, ServerConfig.ServerName));
            Assert.Equal("https://127.0.0.1:9/c.json", ServerConfig.ClusterUrl);
            Assert.Equal(!json.Contains("false"), ServerConfig.AutoDownloadResource);
        }
        finally
        {
            File.WriteAllText(path, saved);
            (ServerConfig.ClusterUrl, ServerConfig.Host, ServerConfig.Port, ServerConfig.ServerName) = (cluster, savedHost, savedPort, savedName);
            ServerConfig.AutoDownloadResource = true;
        }
    }
}
