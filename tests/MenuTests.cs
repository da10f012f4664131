/*
 * Exercises the menus and panels around a match: the screenshot flow, the rate prompt, the
 * leaderboard and back-key handling, the saved player name, the frame-rate readouts, panel methods
 * invoked by name with call, the panel history stack, and the full save state across a relaunch.
 * Relaunch marks the game as played before launching again, so the app opens on the Dead panel
 * rather than the first-launch screen. Die kills the player and waits out the death sequence.
 * Several tests read recorded side effects instead of real platform calls: share posts, opened
 * URLs, toasts, console output and IMGUI labels.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets._2D;
using Xunit;

public class MenuTests : SceneTest {
    static void Relaunch() {
        SaveManager.Instance.SetFirstPlay(false);
        Launch();
    }

    /// <summary>
    /// The 3 s wait lets the death sequence reach its panel before the caller asserts.
    /// </summary>
    static void Die() {
        Player.Die(Player.transform.position, "Bot");
        Wait(3f);
    }

    [Fact]
    public void ScreenshotButtonSlidesInCapturesAndSharesAfterMatch() {
        PlayerPrefs.SetInt("TutorialSeen", 1);
        // Ten seconds of immunity keep bots off the player while the test waits for the screenshot
        // button.
        Game.immunityCooldown = 10;
        Do("click PlayButton");
        var game = UIManager.Instance.gamePanel;
        Wait(2.9f);
        // The button slides in from x = 960 to x = 760 between 2.9 s and 3.9 s into the match.
        Assert.Equal(960f, game.takeScreenshotButton.anchoredPosition.x);
        Wait(1f);
        Assert.Equal(760f, game.takeScreenshotButton.anchoredPosition.x);
        Do("click TakeScreenshotButton");
        Assert.True(game.screenshotFlashImage.gameObject.activeSelf);
        // The capture waits for the first frame drawn in the screenshot layout.
        Assert.True(game.screenshotTitleObject.activeSelf);
        // The texture is still null in the frame of the click and is set one frame later. The
        // preview that reuses it appears only after another 0.1 s.
        Assert.Null(CaptureScreenshot.instance.ScreenshotTexture);
        EngineLoop.RunFrame();
        Assert.NotNull(CaptureScreenshot.instance.ScreenshotTexture);
        Assert.True(game.screenshotTitleObject.activeSelf);
        Wait(0.1f);
        var shot = CaptureScreenshot.instance.ScreenshotTexture;
        Assert.NotNull(shot);
        Assert.True(game.tempScreenshotParent.gameObject.activeSelf);
        Assert.Same(shot, game.screenshotTempImage.texture);

        // After death the Screenshot panel opens with the same texture. Each share button posts in
        // click order with an image attached, and LockUI stays up for about a second before the
        // panel returns.
        Die();
        Assert.Equal(Panel.Type.Screenshot, Current);
        Assert.Same(shot, Game.screenshotImage.texture);
        Do("click ScreenshotPanel/FacebookButton", "click ScreenshotPanel/TwitterButton", "click ScreenshotPanel/InstagramButton");
        Assert.Equal(new[] { "facebook", "twitter", "instagram" }, UM_ShareUtility.Posts.Select(p => p.Network));
        Assert.All(UM_ShareUtility.Posts, p => Assert.NotNull(p.Image));
        Assert.Equal(Panel.Type.LockUI, Current);
        Wait(1.1f);
        Assert.Equal(Panel.Type.Screenshot, Current);
        Do("click ScreenshotPanel/CloseButton");
        Wait(0.3f);
        Assert.Equal(Panel.Type.Dead, Current);
        // Closing leads to the Dead panel and clears the stored texture.
        Assert.Null(CaptureScreenshot.instance.ScreenshotTexture);
    }

    [Fact]
    public void RatePopupAfterLongRichThirdSessionMatchRateButtonOpensStoreThenShareLink() {
        // SessionCount 2 before the relaunch makes this the third session. With a 21 s survival
        // time and a score of 301, death opens the rate prompt.
        PlayerPrefs.SetInt("SessionCount", 2);
        PlayerPrefs.SetInt("TutorialSeen", 1);
        Relaunch();
        Do("click PlayButton");
        Game.playerDieTime = 21f;
        Game.playerScore = 301;
        Die();
        Assert.Equal(Panel.Type.Rate, Current);
        Do("click RatePanel/NoButton");
        Assert.Equal(Panel.Type.Dead, Current);
        // The Dead panel's own rate button opens the store page and records GameRated. That hides
        // the button after the next match.
        Do("click DeadPanel/RateButton");
        Assert.Equal("market://details?id=" + Application.identifier, Application.OpenedUrls.Last());
        Assert.Equal(1, PlayerPrefs.GetInt("GameRated"));

        Wait(3f);
        Do("click PlayButton");
        Die();
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.False(UIManager.Instance.deadPanel.rateButton.activeSelf);
        Do("click ShareGameButton");
        // The share-game button posts to the share sheet with text that contains the store page
        // address.
        Assert.Contains(DalraVo.Utils.StorePageURL, UM_ShareUtility.Posts.Single(p => p.Network == "share sheet").Text);
    }

    [Fact]
    public void LeaderboardButtonShowsPlatformLeaderboard() {
        Relaunch();
        // The leaderboard call shows up only as console output, so stdout is redirected and then
        // restored in finally, even if the click throws.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try { Do("click LeaderboardButton"); } finally { Console.SetOut(console); }
        Assert.Contains("[leaderboard] showing", output.ToString());
    }

    [Fact]
    public void BackKeyToastsFirstQuitsOnSecondPressWithinCooldownOnly() {
        // The first Escape shows the close toast. A second press 2.5 s later only toasts again,
        // while a press 1 s after that quits. So quitting needs a repeat press within somewhere
        // between 1 s and 2.5 s of the last toast.
        Do("key Escape");
        Assert.Equal(new[] { Game.closeToastText }, AndroidJavaObject.Toasts);
        Wait(2.5f);
        Do("key Escape");
        Assert.Equal(2, AndroidJavaObject.Toasts.Count);
        Assert.False(EngineLoop.QuitRequested);
        Wait(1f);
        Do("key Escape");
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void TypedNameIsSavedAndShownOnRelaunch() {
        // Typing saves the name at once. After a relaunch the name field shows it, and typing
        // again overwrites it.
        Do("type NameField Ann");
        Assert.Equal("Ann", PlayerPrefs.GetString("PlayerName"));
        Relaunch();
        Assert.Equal("Ann", Game.deadSceneInputField.text);
        Do("type NameField Bob");
        Assert.Equal("Bob", PlayerPrefs.GetString("PlayerName"));
    }

    [Fact]
    public void FrameRateReadoutsShowAveragesAndReset() {
        // One second of stepped time gives an average of 16.7 ms, which is 1000 / 60, shown as 60
        // fps.
        var fps = EngineLoop.Objects.First(o => o.name == "FpsText").GetComponent<UnityEngine.UI.Text>();
        Wait(1f);
        Assert.StartsWith("Avg: 16.7 ms (60 fps) Frame: 16.", fps.text);
        // The UI reset button clears the averages, after which the frame readout shows 1.7 ms (600
        // fps). The IMGUI label and button drawn alongside are recorded in GUI.Labels and
        // GUI.Buttons.
        Do("click FPSCounter/ResetButton");
        Assert.EndsWith("Frame: 1.7 ms (600 fps)", fps.text);
        Assert.Equal(new[] { "16.7 ms (60 fps)" }, GUI.Labels);
        Assert.Equal(new[] { "Reset" }, GUI.Buttons);
        // frameCount is private, so it is read by reflection to prove that the IMGUI Reset button
        // zeroes the counter too.
        var frames = typeof(MobileUtilsScript).GetField("frameCount", BindingFlags.NonPublic | BindingFlags.Instance);
        var utils = EngineLoop.Objects.First(o => o.name == "MobileUtils").GetComponent<MobileUtilsScript>();
        Do("click Reset");
        Assert.Equal(0, frames.GetValue(utils));
    }

    [Fact]
    public void MenuPanelCallsSwitchToWebLayoutNewIconSocialButtonAndSlider() {
        // The best score of 900 saved here is what the web layout's best-score text must show
        // later.
        SaveManager.Instance.SetBestScore(900);
        Relaunch();
        var dead = UIManager.Instance.deadPanel;
        var social = new[] { dead.facebookLikeButton, dead.twitterLikeButton, dead.youtubeButton, dead.instagramButton };
        // The skins button's new icon stays on until the build4 preference is set to 1.
        Do("call DeadPanel.SetNewIconOnSkinsButton");
        Assert.True(dead.skinsButtonNewIcon.activeSelf);
        PlayerPrefs.SetInt("build4", 1);
        Do("call DeadPanel.SetNewIconOnSkinsButton");
        Assert.False(dead.skinsButtonNewIcon.activeSelf);
        // socialButtonNextId picks by index in the order of the social array, so 2 leaves only the
        // YouTube button shown. The random pick afterwards shows exactly one button.
        Save.socialButtonNextId = 2;
        Do("call DeadPanel.CheckSocialButtons");
        Assert.Equal(new[] { dead.youtubeButton }, social.Where(b => b.activeSelf));
        Do("call DeadPanel.ShowRandomSocialButton");
        Assert.Single(social, b => b.activeSelf);

        // The non-mobile layout swaps the results block for its web variant and hides the rate
        // button and the first three social buttons; the fourth is not asserted.
        Do("call DeadPanel.SetForNonMobile", "call DeadPanel.WriteBestScores");
        Assert.False(dead.matchResults.activeSelf);
        Assert.True(dead.matchResultsWeb.activeSelf);
        Assert.DoesNotContain(social.Take(3), b => b.activeSelf);
        Assert.False(dead.rateButton.activeSelf);
        Assert.Equal("900", dead.bestPlayerScoreTextWeb.text);

        var skins = UIManager.Instance.skinsPanel;
        // The web skins layout shows the next and previous buttons. After 1.3 s the slider has
        // moved to −1920 × 1.77, and a second call puts it back at zero.
        Do("click SkinsButton", "call SkinsPanel.SetForNonMobile", "call SkinsPanel.SetSliderForNewSkins");
        Assert.True(skins.skinsNextButton.activeSelf && skins.skinsPrevButton.activeSelf);
        Wait(1.3f);
        Assert.Equal(-1920 * 1.77f, skins.skinsSlider.anchoredPosition.x, 1);
        Do("call SkinsPanel.SetSliderForNewSkins");
        Assert.Equal(Vector3.zero, skins.skinsSlider.localPosition);
    }

    [Fact]
    public void GamePanelCallsPulseHintsHideTouchControlsAndConnectionLostDropsPlayer() {
        PlayerPrefs.SetInt("TutorialSeen", 1);
        Do("click PlayButton");
        var game = UIManager.Instance.gamePanel;
        // The skill hint widens the attack button from 200 to 240, scales the skill button to 1.2
        // and swaps the W key and right-click images to their pressed sprites. 0.4 s later all of
        // these are back at their defaults.
        Do("call GamePanel.ExpandAttackButtonForTutorial", "call GamePanel.ChangeWebTutorialSkillSprite");
        Assert.Equal(240f, game.attackButtonRectTransform.sizeDelta.x, 3);
        Assert.Equal(1.2f, game.skillButtonRectTransform.localScale.x, 3);
        Assert.Same(game.tutorialWebWKeyPressed, game.tutorialWebWKeyImage.sprite);
        Assert.Same(game.tutorialWebMouseRightClick, game.tutorialWebMouseImage.sprite);
        Wait(0.4f);
        Assert.Equal(new Vector2(200, 200), game.attackButtonRectTransform.sizeDelta);
        Assert.Equal(Vector3.one, game.skillButtonRectTransform.localScale);
        Assert.Same(game.tutorialWebWKeyDefault, game.tutorialWebWKeyImage.sprite);
        Do("call GamePanel.ChangeWebTutorialAttackSprite", "call GamePanel.ExpandSkillButtonForTutorial");
        // The attack hint does the same for the space key and left-click images, and the skill
        // button is enlarged again.
        Assert.Same(game.tutorialWebSpacePressed, game.tutorialWebSpaceImage.sprite);
        Assert.Same(game.tutorialWebMouseLeftClick, game.tutorialWebMouseImage.sprite);
        Assert.Equal(1.2f, game.skillButtonRectTransform.localScale.x, 3);
        Wait(0.4f);
        Assert.Same(game.tutorialWebSpaceDefault, game.tutorialWebSpaceImage.sprite);
        Assert.Same(game.tutorialWebMouseDefault, game.tutorialWebMouseImage.sprite);

        // The non-mobile layout hides the joystick, the attack button and the screenshot button.
        Do("call GamePanel.SetForNonMobile");
        Assert.False(game.joystick.gameObject.activeSelf || game.attackButton.gameObject.activeSelf || game.takeScreenshotButton.gameObject.activeSelf);
        // A lost connection kills and hides the player. After 4.1 s the camera's follow target is
        // no longer the player's transform.
        Do("call Human.ConnectionLost");
        Assert.True(Player.isDead);
        Assert.False(Player.gameObject.activeSelf);
        Wait(4.1f);
        Assert.NotSame(Player.transform, Game.playerController.gameCamera.transform.parent.GetComponent<Follow2DCamera>().target);
    }

    [Fact]
    public void HistoryShowsPopupsOverBaseReturnsInOrderSkipsRemovedAndDelays() {
        Relaunch();
        var ui = UIManager.Instance;
        // Game is the base panel and three entries are pushed onto the history. Removing Revive
        // takes it out, so returns go to Rate, then Screenshot, skipping Revive.
        ui.ShowPanel(Panel.Type.Game, false);
        ui.AddToPreviousPanels(Panel.Type.Screenshot, false);
        ui.AddToPreviousPanels(Panel.Type.Revive, false);
        ui.AddToPreviousPanels(Panel.Type.Rate, false);
        ui.RemoveFromPreviousPanels(Panel.Type.Revive);
        ui.ReturnToPreviousPanel();
        // Rate comes back as a popup with its filter image. The Dead panel, not the Game panel, is
        // active beneath it, while GetLastPanelType still reports Game.
        Assert.Equal(Panel.Type.Rate, Current);
        Assert.Equal(Panel.Type.Game, ui.GetLastPanelType());
        Assert.True(ui.GetPanel(Panel.Type.Rate).filterImage.activeSelf);
        Assert.True(ui.deadPanel.gameObject.activeSelf);
        Assert.False(ui.gamePanel.gameObject.activeSelf);
        ui.ReturnToPreviousPanel();
        Assert.Equal(Panel.Type.Screenshot, Current);
        Assert.False(ui.GetPanel(Panel.Type.Rate).gameObject.activeSelf);
        // The delayed return waits the full second: the panel is still Screenshot at 0.9 s and
        // Dead at 1.1 s.
        ui.ReturnToPreviousPanelWithDelay(1f);
        Wait(0.9f);
        Assert.Equal(Panel.Type.Screenshot, Current);
        Wait(0.2f);
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.False(ui.GetPanel(Panel.Type.Screenshot).gameObject.activeSelf);
        // LockUI shown as a popup keeps the Dead panel active beneath it, and a return removes
        // only the popup.
        ui.ShowPanel(Panel.Type.LockUI, true);
        Assert.Equal(Panel.Type.LockUI, ui.GetTopPanelOrPopupType());
        Assert.True(ui.deadPanel.gameObject.activeSelf);
        ui.ReturnToPreviousPanel();
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.False(ui.GetPanel(Panel.Type.LockUI).gameObject.activeSelf);
    }

    /// <summary>
    /// Prints every public SaveState field as name=value. The skin list is expanded into name and
    /// lock pairs because a List's own ToString gives only its type name, so the comparison covers
    /// each skin.
    /// </summary>
    static string Dump() => string.Join(", ", typeof(SaveState).GetFields().Select(f => f.Name + "=" +
        (f.GetValue(Save) is List<SaveState.SkinStatus> l ? string.Join(" ", l.Select(x => x.name + x.isLocked)) : f.GetValue(Save))));

    [Fact]
    public void SaveKeepsEveryFieldAcrossRelaunch() {
        var s = SaveManager.Instance;
        // Every setter and counter gets its own value, so any field that fails to persist changes
        // the dump.
        s.SetSkinStatus("cook", false);
        s.SetEquippedSkinName("cook");
        s.SetDefaultSkinColor(3);
        s.AddTotalKillCount(7);
        s.SetLastKill(1); s.SetLastScore(2); s.SetLastSurviveTime(3); s.SetLastMaxCombo(4);
        s.SetBestKill(4); s.SetBestScore(600); s.SetBestSurviveTime(100); s.SetBestMaxCombo(2);
        s.AddRewardedCount(); s.AddInterstitialCount(); s.AddUnlockedSkinCount();
        s.LikeFacebook(); s.FollowTwitter(); s.SubscribeYoutube(); s.FollowInstagram();
        s.SetFirstPlay(false);
        string before = Dump();
        // Launch reuses the same PlayerPrefs file, so the dump must match exactly. With first play
        // cleared, the app opens on the Dead panel, which shows the saved best score, and the cook
        // card is unlocked.
        Launch();
        Assert.Equal(before, Dump());
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.Equal("600", UIManager.Instance.deadPanel.bestPlayerScoreText.text);
        Assert.False(Game.skinsList.Find(c => c.bodySkinName == "cook").isLocked);
    }
}
