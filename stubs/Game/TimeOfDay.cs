// Stand-in for the game's clock: the day runs from 6 AM to midnight while the ship is landed,
// and the ship leaves by itself at midnight.
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class TimeOfDay : NetworkBehaviour
{
    // Game seconds that one frame runs.
    public const float FrameSeconds = 1f;
    private const string TimeSyncMessage = "TimeSync";

    public float currentDayTime;
    public float totalTime = 900f;
    public float globalTime;
    public float normalizedTimeOfDay;
    public float lengthOfHours = 50f;
    public float nextTimeSync;
    public float shipLeaveAutomaticallyTime = 1f;
    public float timeUntilDeadline = 2700f;
    public float globalTimeAtEndOfDay;
    public int hour;
    public int numberOfHours = 18;
    public int daysUntilDeadline = 3;
    public bool shipLeavingAlertCalled;
    public DialogueSegment[] shipLeavingEarlyDialogue = { new DialogueSegment() };
    public DialogueSegment[] shipLeavingAlertDialogue = { new DialogueSegment { bodyText = "WARNING! The ship leaves at midnight." } };
    public Animator sunAnimator = new Animator();
    public Light sunDirect = new Light();
    public Light sunIndirect = new Light();

    public TimeOfDay()
    {
        Instance = this;
        // A joined player takes the host's global time.
        NetworkManager.Singleton.CustomMessagingManager.RegisterNamedMessageHandler(TimeSyncMessage, (sender, reader) =>
        {
            reader.ReadValueSafe(out float time);
            globalTime = time;
        });
    }

    public static TimeOfDay Instance { get; private set; }

    public void StartDay()
    {
        globalTime = 0f;
        globalTimeAtEndOfDay = totalTime;
        currentDayTime = normalizedTimeOfDay = nextTimeSync = 0f;
        hour = 0;
        shipLeaveAutomaticallyTime = 1f;
        shipLeavingAlertCalled = false;
        sunDirect.enabled = sunIndirect.enabled = true;
    }

    public float CalculatePlanetTime(SelectableLevel level)
    {
        return (globalTime + level.offsetFromGlobalTime) * level.DaySpeedMultiplier;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        StartOfRound round = StartOfRound.Instance;
        if (!round.shipHasLanded) return;
        float was = globalTime;
        // Each frame adds the fixed FrameSeconds here; the game's clock adds the frame's real
        // elapsed time, so one frame's length varies there.
        globalTime = Math.Min(globalTime + FrameSeconds, globalTimeAtEndOfDay);
        currentDayTime = Math.Min(CalculatePlanetTime(round.currentLevel), totalTime);
        normalizedTimeOfDay = currentDayTime / totalTime;
        int lastHour = hour;
        hour = (int)(currentDayTime / lengthOfHours);
        sunAnimator.SetFloat("timeOfDay", Math.Clamp(normalizedTimeOfDay, 0f, 0.99f));
        HUDManager.Instance.SetClock(normalizedTimeOfDay, numberOfHours);
        TimeOfDayEvents();
        if (hour != lastHour) UpdateProfitQuotaCurrentTime();
        timeUntilDeadline -= Math.Max(0f, globalTime - was);
        if (!IsServer) return;
        if (globalTime >= nextTimeSync)
        {
            nextTimeSync = globalTime + 10f;
            using FastBufferWriter writer = new FastBufferWriter(4, Allocator.Temp);
            writer.WriteValueSafe(globalTime);
            NetworkManager.Singleton.CustomMessagingManager.SendNamedMessageToAll(TimeSyncMessage, writer, NetworkDelivery.Reliable);
        }
        RoundManager.Instance.SpawnWaves(this, round.currentLevel);
        if (normalizedTimeOfDay >= shipLeaveAutomaticallyTime && !round.shipIsLeaving) round.ShipLeave();
    }

    // From the last hour on, the warning that the ship leaves at midnight plays once.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TimeOfDayEvents()
    {
        if (hour < numberOfHours - 1 || shipLeavingAlertCalled) return;
        shipLeavingAlertCalled = true;
        HUDManager.Instance.ReadDialogue(shipLeavingAlertDialogue);
    }

    // The dead crew's vote: the ship leaves a little later than now.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetShipLeaveEarlyClientRpc()
    {
        shipLeaveAutomaticallyTime = normalizedTimeOfDay + 0.1f;
        HUDManager.Instance.shipLeavingEarlyIcon.enabled = true;
        string time = HUDManager.Instance.GetClockTimeFormatted(shipLeaveAutomaticallyTime, numberOfHours, false);
        shipLeavingEarlyDialogue[0].bodyText = "WARNING! Please return by " + time + ". The ship will leave early.";
        HUDManager.Instance.ReadDialogue(shipLeavingEarlyDialogue);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateProfitQuotaCurrentTime()
    {
        daysUntilDeadline = (int)(timeUntilDeadline / totalTime);
        StartOfRound.Instance.deadlineMonitorText.text = "DEADLINE:\n" + daysUntilDeadline + " Days";
    }
}

public class DialogueSegment
{
    public string bodyText;
}
