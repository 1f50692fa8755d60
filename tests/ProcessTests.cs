/*
 * Starts the game as separate processes, each in its own temporary directory, and drives them by
 * typed commands. One test starts twice on one directory to check the settings file; the other
 * links a host and a joined player over a loopback port and compares their clocks.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The jobs that need the game started anew or a second player.
public class ProcessTests
{
    [Fact]
    public void LoaderStartsThePluginWithItsSettings()
    {
        string directory = Directory.CreateTempSubdirectory().FullName;
        string config = Path.Combine(directory, "BepInEx", "config", "EndlessDays.cfg");
        using (GameProcess game = new GameProcess(directory))
        {
            string start = game.Type();
            Assert.Contains("Endless Days loaded", start);
            Assert.DoesNotContain("Warning", start);
        }
        string file = File.ReadAllText(config);
        foreach (string setting in new[] { "Enabled = true", "FreshSpawnsEachMorning = true", "WipeMonstersEachMorning = false", "ShowNewDayMessage = true", "OneJobPerLanding = true" })
            Assert.Contains(setting, file);
        // Turns the plugin off and adds an unknown key; the second run must keep the change and
        // drop the key when it rewrites the file.
        File.WriteAllText(config, file.Replace("Enabled = true", "Enabled = false") + "Unused = 1\n");
        using (GameProcess game = new GameProcess(directory))
            Assert.Contains("Ship: in orbit", game.Type("land", "wait 18.1", "look"));
        file = File.ReadAllText(config);
        Assert.Contains("Enabled = false", file);
        Assert.DoesNotContain("Unused", file);
    }

    [Fact]
    public void JoinedPlayerFollowsTheHostsClock()
    {
        // Port 0 lets the system pick a free port, and stopping the listener releases it for the
        // host.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
        free.Stop();
        using GameProcess host = new GameProcess(Directory.CreateTempSubdirectory().FullName, "--host", port);
        host.Type();
        using GameProcess player = new GameProcess(Directory.CreateTempSubdirectory().FullName, "--join", port);
        host.Type("land");
        // Before the host has sent anything, the game's own clock.
        Assert.Matches("Clock: 6:0. AM", player.Type("land", "wait 0.1", "clock"));
        host.Type("wait 17");
        // Gives the host's update time to reach the player before it steps.
        Thread.Sleep(300);
        player.Type("wait 0.1");
        // Landing at 6 AM, 17 then 3 more hours end at 2 AM.
        Assert.Matches("Clock: 2:00 AM", host.Type("wait 3", "clock"));
        Thread.Sleep(300);
        string seen = player.Type("wait 0.1", "look");
        Assert.Contains("[Tip] A NEW DAY | Day 2 on this moon.", seen);
        // The player may trail the host slightly, so either side of 2 AM passes.
        Assert.Matches("Clock: (1:5.|2:0.) AM", seen);
        Assert.Contains("Sky: 0.99, sun lights off", seen);
    }
}
