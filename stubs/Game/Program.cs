// Stand-in for the game's program: it starts the network, loads the plug-ins through the
// BepInEx stand-in's loader, builds the game and takes a player's commands, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using Unity.Netcode;

public class GameSession
{
    public static readonly SelectableLevel TimedMoon = new SelectableLevel { PlanetName = "Cinder" };
    public static readonly SelectableLevel Company = new SelectableLevel { PlanetName = "Company", planetHasTime = false };

    public readonly List<BaseUnityPlugin> Plugins;
    public readonly NetworkManager Network;
    public readonly StartOfRound Round;
    public readonly TimeOfDay Clock;
    public readonly RoundManager Monsters;
    public readonly HUDManager Hud;

    // "--host PORT" takes players on 127.0.0.1:PORT, "--join PORT" joins one there; with
    // neither, the game is a host that nobody joins.
    public GameSession(string[] args)
    {
        int port = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 0;
        Network = args.Length > 1 && args[0] == "--join" ? NetworkManager.StartClient(port) : NetworkManager.StartHost(port);
        Plugins = Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins"), Path.GetFullPath(Path.Combine("BepInEx", "config")));
        Hud = new HUDManager();
        Monsters = new RoundManager();
        Round = new StartOfRound();
        Clock = new TimeOfDay();
        Clock.UpdateProfitQuotaCurrentTime();
        Hud.DisplayDaysLeft(Clock.daysUntilDeadline);
    }

    public static void Main(string[] args)
    {
        GameSession game = new GameSession(args);
        string line;
        while ((line = Console.ReadLine()) != null && game.Command(line))
        {
        }
    }

    public void Frame()
    {
        Round.Tick();
        Clock.Update();
        Network.NetworkUpdate();
    }

    // Runs one command; false on "quit".
    public bool Command(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        switch (words[0])
        {
            case "land":
                if (Round.inShipPhase) Round.Land(words.Length > 1 && words[1] == "company" ? Company : TimedMoon);
                break;
            case "wait":
                float hours = float.Parse(words[1], CultureInfo.InvariantCulture);
                for (int i = (int)Math.Round(hours * Clock.lengthOfHours / TimeOfDay.FrameSeconds); i > 0; i--) Frame();
                break;
            case "clock":
                Console.WriteLine("Clock: " + Hud.clockNumber.text.Replace('\n', ' '));
                break;
            case "look":
                Console.WriteLine("Clock: " + Hud.clockNumber.text.Replace('\n', ' '));
                Console.WriteLine("Sky: " + Clock.sunAnimator.GetFloat("timeOfDay").ToString("0.00", CultureInfo.InvariantCulture)
                    + ", sun lights " + (Clock.sunDirect.enabled && Clock.sunIndirect.enabled ? "on" : "off"));
                Console.WriteLine("Deadline: " + Round.deadlineMonitorText.text.Replace('\n', ' ') + " | "
                    + Hud.profitQuotaDaysLeftText.text + " | " + Hud.profitQuotaDaysLeftText2.text);
                Console.WriteLine("Ship: " + (Round.shipHasLanded ? "landed on " + Round.currentLevel.PlanetName : "in orbit"));
                Console.WriteLine("Monsters: " + Monsters.SpawnedEnemies.Count);
                break;
            case "vote":
                if (Round.shipHasLanded) Clock.SetShipLeaveEarlyClientRpc();
                break;
            case "lever":
                if (!Round.shipHasLanded || Round.shipIsLeaving) break;
                Round.ShipLeave();
                Frame();
                Frame();
                break;
            case "chat":
                Hud.chatTextField.text = words.Length > 1 ? words[1] : "";
                Hud.SubmitChat_performed();
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("Commands: land, land company, wait H, clock, look, vote, lever, chat TEXT, quit");
                break;
        }
        return true;
    }
}
