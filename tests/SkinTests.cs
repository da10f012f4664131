/*
 * Checks the skin shop and the unlock flow: card states in the skins panel, equipping, unlock
 * goals met in a match or found at launch, unlocks through social buttons, the social button
 * chosen on the Dead panel, the default skin's colour picker and the random-skin button. The
 * helpers find cards by body skin name, read the saved lock flag, tell whether a card still shows
 * any unlock control, and work through the chain of unlock popups. Goals are set through
 * SaveManager or match counters, then checked through popups, the saved skin status and the
 * equipped skin name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SkinTests : SceneTest {
    static SkinController Card(string name) => Game.skinsList.Find(s => s.bodySkinName == name);
    static SkinUnlockPanel Unlock => UIManager.Instance.skinUnlockPanel;
    static bool Locked(string name) => Save.skinsStatus.Find(s => s.name == name).isLocked;
    static bool ShowsUnlockControls(SkinController c) =>
        new[] { c.progressPanel, c.facebookButton, c.twitterButton, c.youtubeButton, c.instagramButton, c.adWatchButton }.Any(g => g.activeInHierarchy);

    /// <summary>Reads each unlock popup's skin name and closes it, until none is left.</summary>
    static List<string> CloseUnlockPopups() {
        var names = new List<string>();
        // Reads at most 10 popups. Each gets 0.2 s to fill in its skin name before the close
        // button is clicked, and the loop ends once a close leaves the SkinUnlock panel.
        for (int i = 0; i < 10 && Current == Panel.Type.SkinUnlock; i++) {
            Wait(0.2f);
            names.Add(Unlock.unlockedSkinNameText.text);
            Do("click SkinUnlockPanel/CloseButton");
        }
        return names;
    }

    [Fact]
    public void ShopShowsLockedAvailableEquippedCardsAndEquips() {
        // Twelve kills show as 12/20 on the laundryMan card. Cook is locked with no equip button,
        // and the pirate card offers its Facebook unlock.
        SaveManager.Instance.AddTotalKillCount(12);
        Do("click SkinsButton");
        Wait(0.2f);
        Assert.Equal(Panel.Type.Skins, Current);
        Assert.True(Card("defaultSkin").equippedTextImage.activeInHierarchy);
        Assert.True(Card("cook").lockedPanel.activeInHierarchy);
        Assert.False(Card("cook").equipButton.activeInHierarchy);
        Assert.Equal("12/20", Card("laundryMan").progressText.text);
        Assert.True(Card("laundryMan").progressText.gameObject.activeInHierarchy);
        Assert.True(Card("pirate").facebookButton.activeInHierarchy);
        Do("click SkinsPanel/CloseButton");
        Assert.Equal(Panel.Type.First, Current);

        // Unlocking cook in the save and relaunching is enough for its card to drop the lock and
        // every unlock control.
        SaveManager.Instance.SetSkinStatus("cook", false);
        Launch();
        Do("click SkinsButton");
        Wait(0.2f);
        Assert.False(Card("cook").lockedPanel.activeInHierarchy);
        Assert.False(ShowsUnlockControls(Card("cook")));
        Assert.True(ShowsUnlockControls(Card("laundryMan")));
        // Equipping saves the name, marks the card as equipped and scales it to 1.1, and gives the
        // default skin its equip button back.
        Do("click cook/EquipButton");
        Assert.Equal("cook", Save.equippedSkinName);
        Assert.False(ShowsUnlockControls(Card("cook")));
        Assert.True(Card("cook").equippedTextImage.activeInHierarchy);
        Assert.Equal(new Vector3(1.1f, 1.1f, 1), Card("cook").transform.localScale);
        Assert.True(Card("defaultSkin").equipButton.activeInHierarchy);
        Assert.False(Card("defaultSkin").equippedTextImage.activeInHierarchy);
    }

    [Fact]
    public void GoalsMetInMatchShowUnlockPopupsInTurnAndEquipLast() {
        PlayerPrefs.SetInt("TutorialSeen", 1);
        Do("click PlayButton");
        Wait(1f);
        // 20 total kills plus 5 in this match unlock Laundry Man and Illusionist but not Cook.
        // Their popups open one after another over the Dead panel, and the last skin unlocked is
        // equipped.
        SaveManager.Instance.AddTotalKillCount(20);
        Game.playerKillCount = 5;
        Player.Die(Player.transform.position, "Bot");
        Wait(3f);
        Assert.Equal(Panel.Type.SkinUnlock, Current);
        Assert.True(UIManager.Instance.deadPanel.gameObject.activeSelf);
        Assert.Equal(new[] { "Laundry Man", "Illusionist" }, CloseUnlockPopups());
        Assert.Equal(Panel.Type.Dead, Current);
        Assert.False(Locked("laundryMan"));
        Assert.False(Locked("illusionist"));
        Assert.True(Locked("cook"));
        Assert.Equal("illusionist", Save.equippedSkinName);
    }

    [Fact]
    public void UnlockGoalsUseAtLeastForKillsAndScoreMoreThanForTimeAndComboFirstGoalOnly() {
        var s = SaveManager.Instance;
        // Each saved best sits exactly on a goal value. The kill and score goals unlock at equal
        // values (Laundry Man, Illusionist, Cook), while the survive-time and combo values of 120
        // and 2 leave metalHead and viking locked.
        s.SetFirstPlay(false);
        s.AddTotalKillCount(20);
        s.SetBestKill(5);
        s.SetBestScore(1500);
        s.SetBestSurviveTime(120);
        s.SetBestMaxCombo(2);
        Launch();
        Assert.Equal(new[] { "Laundry Man", "Illusionist", "Cook" }, CloseUnlockPopups());
        Assert.True(Locked("metalHead"));
        Assert.True(Locked("viking"));

        // Fetched again after the relaunch. Raising the survive time to 121 and the combo to 3
        // unlocks Metal Head, while viking stays locked even with its card's kill progress forced
        // to 100.
        s = SaveManager.Instance;
        s.SetBestSurviveTime(121);
        s.SetBestMaxCombo(3);
        Card("viking").killProgressCount = 100;
        // CheckUnlockedSkin runs the goal check on demand. The popup is then read after the skins
        // panel has been opened and closed.
        Do("call GameManager.CheckUnlockedSkin", "click SkinsButton", "click SkinsPanel/CloseButton");
        Assert.Equal(new[] { "Metal Head" }, CloseUnlockPopups());
        Assert.True(Locked("viking"));
    }

    [Fact]
    public void SocialButtonsOpenPageSaveFollowAndUnlockSkinLater() {
        Do("click SkinsButton");
        Wait(0.2f);
        var networks = new[] {
            ("pirate", "FacebookButton", "facebook", "Pirate"), ("cowboy", "TwitterButton", "twitter", "Cowboy"),
            ("knight", "YoutubeButton", "youtube", "Knight"), ("wizard", "InstagramButton", "instagram", "Wizard") };
        // Each locked card's social button opens that network's page. 1.3 s later, still on the
        // Skins panel, one popup names the skin, and the skin is then unlocked with no unlock
        // controls left.
        foreach (var (skin, button, site, header) in networks) {
            Do("click " + skin + "/Locked/" + button);
            Assert.Equal("https://" + site + ".example/arena", Application.OpenedUrls.Last());
            Wait(1f);
            Assert.Equal(Panel.Type.Skins, Current);
            Wait(0.3f);
            Assert.Equal(new[] { header }, CloseUnlockPopups());
            Assert.False(Locked(skin));
            Assert.False(ShowsUnlockControls(Card(skin)));
            Assert.Equal(Panel.Type.Skins, Current);
        }
        // All four follows are saved, and wizard, the last skin unlocked, is equipped.
        Assert.True(Save.facebookLiked && Save.twitterFollowed && Save.youtubeSubscribed && Save.instagramFollowed);
        Assert.Equal("wizard", Save.equippedSkinName);
    }

    [Fact]
    public void DeadPanelPrefersUnfollowedNetworkThenAnyOnceAllFollowed() {
        var s = SaveManager.Instance;
        s.SetFirstPlay(false);
        s.LikeFacebook();
        s.FollowTwitter();
        s.SubscribeYoutube();
        Launch();
        var dead = UIManager.Instance.deadPanel;
        var buttons = new[] { dead.facebookLikeButton, dead.twitterLikeButton, dead.youtubeButton, dead.instagramButton };
        // With three networks followed, only the unfollowed one is shown, here across eight picks.
        Assert.Equal(new[] { dead.instagramButton }, buttons.Where(b => b.activeSelf));
        for (int i = 0; i < 8; i++) {
            Do("call DeadPanel.ShowRandomLockedSocialButton");
            Assert.Equal(new[] { dead.instagramButton }, buttons.Where(b => b.activeSelf));
        }

        // Once all four are followed, each pick shows exactly one button, and twelve picks show
        // more than one distinct button.
        Do("click DeadPanel/InstagramButton");
        Assert.True(Save.instagramFollowed);
        var shown = new HashSet<GameObject>();
        for (int i = 0; i < 12; i++) {
            Do("call DeadPanel.ShowRandomLockedSocialButton");
            Assert.Single(buttons, b => b.activeSelf);
            shown.Add(buttons.First(b => b.activeSelf));
        }
        Assert.True(shown.Count > 1);
    }

    [Fact]
    public void DefaultSkinColourStepsWrapSaveAndRecolourPreview() {
        Do("click SkinsButton");
        Wait(0.2f);
        var card = Card("defaultSkin");
        var selector = card.chooseColorPanel.GetComponent<ColorSelector>();
        var body = card.bodyAnimation.Skeleton.FindSlot("body");
        var colors = Game.humanColorList;
        int last = colors.Count - 1;
        // Starting from colour 0: Next goes to 1, Prev to 0, Prev wraps to the last index, Next
        // wraps back to 0, and Prev goes to the last index again. Each step is saved and applied
        // both to the selector swatch and to the preview's body slot, which is compared on RGB
        // only.
        foreach (var (button, id) in new[] { ("Next", 1), ("Prev", 0), ("Prev", last), ("Next", 0), ("Prev", last) }) {
            Do("click " + button + "ColorButton");
            Assert.Equal(id, Save.defaultSkinColorId);
            Assert.Equal(colors[id], selector.bodyColor.color);
            Assert.Equal(colors[id], new Color(body.r, body.g, body.b));
        }
        // The last index survives a relaunch.
        Launch();
        Assert.Equal(last, Save.defaultSkinColorId);
    }

    [Fact]
    public void RandomSkinButtonPlaysWithAnotherSkinKeepingTheSavedOne() {
        PlayerPrefs.SetInt("TutorialSeen", 1);
        // The random button starts a match with a skin other than the default, applied to the head
        // skeleton too, and leaves the saved choice unchanged.
        Do("click RandomSkinButton");
        Assert.Equal(Panel.Type.Game, Current);
        Assert.NotEqual(Card("defaultSkin"), Player.equippedSkin);
        Assert.Equal(Player.equippedSkin.bodySkinName, Player.headAnimation.Skeleton.SkinName);
        Assert.Equal("defaultSkin", Save.equippedSkinName);

        // Each later match started with the play button returns to the saved default skin.
        for (int i = 0; i < 3; i++) {
            Player.Die(Player.transform.position, "Bot");
            Wait(3f);
            Do("click PlayButton");
            Assert.Equal(Card("defaultSkin"), Player.equippedSkin);
        }
    }
}
