/*
 * Tests the ad flow through a whole scene: interstitials after a death, retries when no ad fills,
 * expiry of loaded ads, the delayed banner and a rewarded ad played outside the death flow. Each
 * test moves time with Wait, drives the UI with Do commands and then checks the current panel,
 * what the fake network is playing, the saved ad counters and counts of logged events. The
 * constructor marks the tutorial as seen, so the play button starts a match without the tutorial
 * panel.
 */
using System.Linq;
using DalraVo;
using Facebook.Unity;
using Firebase.Analytics;
using FyberPlugin;
using UnityEngine;
using Xunit;

public class AdTests : SceneTest {
    public AdTests() { PlayerPrefs.SetInt("TutorialSeen", 1); }

    static AdManager Ads => AdManager.Instance;
    /// <summary>
    /// Counts the logged Facebook events with exactly this name, such as requests that filled,
    /// failed to fill or timed out.
    /// </summary>
    static int Events(string name) => FB.LoggedEvents.Count(e => e.Name == name);
    // Bots keep away from the player for the whole wait, so a long match is not cut short.
    static void Play(float seconds) { Game.immunityCooldown = 999f; Wait(seconds); }
    /// <summary>
    /// The player dies at its own spot, killed by "Bot", and the 2.5 s wait lets whatever follows
    /// the death appear.
    /// </summary>
    static void Die() { Player.Die(Player.transform.position, "Bot"); Wait(2.5f); }

    [Fact]
    public void InterstitialAfterLongMatchLocksUIThenReturnsToDead() {
        Wait(40f);
        StartMatch();
        // A 21 s match is long enough for an interstitial after death, unlike the 10 s match in
        // the next test.
        Play(21f);
        Die();
        Assert.Equal(Panel.Type.LockUI, Current);
        Assert.Equal(AdFormat.INTERSTITIAL, Fyber.Playing.AdFormat);
        Assert.Equal(1, Save.interstitialCount);
        Wait(1f);
        Assert.Equal(Panel.Type.Dead, Current);
    }

    [Fact]
    public void InterstitialSkippedWithoutLoadedAdAfterUnlockSkinsTutorialAndShortMatch() {
        Fyber.Fills = false;
        Wait(40f);
        StartMatch();
        Play(21f);
        Player.score = Game.playerScore = 1500;
        Die();
        Assert.Equal(Panel.Type.SkinUnlock, Current);

        Fyber.Fills = true;
        Wait(10f);
        // An ad is now loaded and allowed for the last match's length, yet closing the skin
        // unlock, skins and tutorial panels still leads straight back to Dead.
        Assert.True(Ads.CanShowInterstitialAd(Game.lastGameTime));
        Do("click CloseButton");
        Assert.Equal(Panel.Type.Dead, Current);
        Do("click SkinsButton", "click CloseButton");
        Assert.Equal(Panel.Type.Dead, Current);
        Do("click TutorialButton", "click CloseButton");
        Assert.Equal(Panel.Type.Dead, Current);

        Do("click PlayButton");
        Play(10f);
        Die();
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.Equal(0, Save.interstitialCount);
        Assert.Null(Fyber.Playing);
    }

    [Fact]
    public void AdLoopsRetryUntilFilledAndRestartOnNewSession() {
        Fyber.Fills = false;
        Wait(17.5f);
        // With fills off, requests keep failing and retrying: there are three no-fill events in
        // 17.5 s, then a single fill within 11 s once fills are on. No rewarded request comes
        // before a match.
        Assert.Equal(3, Events("AD_INT_REQ_NO_FILL"));
        Fyber.Fills = true;
        Wait(11f);
        Assert.Equal(1, Events("AD_INT_REQ_FILLED"));
        Assert.DoesNotContain(FB.LoggedEvents, e => e.Name.StartsWith("AD_REW_REQ"));

        StartMatch();
        Play(2.2f);
        Assert.True(Ads.IsRewardedAdLoaded());
        Play(35f);
        // A pause of 400 starts a second session and unloads both ads, and the interstitial fills
        // again within 2.2 s.
        Do("pause 400");
        Assert.Equal(2, Utils.instance.SessionCount);
        Assert.False(Ads.IsRewardedAdLoaded());
        Assert.False(Ads.IsInterstitialAdLoaded());
        Wait(2.2f);
        Assert.Equal(2, Events("AD_INT_REQ_FILLED"));

        Die();
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.Equal(0, Save.interstitialCount);
    }

    [Fact]
    public void ExpiredInterstitialReloadsAndExpiredRewardedIsReplacedOnlyDuringPlay() {
        StartMatch();
        Play(2.2f);
        Assert.Equal(1, Events("AD_INT_REQ_FILLED"));
        Assert.Equal(1, Events("AD_REW_REQ_FILLED"));

        // A pause of 260 lets both loaded ads time out. During play the rewarded ad is requested
        // again at once, while the interstitial refills only several seconds later.
        Do("pause 260");
        Assert.Equal(1, Events("AD_INT_TIMEOUT"));
        Assert.Equal(1, Events("AD_REW_TIMEOUT"));
        Wait(2.2f);
        Assert.Equal(2, Events("AD_REW_REQ_FILLED"));
        Assert.True(Ads.IsRewardedAdLoaded());
        Assert.Equal(1, Events("AD_INT_REQ_FILLED"));
        Wait(8f);
        Assert.Equal(2, Events("AD_INT_REQ_FILLED"));

        Die();
        Do("pause 260");
        Assert.Equal(2, Events("AD_REW_TIMEOUT"));
        Assert.False(Ads.IsRewardedAdLoaded());
        Wait(3f);
        Assert.Equal(2, Events("AD_REW_REQ_FILLED"));
    }

    [Fact]
    public void BannerShownOnlyAfterWaitInPlayThenHiddenAndShownOnCall() {
        Wait(25f);
        StartMatch();
        Play(10f);
        Die();
        Wait(15f);
        Assert.Null(Fyber.Banner);

        Do("click PlayButton");
        // The banner stays hidden for the first 19.5 s of a match and is showing 0.6 s later.
        Play(19.5f);
        Assert.Null(Fyber.Banner);
        Wait(0.6f);
        Assert.True(Fyber.Banner.Visible);
        Assert.Equal(1, Events("AD_BANNER_SHOW_OK"));
        Do("call AdManager.HideBannerAd");
        Assert.False(Fyber.Banner.Visible);
        Do("call AdManager.ShowBannerAd");
        Assert.True(Fyber.Banner.Visible);
    }

    [Fact]
    public void OutOfFlowRewardedAdPlaysWithoutUsingTheGap() {
        StartMatch();
        Play(2.2f);
        // The rewarded ad counts in save data and in the Firebase user property, and the Game
        // panel stays up once it ends. The next match still gets a fresh rewarded fill.
        Do("call GameManager.ShowOutOfFlowIncentivizedAd");
        Assert.Equal(AdFormat.REWARDED_VIDEO, Fyber.Playing.AdFormat);
        Assert.Equal(1, Save.rewardedCount);
        Assert.Equal("1", FirebaseAnalytics.UserProperties["RewardedCount"]);
        Wait(5f);
        Assert.Equal(1, Events("AD_REW_SHOW_CLOSE_FINISHED"));
        Assert.Equal(Panel.Type.Game, Current);

        Die();
        Do("click PlayButton");
        Wait(2.2f);
        Assert.Equal(2, Events("AD_REW_REQ_FILLED"));
    }
}
