/*
 * Checks the mod end to end: each test types commands into the game, asserts on the printed output
 * and calls Set between steps. Each "wait H" runs H times 50 frames of one game second, and the
 * day's 900 seconds span 6 AM to midnight. So "wait 18" reaches midnight and "wait 20" reaches 2
 * AM.
 */
using Xunit;

// One test a job, typed into the shared game as a player would.
public class JobTests : OnGame
{
    [Fact]
    public void DayRunsPastMidnightAndStartsOverInTheMorning()
    {
        Assert.Contains("Ship: landed", Type("land", "wait 20", "look"));
        string morning = Type("wait 5", "clock");
        Assert.Contains("Morning of day 2 on this moon.", morning);
        // Landing is at 6 AM and 25 hours pass, so the clock reads 7 AM; the pattern also accepts
        // the minutes just before, allowing one frame either way.
        Assert.Matches("Clock: (6:5.|7:0.) AM", morning);
        // A moon without a clock keeps the game's own day.
        Assert.Contains("Ship: in orbit", Type("lever", "land company", "wait 18.1", "look"));
    }

    [Fact]
    public void ClockShowsTrueTimeAfterMidnight()
    {
        // 6 AM plus 20 hours is 2 AM. Unpatched, globalTime stops at globalTimeAtEndOfDay, 900
        // seconds, which is midnight.
        Assert.Matches("Clock: (1:5.|2:0.) AM", Type("land", "wait 20", "clock"));
    }

    [Fact]
    public void SkyStaysNightPastTheStepAndComesBackInTheMorning()
    {
        Assert.Contains("Sky: 0.99, sun lights off", Type("land", "wait 19", "look"));
        // 25 hours in is one hour into the next day, a normalized time of 1/18, about 0.06.
        Assert.Matches("Sky: 0.0., sun lights on", Type("wait 6", "look"));
    }

    [Fact]
    public void MonstersKeepComingAfterMidnight()
    {
        Type("land", "wait 18.5");
        int atMidnight = Monsters;
        Type("wait 1.5");
        Assert.True(Monsters > atMidnight);
    }

    [Fact]
    public void MorningBringsFreshSpawnsOrAWipe()
    {
        // The moon's limit of 20 is full before 6 AM; the fresh budget lets the 8 AM wave out.
        Type("land", "wait 28");
        Assert.Equal(22, Monsters);
        Type("lever");
        Set("WipeMonstersEachMorning", true);
        Assert.Contains("Morning wipe: 20 monsters despawned", Type("land", "wait 24.5"));
        // Only the new morning's wave is planned.
        Assert.Equal(2, Game.Monsters.enemySpawnTimes.Count);
        Type("wait 1");
        Assert.Equal(2, Monsters);
    }

    [Fact]
    public void NewDayTipAtMidnightFollowsTheSettings()
    {
        Assert.Contains("[Tip] A NEW DAY | Day 2 on this moon. Still the same job", Type("land", "wait 18.1", "lever"));
        Set("OneJobPerLanding", false);
        Assert.Contains("Day 2 on this moon. The ship waits until you pull the lever.", Type("land", "wait 18.1", "lever"));
        Set("ShowNewDayMessage", false);
        Assert.DoesNotContain("A NEW DAY", Type("land", "wait 18.1"));
    }

    [Fact]
    public void StayOfTwoDaysCostsOneJob()
    {
        Assert.Contains("Deadline: DEADLINE: 2 Jobs | 2 Jobs Left | 2 Jobs Left", Type("land", "wait 44", "lever", "look"));
        Assert.Contains("[Tip] HALT! | 0 jobs left to meet the quota.", Type("land", "lever", "land", "lever"));
        Set("OneJobPerLanding", false);
        // The earlier landings used up the deadline, so it is reset to 2700 seconds, which is
        // three 900-second days.
        Game.Clock.timeUntilDeadline = 2700f;
        // 44 hours are 2200 game seconds, which leave less than one 900-second day of the 2700.
        Assert.Contains("Deadline: DEADLINE: 0 Days | 0 Days Left", Type("land", "wait 44", "lever", "look"));
    }

    [Fact]
    public void AfterTheVoteTheShipWaitsForTheLever()
    {
        // Unpatched, the vote sets the leave time 0.1 of the day ahead, which is 1.8 hours, so the
        // ship would be gone after "wait 4".
        string vote = Type("land", "wait 2", "vote", "wait 4", "look");
        Assert.Contains("[Dialogue] The dead crew voted to leave. Head back to the ship and pull the lever when you're ready.", vote);
        Assert.Contains("Ship: landed", vote);
        Assert.Contains("The ship is in orbit.", Type("lever"));
    }

    [Fact]
    public void MidnightWarningIsHiddenWhileTheDayLoops()
    {
        Assert.DoesNotContain("WARNING! The ship leaves at midnight.", Type("land", "wait 20", "lever"));
        Set("Enabled", false);
        // TimeOfDayEvents plays the warning from hour 17, which is numberOfHours minus one, and
        // 17.5 hours reach it.
        Assert.Contains("WARNING! The ship leaves at midnight.", Type("land", "wait 17.5"));
    }

    [Fact]
    public void HostSkipsTimeByChat()
    {
        Assert.Contains("[Tip] Endless Days | Only the host can skip time, on a moon.", Type("chat /skip 22", "wait 0.1"));
        // Landing at 6 AM and waiting 2 hours gives 8 AM; after the skip the clock reads 10 PM,
        // which is hour 22.
        Assert.Matches("Clock: 10:0. PM", Type("land", "wait 2", "chat /skip 22", "wait 0.1", "clock"));
        Assert.Contains("[Chat] hello", Type("chat hello"));
    }
}
