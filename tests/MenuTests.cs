/*
 * Opens the menu with stats left from an earlier race. After five frames the screen is 1366 by 765
 * and Score, DeathCount and Level are all zero, and Return then loads TrackScene_v6.
 */
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void TitleScreenSetsSixteenByNineResetsTheStatsAndOpensTheRaceOnAKey()
    {
        PlayerStats.Score = 120;
        PlayerStats.DeathCount = 2;
        PlayerStats.Level = 1;
        Engine.Open(PlayerStats.MenuSceneName);
        Run(5);
        Assert.Equal((1366, 765), (Screen.width, Screen.height));
        Assert.Equal((0, 0, 0), (PlayerStats.Score, PlayerStats.DeathCount, PlayerStats.Level));
        Assert.Equal("MenuTrackScene", Engine.Scene);
        Run(1, KeyCode.Return);
        Assert.Equal("TrackScene_v6", Engine.Scene);
    }
}
