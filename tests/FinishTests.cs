/*
 * Drives the finish scene frame by frame. Each test sets PlayerStats, opens the scene and runs one
 * frame so its texts fill. A typed name and Return then start a countdown that saves the entry and
 * goes back to the menu. The tests read the Score, Analytics, Rank and Instruction texts and the
 * saved high-score table through the GameTest helpers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>FinishScene: the score, the ranking and the name entry.</summary>
public class FinishTests : GameTest
{
    private static void Enter(string name)
    {
        // The name is typed in a frame with no key held, and Return is held in the frame after it.
        Engine.Step(new KeyCode[0], name);
        Run(1, KeyCode.Return);
    }

    /// <summary>Opens the finish screen with a score, enters the name and runs to the menu, collecting
    /// the instructions shown.</summary>
    private static List<string> SaveAs(string name, int score)
    {
        PlayerStats.Score = score;
        Engine.Open(PlayerStats.FinishSceneName);
        Run(1);
        List<string> shown = new List<string> { TextOf("Instruction") };
        Enter(name);
        // The 200-frame cap makes a countdown that never ends fail the menu assert below instead
        // of looping forever. Each new instruction text is recorded once.
        for (int i = 0; i < 200 && Engine.Scene == PlayerStats.FinishSceneName; i++)
        {
            if (shown.Last() != TextOf("Instruction")) shown.Add(TextOf("Instruction"));
            Run(1);
        }
        Assert.Equal(PlayerStats.MenuSceneName, Engine.Scene);
        return shown;
    }

    [Fact]
    public void FinishScreenShowsTheRaceAndSavesTheNamedEntryInScoreOrder()
    {
        PlayerStats.Score = 50;
        PlayerStats.DeathCount = 2;
        Engine.Open(PlayerStats.FinishSceneName);
        Run(1);
        // With no saved table, the ranking holds only the player, at rank 0.
        Assert.Equal(("Your Score\n50", "Deaths: 2", "\n0. You: 50\n\n"), (TextOf("Score"), TextOf("Analytics"), TextOf("Rank")));

        Assert.Equal(new[] { "When Ready\nPress Enter", "Got It Ann!\nRestart in 3", "Got It Ann!\nRestart in 2", "Got It Ann!\nRestart in 1" },
            SaveAs("Ann", 50));
        Assert.Equal(new[] { ("Ann", 50) }, Saved());
        SaveAs("Bo", 70);
        SaveAs("al", 50);
        // Ann and al both have 50, and the later entry, al, is listed above Ann.
        Assert.Equal(new[] { ("Bo", 70), ("al", 50), ("Ann", 50) }, Saved());
    }

    [Fact]
    public void AnotherKeyCancelsTheCountdownAndAnEmptyNameIsSavedAsUnkown()
    {
        Engine.Open(PlayerStats.FinishSceneName);
        Run(1);
        Enter("Ann");
        Run(60);
        // W held 60 frames into the countdown stops it. The instruction asks for the name again,
        // and no file is written even after 200 more frames.
        Run(1, W);
        Assert.Equal("So What's Your Name Again?", TextOf("Instruction"));
        Run(200);
        Assert.Equal(PlayerStats.FinishSceneName, Engine.Scene);
        Assert.False(File.Exists(SavePath));

        SaveAs("", 30);
        Assert.Equal(new[] { ("Unkown", 30) }, Saved());
    }

    [Fact]
    public void ClearhighscoreDeletesTheSavedTable()
    {
        Save(("Ann", 5));
        SaveAs("Clearhighscore", 10);
        Assert.False(File.Exists(SavePath));
    }

    [Fact]
    public void RankingListsFourEntriesAboveAndFourBelowThePlayer()
    {
        Save(("A", 100), ("J", 10), ("B", 90), ("C", 80), ("D", 70), ("E", 60), ("F", 50), ("G", 40), ("H", 30), ("I", 20));
        PlayerStats.Score = 55;
        Engine.Open(PlayerStats.FinishSceneName);
        Run(1);
        // Ranks count from 0 over the table sorted by score, with the player placed in it: A is 0
        // and sits five above, so it is not shown; B is 1 through E 4, then You 5. J is written
        // second yet sorts last, outside the four shown below.
        Assert.Equal("1. B: 90\n2. C: 80\n3. D: 70\n4. E: 60\n\n5. You: 55\n\n6. F: 50\n7. G: 40\n8. H: 30\n9. I: 20\n", TextOf("Rank"));
    }
}
