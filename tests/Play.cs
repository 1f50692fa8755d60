using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game stand-in with the plug-in as the loader loaded it. The plug-in's state is static, so
// every test shares one game; each starts in orbit with the default settings and a three-day
// deadline, and ends by leaving the moon.
public abstract class OnGame : IDisposable
{
    protected static readonly GameSession Game = new GameSession(Array.Empty<string>());

    protected OnGame()
    {
        Set("Enabled", true);
        Set("FreshSpawnsEachMorning", true);
        Set("WipeMonstersEachMorning", false);
        Set("ShowNewDayMessage", true);
        Set("OneJobPerLanding", true);
        Game.Clock.timeUntilDeadline = 2700f;
    }

    protected static int Monsters
    {
        get { return Game.Monsters.SpawnedEnemies.Count; }
    }

    protected static void Set(string key, bool value)
    {
        Game.Plugins.Single().Config.Bind("General", key, value, "").Value = value;
    }

    // Types the commands and returns what the game printed.
    protected static string Type(params string[] commands)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            foreach (string command in commands) Game.Command(command);
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    public void Dispose()
    {
        Type("lever");
    }
}

// The built game stand-in as a process of its own, typed to through its standard input.
internal sealed class GameProcess : IDisposable
{
    private readonly Process process;
    private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

    internal GameProcess(string directory, params string[] args)
    {
        ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = directory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Game.dll"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        process = Process.Start(start);
        process.OutputDataReceived += (sender, e) =>
        {
            if (e.Data != null) lines.Add(e.Data);
        };
        process.BeginOutputReadLine();
    }

    // What the game printed for the commands; the help line of an unknown command ends it.
    internal string Type(params string[] commands)
    {
        foreach (string command in commands.Append("?")) process.StandardInput.WriteLine(command);
        StringBuilder printed = new StringBuilder();
        while (lines.TryTake(out string line, TimeSpan.FromSeconds(60)) && !line.StartsWith("Commands:")) printed.AppendLine(line);
        return printed.ToString();
    }

    public void Dispose()
    {
        process.StandardInput.WriteLine("quit");
        if (!process.WaitForExit(10000)) process.Kill();
    }
}
