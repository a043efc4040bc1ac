/*
 * Tests for Obvitia's console commands, which stop, start and restart the probe manager and the
 * probe server, block and unblock IPs in the firewall, and run OS commands. Most tests begin with
 * "sa" so that everything is running whatever earlier tests left. Short forms such as xa, ra, xm,
 * rm, xs and rs are checked against their long forms.
 */
using ElleVia.Extensions;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.Platforms.Core;
using ElleVia.Platforms.Middlewares;

namespace ElleVia.Platforms.Tests;

[Collection("Obvitia")]
public class CommandTests
{
    /// <summary>
    /// Reads the server registered on the probe port and casts it; it throws if none is registered
    /// there.
    /// </summary>
    private static ProbeServer Server => (ProbeServer)ServerTransport.Servers[ProbeServer.PortNumber]!;

    [Fact]
    public void All_commands_stop_and_start_managers_and_servers()
    {
        var manager = ProbeManager.Instance;

        // xa stops everything and ra brings it back.
        Obvitia.CMD("xa");
        Assert.False(manager.Running);
        Assert.False(Server.IsStarted);

        Obvitia.CMD("ra");
        Assert.True(manager.Running);
        Assert.True(Server.IsStarted);

        Obvitia.CMD("stop all");
        Obvitia.CMD("sa");
        Assert.True(manager.Running);
        Assert.True(Server.IsStarted);
    }

    [Fact]
    public void Manager_commands_act_on_named_or_all_managers()
    {
        Obvitia.CMD("sa");
        var manager = ProbeManager.Instance;

        // Manager names match regardless of case.
        Obvitia.CMD("stop manager probemanager");
        Assert.False(manager.Running);
        Obvitia.CMD("stop manager");
        Obvitia.CMD("start -m ProbeManager");
        Assert.True(manager.Running);

        Obvitia.CMD("xm");
        Assert.False(manager.Running);
        Obvitia.CMD("restart manager ProbeManager");
        Assert.False(manager.Running);
        Obvitia.CMD("rm");
        Assert.True(manager.Running);
    }

    [Fact]
    public void Stopped_manager_loop_runs_no_update()
    {
        Obvitia.CMD("sa");
        var manager = ProbeManager.Instance;
        var before = manager.Updates;
        // NotifyWork wakes the loop; Wait.Until polls until an update has run.
        manager.NotifyWork();
        Assert.True(Wait.Until(() => manager.Updates > before));

        Obvitia.CMD("xm");
        before = manager.Updates;
        manager.NotifyWork();
        // After xm the loop gets 200 ms, and the update count must not move.
        Thread.Sleep(200);
        Assert.Equal(before, manager.Updates);

        Obvitia.CMD("sm");
        manager.NotifyWork();
        Assert.True(Wait.Until(() => manager.Updates > before));
    }

    [Fact]
    public void Server_commands_by_port_name_and_all()
    {
        Obvitia.CMD("sa");

        Obvitia.CMD($"stop server {ProbeServer.PortNumber}");
        Assert.False(Server.IsStarted);
        Obvitia.CMD("start server probeserver");
        Assert.True(Server.IsStarted);
        using (var client = new System.Net.Sockets.TcpClient())
            Assert.True(client.ConnectAsync("127.0.0.1", ProbeServer.PortNumber).Wait(5000));

        Obvitia.CMD("xs");
        Assert.False(Server.IsStarted);
        Obvitia.CMD($"restart server {ProbeServer.PortNumber}");
        Assert.False(Server.IsStarted);
        Obvitia.CMD("ss");
        Obvitia.CMD("rs");
        Assert.True(Server.IsStarted);
    }

    [Fact]
    public void Firewall_commands_block_list_and_unblock()
    {
        Obvitia.CMD("sa");
        var firewall = DIExtensions.GetModelI<FirewallMiddleware>();
        var session = new ProbeSession(Server, "10.9.8.7");

        // Blocks the IP for 5; Handle returns false for a session from it.
        Obvitia.CMD("/bf 10.9.8.7 5");
        Assert.False(firewall.Handle(session));
        Obvitia.CMD("/lf");
        // /lf writes its list to the log, which is checked through StartTests.Logged.
        Assert.True(Wait.Until(() => StartTests.Logged("IP: 10.9.8.7, Blocked Until")));

        Obvitia.CMD("/uf 10.9.8.7");
        Assert.True(firewall.Handle(session));

        // A block with 0 leaves the session allowed.
        Obvitia.CMD("/bf 10.9.8.7 0");
        Assert.True(firewall.Handle(session));
    }

    [Fact]
    public void Os_command_with_much_error_output_finishes()
    {
        // The shell prints 50000 lines to standard error before "done"; Execute must still finish
        // within ten seconds and return true.
        var run = Task.Run(() => ObvitiaCMD.Execute<char>("/cmd seq 50000 1>&2; echo done"));

        Assert.True(run.Wait(10_000), "the command did not finish");
        Assert.True(run.Result);
    }

    [Fact]
    public void Unknown_command_is_reported_as_not_run()
    {
        // Execute returns false for text it does not recognise and true for a known command.
        Assert.False(ObvitiaCMD.Execute<char>("no such command"));
        Assert.True(ObvitiaCMD.Execute<char>("sa"));
    }
}
