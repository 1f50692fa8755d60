// Stand-in for the game's round: landing on a moon, leaving it and the day that passes.
using System;
using System.Runtime.CompilerServices;

public class StartOfRound
{
    public bool shipHasLanded;
    public bool shipIsLeaving;
    public bool inShipPhase = true;
    public SelectableLevel currentLevel;
    public HudText deadlineMonitorText = new HudText();

    public StartOfRound()
    {
        Instance = this;
    }

    public static StartOfRound Instance { get; private set; }

    public void Land(SelectableLevel level)
    {
        currentLevel = level;
        TimeOfDay.Instance.StartDay();
        RoundManager.Instance.StartDay();
        HUDManager.Instance.shipLeavingEarlyIcon.enabled = false;
        shipHasLanded = true;
        inShipPhase = false;
        Console.WriteLine("The ship lands on " + level.PlanetName + ".");
    }

    public void ShipLeave()
    {
        shipIsLeaving = true;
        Console.WriteLine("The ship is leaving.");
    }

    // A leaving ship is gone the frame after.
    public void Tick()
    {
        if (!shipIsLeaving) return;
        shipIsLeaving = false;
        shipHasLanded = false;
        inShipPhase = true;
        Console.WriteLine("The ship is in orbit.");
        // In the game, leaving plays out over several seconds before the day is passed; here the
        // next frame both puts the ship in orbit and passes the day.
        PassTimeToNextDay();
    }

    // The rest of the day is lost from the deadline.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PassTimeToNextDay()
    {
        TimeOfDay tod = TimeOfDay.Instance;
        tod.timeUntilDeadline -= tod.globalTimeAtEndOfDay - tod.globalTime;
        tod.UpdateProfitQuotaCurrentTime();
        HUDManager.Instance.DisplayDaysLeft(tod.daysUntilDeadline);
        if (tod.daysUntilDeadline == 0) HUDManager.Instance.DisplayTip("HALT!", "0 days left to meet the quota.", true);
    }
}

public class SelectableLevel
{
    public string PlanetName;
    public bool planetHasTime = true;
    public float DaySpeedMultiplier = 1f;
    public float offsetFromGlobalTime;
    public int maxEnemyPowerCount = 20;
}
