// Stand-in for the game's HUD: its texts are kept, and what a player would see is printed.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class HUDManager
{
    public HudText clockNumber = new HudText();
    public HudText profitQuotaDaysLeftText = new HudText();
    public HudText profitQuotaDaysLeftText2 = new HudText();
    public HudText chatTextField = new HudText();
    public Behaviour shipLeavingEarlyIcon = new Behaviour { enabled = false };

    public HUDManager()
    {
        Instance = this;
    }

    public static HUDManager Instance { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetClock(float timeNormalized, float numberOfHours, bool createNewLine = true)
    {
        clockNumber.text = GetClockTimeFormatted(timeNormalized, numberOfHours, createNewLine);
    }

    // The day's hours from 6 AM, as "5:00\nPM".
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetClockTimeFormatted(float timeNormalized, float numberOfHours, bool createNewLine = true)
    {
        int minutes = (int)(timeNormalized * numberOfHours * 60) + 360;
        int hour = minutes / 60 % 24;
        string ampm = hour < 12 ? "AM" : "PM";
        return (hour % 12 == 0 ? 12 : hour % 12) + ":" + (minutes % 60).ToString("00") + (createNewLine ? "\n" : " ") + ampm;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false)
    {
        // The stub only prints the tip; the game shows it on the HUD.
        Console.WriteLine("[Tip] " + headerText + " | " + bodyText);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReadDialogue(DialogueSegment[] dialogueArray)
    {
        foreach (DialogueSegment segment in dialogueArray) Console.WriteLine("[Dialogue] " + segment.bodyText);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisplayDaysLeft(int daysLeft)
    {
        profitQuotaDaysLeftText.text = profitQuotaDaysLeftText2.text = daysLeft == 1 ? "1 Day Left" : daysLeft + " Days Left";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SubmitChat_performed()
    {
        // The stub only prints and clears the text; the game sends it to every player's chat.
        if (chatTextField.text != "") Console.WriteLine("[Chat] " + chatTextField.text);
        chatTextField.text = "";
    }
}

public class HudText
{
    public string text { get; set; } = "";
}
