/*
 * Checks what the player sees around death: the in-match leaderboard, the results saved and
 * reported on the Dead panel, and the revive offer with its rewarded ad. Every test starts with
 * the tutorial marked seen, so the play button leads straight into a match. The helpers set bot
 * names and scores, set the player's score on both the player and the game manager, and kill the
 * player with a 2.5 s wait for the death sequence. Events counts logged analytics events by name.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Firebase.Analytics;
using FyberPlugin;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ResultsTests : SceneTest {
    public ResultsTests() { PlayerPrefs.SetInt("TutorialSeen", 1); }

    /// <summary>
    /// A row's child 2 holds the rank and name and child 1 the score, joined with a space. Child 0
    /// is the highlight that marks the player's row.
    /// </summary>
    static string Row(int i) {
        var row = Game.leaderBoard.GetChild(i);
        return row.GetChild(2).GetComponent<Text>().text + " " + row.GetChild(1).GetComponent<Text>().text;
    }
    static bool Lit(int i) => Game.leaderBoard.GetChild(i).GetChild(0).gameObject.activeSelf;

    /// <summary>
    /// Zeroes every bot's score so only the given entries rank, then gives those names and scores
    /// to the first bots in list order. The list must have at least as many bots as there are
    /// entries.
    /// </summary>
    static List<Human> Bots(params (string name, int score)[] top) {
        var bots = Game.humans.Where(h => h != Player).ToList();
        bots.ForEach(b => b.score = 0);
        for (int i = 0; i < top.Length; i++) { bots[i].SetName(top[i].name); bots[i].score = top[i].score; }
        return bots;
    }

    static void Score(int score) { Player.score = Game.playerScore = score; }

    // Bots keep away from the player while it is immune, so waits in a match are not cut short.
    static void Immune() => Game.immunityCooldown = 999f;

    static void Die() { Player.Die(Player.transform.position, "Bot"); Wait(2.5f); }

    static int Events(string name) => FB.LoggedEvents.Count(e => e.Name == name);

    [Fact]
    public void LeaderboardShowsTopThreeAndPlayerRowWithRankAndLeaderCursor() {
        Do("type NameField Ann", "click PlayButton");
        var bots = Bots(("Maximilian123", 900), ("Bo", 800), ("Cy", 700), ("Dee", 300));
        Score(100);
        // One frame lets the leaderboard refresh. The player is 5th behind four bots, so its row
        // takes the fourth slot and is lit, and only the top bot shows the first-rank cursor.
        Wait(1 / 60f);

        // In these cases an 11-character name is kept whole, while 12- and 13-character names are
        // cut to their first 11 characters plus a dot.
        Assert.Equal("1. Maximilian1. 900", Row(0));
        Assert.Equal("2. Bo 800", Row(1));
        Assert.Equal("3. Cy 700", Row(2));
        Assert.Equal("5. Ann 100", Row(3));
        Assert.True(Lit(3));
        Assert.False(Lit(0));
        Assert.True(bots[0].firstRankCursor.activeSelf);
        Assert.False(bots[1].firstRankCursor.activeSelf);
        Assert.False(Player.firstRankCursor.activeSelf);
    }

    [Fact]
    public void LeaderboardKeepsEarlierOnTiesCutsAtWidthLimitAndListsTopFourWithPlayerInside() {
        Do("type NameField Annabelle-Lee", "click PlayButton");
        // Two bots tie at 800, and the one set first keeps the higher rank. With five bots ahead
        // the player is 6th, so the fourth row is the player's row, not 4th place.
        Bots(("Elevenchars", 900), ("Twelvechars!", 800), ("Cy", 800), ("Dee", 600), ("Eve", 550));
        Score(500);
        Game.PrintScores();
        Assert.Equal("1. Elevenchars 900", Row(0));
        Assert.Equal("2. Twelvechars. 800", Row(1));
        Assert.Equal("3. Cy 800", Row(2));
        Assert.Equal("6. Annabelle-L. 500", Row(3));

        // At 850 the player moves into the top four and takes row 1. The fourth row goes back to
        // rank 4, unlit.
        Score(850);
        Game.PrintScores();
        Assert.Equal("2. Annabelle-L. 850", Row(1));
        Assert.StartsWith("4. ", Row(3));
        Assert.True(Lit(1));
        Assert.False(Lit(3));

        Score(1000);
        Game.PrintScores();
        Assert.Equal("1. Annabelle-L. 1000", Row(0));
        Assert.True(Player.firstRankCursor.activeSelf);
    }

    [Fact]
    public void DeathShowsResultsSavesLastAndBestAndReportsBests() {
        StartMatch();
        Immune();
        // Two swings give two quick kills, hence a max combo of 2, and the 3 s wait adds survival
        // time before death.
        SwingAtBot();
        SwingAtBot();
        Wait(3f);
        int score = Player.score, time = (int)Game.playerDieTime;
        Assert.Equal(2, Game.playerMaxCombo);
        Die();

        var dead = UIManager.Instance.deadPanel;
        Assert.Equal(Panel.Type.Dead, Current);
        // On a first death the last and best values match. Each best is posted to its platform
        // leaderboard and the score is logged to analytics.
        Assert.Equal(new[] { "2", score + "", time + "s", "x2" }, new[] { dead.lastKillText.text, dead.lastPlayerScoreText.text, dead.lastSurviveTimeText.text, dead.lastMaxComboText.text });
        Assert.Equal(new[] { "2", score + "", time + "s", "x2" }, new[] { dead.bestKillText.text, dead.bestPlayerScoreText.text, dead.bestSurviveTimeText.text, dead.bestMaxComboText.text });
        Assert.Equal(score, Save.bestScore);
        Assert.Equal(new long[] { score, 2, time, 2 }, new[] { "board_highscore", "board_kills", "board_survive_time", "board_max_combo" }.Select(b => Social.Scores[b]));
        Assert.Contains(FirebaseAnalytics.LoggedEvents, e => e.Name == "GD_Player_GameResult_Score" && (double)e.ParameterValue == score);

        // The fresh match ends below the first score, so the bests stay and the best-score event
        // is logged only once.
        Do("click PlayButton");
        int second = Player.score;
        Die();
        Assert.True(second < score);
        Assert.Equal(second + "", dead.lastPlayerScoreText.text);
        Assert.Equal(score + "", dead.bestPlayerScoreText.text);
        Assert.Equal("x2", dead.bestMaxComboText.text);
        Assert.Single(FirebaseAnalytics.LoggedEvents, e => e.Name == "GD_Player_Best_Score");
    }

    [Fact]
    public void ReviveOfferedAtFiveHundredAndFinishedAdRestoresScoreAndSize() {
        StartMatch();
        Wait(2.2f);
        // Eight units at 75 points each make 600, above the revive threshold. The 2.2 s wait gives
        // the rewarded ad time to load.
        Player.GainScore(8f, false, false);
        float hammer = Player.hammerSize, head = Player.headSize;
        Die();

        Assert.Equal(Panel.Type.Revive, Current);
        Assert.Equal("600", Game.reviveScoreText.text);
        // About halfway through the countdown the heart is roughly half drained.
        Wait(3.75f);
        Assert.InRange(Game.reviveHeartImage.fillAmount, 0.45f, 0.52f);

        // Yes plays a rewarded video. When it finishes, the match resumes with the score and both
        // sizes restored, and the rewarded count is saved.
        Do("click YesButton");
        Assert.Equal(AdFormat.REWARDED_VIDEO, Fyber.Playing.AdFormat);
        Wait(5f);
        Assert.Equal(Panel.Type.Game, Current);
        Assert.True(Player.gameObject.activeSelf);
        Assert.Equal(600, Player.score);
        Assert.Equal(hammer, Player.hammerSize);
        Assert.Equal(head, Player.headSize);
        Assert.Equal(1, Save.rewardedCount);
    }

    [Fact]
    public void ReviveNeedsPointsALoadedAdAndNoRevivedLife_GapCountsDownPerStart() {
        // With no ad fill, death goes straight to the Dead panel even at 600 points.
        Fyber.Fills = false;
        StartMatch();
        Wait(2.2f);
        Score(600);
        Die();
        Assert.Equal(Panel.Type.Dead, Current);

        Fyber.Fills = true;
        Do("click PlayButton");
        Wait(2.2f);
        Assert.True(AdManager.Instance.IsRewardedAdLoaded());
        // 499 is not enough, while 500 in the next match is, so the threshold is 500 inclusive.
        Score(499);
        Die();
        Assert.Equal(Panel.Type.Dead, Current);

        Do("click PlayButton");
        Score(500);
        Die();
        Assert.Equal(Panel.Type.Revive, Current);
        Immune();
        Do("click YesButton");
        Wait(8f);
        Assert.True(Player.gameObject.activeSelf);
        Assert.Equal(1, Events("AD_REW_REQ_FILLED"));
        // A second death in the revived life goes straight to the Dead panel and logs the revived
        // survival-time event exactly once.
        Die();
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.Single(FirebaseAnalytics.LoggedEvents, e => e.Name == "GD_Player_GameResult_SurvivalTimeRevived_Classic");

        // The fill count reaches 2 only after the next match start and its 2.2 s wait. A death at
        // 500 in that match offers revive again.
        Do("click PlayButton");
        Wait(2.2f);
        Assert.Equal(2, Events("AD_REW_REQ_FILLED"));
        Score(500);
        Die();
        Assert.Equal(Panel.Type.Revive, Current);
    }

    [Fact]
    public void RevivePopupClosesOnNoExpiryAndAbortedAd_AbortSkipsInterstitial() {
        Wait(25f);
        StartMatch();
        Wait(2.2f);
        Score(600);
        Die();
        // Declining closes the offer and leads to the Dead panel.
        Do("click NoButton");
        Assert.Equal(Panel.Type.Dead, Current);

        Do("click PlayButton");
        Score(600);
        Die();
        // Left alone, the offer is still up at 7 s and gone by 7.3 s, and the player stays dead.
        Wait(7f);
        Assert.Equal(Panel.Type.Revive, Current);
        Wait(0.3f);
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.True(Player.isDead);

        Do("click PlayButton");
        Immune();
        Wait(21f);
        Score(600);
        Die();
        // An interstitial is allowed here, yet aborting the rewarded ad returns to the Dead panel
        // without playing one. The player is not revived and no interstitial is counted.
        Assert.True(AdManager.Instance.CanShowInterstitialAd(Game.lastGameTime));
        Do("click YesButton", "ad close");
        Wait(0.1f);
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.Null(Fyber.Playing);
        Assert.Equal(0, Save.interstitialCount);
        Assert.False(Player.gameObject.activeSelf);
    }
}
