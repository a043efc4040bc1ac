/*
 * Checks what Obvitia did when it started: config binding and watching, bootstrap order, plugin
 * lookup and DLL loading, and a log line reaching both the daily file and the redirected stdout.
 * Logged and ReadShared read files that the logger and the fixture may still hold open for
 * writing.
 */
using ElleVia.Platforms.Core;

namespace ElleVia.Platforms.Tests;

[Collection("Obvitia")]
public class StartTests
{
    /// <summary>
    /// The daily file's name comes from today's date in yyyy-MM-dd form.
    /// </summary>
    private static string LogFile => Path.Combine(AppContext.BaseDirectory, "logs", $"log_{DateTime.Today:yyyy-MM-dd}.txt");

    private static string ReadShared(string path)
    {
        // FileShare.ReadWrite lets this open a file that another stream still has open for
        // writing.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }

    internal static bool Logged(string text) => File.Exists(LogFile) && ReadShared(LogFile).Contains(text);

    [Fact]
    public void Bootstrap_runs_in_order_after_config()
    {
        // "number=42" shows that config was already bound when bootstrap 20 ran.
        Assert.Equal(["20 number=42", "21"], ProbeBootstrap.Calls);
    }

    [Fact]
    public void Config_binds_the_ellevia_file_and_defaults()
    {
        Assert.Equal(42, ProbeConfig.Number);
        Assert.Equal(7, ProbeConfig.Defaulted);
        Assert.Equal("kept", ProbeConfig.Unset);
    }

    [Fact]
    public void Config_change_rebinds_only_sync_properties()
    {
        // Both keys change on disk. Only Synced, marked sync, follows the change, while Number
        // stays 42.
        File.WriteAllText(ObvitiaFixture.ConfigFile, "OBVITIA_TEST_NUMBER = 43\nOBVITIA_TEST_SYNCED = second\n");

        Assert.True(Wait.Until(() => ProbeConfig.Synced == "second"), $"Synced is '{ProbeConfig.Synced}'");
        Assert.Equal(42, ProbeConfig.Number);
    }

    [Fact]
    public void Plugins_are_found_by_name_and_service()
    {
        Assert.Equal(typeof(InAssemblyProbe), Obvitia.GetPlugin("Probe", "InAssembly"));
        Assert.Equal(typeof(InAssemblyProbe), Obvitia.GetPlugin("Probe", typeof(IProbeService)));
        // Two plugins: InAssembly, plus FromDll from the DLL in plugins/.
        Assert.Equal(2, Obvitia.GetPlugins("Probe").Count);
        Assert.Empty(Obvitia.GetPlugins("NoSuchGroup"));
        // An unknown name in a known group throws rather than returning null.
        Assert.Throws<InvalidOperationException>(() => Obvitia.GetPlugin("Probe", "Missing"));
    }

    [Fact]
    public void Dll_in_plugins_folder_is_loaded()
    {
        var type = Obvitia.GetPlugin("Probe", "FromDll");

        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "plugins", "ObvitiaPluginProbe.dll"), type.Assembly.Location);
    }

    [Fact]
    public void Log_line_reaches_console_and_daily_file()
    {
        Obvitia.CMD("sa");
        var line = $"probe line {Guid.NewGuid()}";

        Obvitia.Warn<char>(line, this);

        // The tag "[StartTests]" comes from the object passed as the second argument.
        Assert.True(Wait.Until(() => Logged($"warn:  [StartTests] {line}")), "not in the log file");
        // The fixture sends stdout to the console file only when not on Windows.
        if (!OperatingSystem.IsWindows())
            Assert.Contains(line, ReadShared(ObvitiaFixture.ConsoleFile));
    }
}
