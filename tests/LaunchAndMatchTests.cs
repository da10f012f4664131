/*
 * Tests what launching the scene and starting a match show: the first panel and the arena
 * population, the results panel after a relaunch with saved scores, the tutorial before a first
 * match, and the player's name taken from the name field.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LaunchAndMatchTests : SceneTest {
    [Fact]
    public void FirstLaunchShowsFirstPanelWithBotsAndCritters_RelaunchShowsResults() {
        Assert.Equal(Panel.Type.First, Current);
        Assert.Equal(25, Game.humans.Count(h => h != Player));
        // With 25 bots, 25 distinct names other than the player's means that no two bots share a
        // name and none uses the player's name.
        Assert.Equal(25, Game.humans.Select(h => h.humanName).Distinct().Count(n => n != Player.humanName));
        Assert.Equal(40, AIManager.Instance.diglets.Count);
        Assert.Equal(5, AIManager.Instance.moles.Count);
        Assert.Equal(10, Game.skinsList.Count);

        SaveManager.Instance.SetFirstPlay(false);
        SaveManager.Instance.SetLastScore(321);
        SaveManager.Instance.SetBestScore(900);
        // The relaunch reads the saved values, so the Dead panel shows the last and best scores.
        Launch();
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.Equal("321", UIManager.Instance.deadPanel.lastPlayerScoreText.text);
        Assert.Equal("900", UIManager.Instance.deadPanel.bestPlayerScoreText.text);
    }

    [Fact]
    public void PlayShowsTutorialFirstThenStartsMatchWithTypedName() {
        bool started = false;
        GameManager.OnGameStart += () => started = true;
        Do("type NameField Ann", "click PlayButton");
        Assert.Equal(Panel.Type.Tutorial, Current);
        // The player stays inactive while the tutorial is open.
        Assert.False(Player.gameObject.activeSelf);

        Do("click CloseButton");
        Assert.Equal(Panel.Type.Game, Current);
        Assert.True(started);
        Assert.Equal("Ann", Player.humanName);
        Assert.Equal("Ann", PlayerPrefs.GetString("PlayerName"));
        foreach (var bot in Game.humans.Where(h => h != Player && h.gameObject.activeSelf))
            Assert.True(Vector2.Distance(bot.transform.position, Player.transform.position) >= 17f);
    }

    [Fact]
    public void EmptyNameFieldGivesDefaultName() {
        PlayerPrefs.SetInt("TutorialSeen", 1);
        // Clearing the field after typing a name gives a nonempty default rather than the earlier
        // name.
        Do("type NameField Ann", "type NameField ");
        string fallback = Player.humanName;
        Assert.NotEqual("Ann", fallback);
        Assert.NotEmpty(fallback);
        // A name set straight on the player is not the one the match uses: play keeps the field's
        // default and saves it under PlayerName.
        Player.SetName("Zed");
        Do("click PlayButton");
        Assert.Equal(Panel.Type.Game, Current);
        Assert.Equal(fallback, Player.humanName);
        Assert.Equal(fallback, PlayerPrefs.GetString("PlayerName"));
    }
}
