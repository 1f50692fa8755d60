/*
 * Checks clock display and /skip parsing by typing commands into the game shared through OnGame.
 */
using Xunit;

// The rules that the jobs rest on.
public class RuleTests : OnGame
{
    [Fact]
    public void ClockReadsTwelveAtNoonAndMidnight()
    {
        // Landing at 6 AM, 6.05 hours is just past noon, which must read 12, not 0.
        Assert.Matches("Clock: 12:0. PM", Type("land", "wait 6.05", "clock"));
        Assert.Matches("Clock: 12:0. AM", Type("wait 12", "clock"));
    }

    [Fact]
    public void SkipToAnEarlierHourRunsToTheMorningFirst()
    {
        // At 8 AM, hour 7 has passed, so the skip crosses midnight first.
        string skip = Type("land", "wait 2", "chat /skip 7", "wait 0.1", "clock");
        Assert.Contains("Midnight: day 2 on this moon.", skip);
        Assert.Contains("Morning of day 2 on this moon.", skip);
        Assert.Matches("Clock: 7:0. AM", skip);
    }

    [Fact]
    public void ChatTextThatIsNoHourGoesToTheChat()
    {
        Assert.Contains("[Chat] /skip 24", Type("land", "chat /skip 24"));
        Assert.Contains("[Chat] /skip 9 PM", Type("chat /skip 9 PM"));
    }
}
