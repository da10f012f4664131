/*
 * Plays short matches and checks the in-match rules: the tutorial loop and its hand-off to an
 * immune match, movement, camera and zoom, hammer kills with score and combo bonuses, sprint,
 * growth caps and the pieces a dead bot drops. Each test sends input through Do, advances time
 * with Wait or single frames, and reads state straight off the player, the game manager and the UI
 * panels. The Kill helper is shared by the kill, combo and piece tests. It reports the score as it
 * stood in the frame before the hit, so those tests can assert the exact gain.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTests : SceneTest {
    /// <summary>Swings at a bot held in front of the hammer until the hit; gives the player's score just before it.</summary>
    static Human Kill(out int scoreBefore) {
        // Picks the first live, active bot in list order.
        Human bot = Game.humans.Find(h => h != Player && h.gameObject.activeSelf && !h.isDead);
        Do("click AttackButton");
        scoreBefore = Player.score;
        // The bot moves on its own, so it is put back onto the hammer before every frame.
        // scoreBefore is refreshed each time, so it holds the score of the frame just before the
        // kill. The loop gives up after 60 frames and can return a bot that is still alive, which
        // is why callers assert isDead.
        for (int i = 0; i < 60 && !bot.isDead; i++) {
            bot.transform.position = Player.hammerCollider.transform.position;
            scoreBefore = Player.score;
            EngineLoop.RunFrame();
        }
        return bot;
    }

    [Fact]
    public void TutorialLoopsVideoAndTexts_CloseStartsImmuneMatch() {
        // On a fresh PlayerPrefs file the play button opens the tutorial first. Its text follows
        // the clip's timeline and switches from the attack string to the sprint string before 2.1
        // s.
        var tut = UIManager.Instance.tutorialPanel;
        Do("click PlayButton", "wait 0.1");
        Assert.Equal(Panel.Type.Tutorial, Current);
        Assert.True(tut.tutorialPlayer.isPlaying);
        Assert.Equal(tut.attackString, tut.tutorialText.text);
        Wait(2.1f);
        Assert.Equal(tut.sprintString, tut.tutorialText.text);
        Wait(3f); // the 5 s clip loops back to its start
        // At 5.1 s the clip has restarted, so its frame is near the start again and the text is
        // back to the attack string.
        Assert.True(tut.tutorialPlayer.frame < 60);
        Assert.Equal(tut.attackString, tut.tutorialText.text);

        Do("click CloseButton");
        Assert.False(tut.tutorialPlayer.isPlaying);
        Assert.Equal(Panel.Type.Game, Current);
        Assert.True(Player.gameObject.activeSelf);
        // Closing the tutorial starts the match with 7 s of immunity and records TutorialSeen, so
        // later play presses skip the tutorial.
        Assert.Equal(7f, Game.immunityCooldown);
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialSeen"));
    }

    [Fact]
    public void JoystickMovesAndTurns_CameraFollows_ZoomFollowsHammer() {
        StartMatch();
        Vector3 start = Player.transform.position;
        // With the joystick held up for 1 s, the velocity points straight up at full speed. The
        // player covers about 8 units and the body turns 180 degrees to face the motion.
        Do("joy 0 1", "wait 1");
        Assert.Equal(new Vector2(0, Player.movementSpeed), Player.GetComponent<Rigidbody2D>().velocity);
        Assert.InRange(Player.movementSpeed, 7.9f, 8f);
        Assert.InRange(Player.transform.position.y - start.y, 7.5f, 8.5f);
        Assert.Equal(start.x, Player.transform.position.x, 3);
        Assert.Equal(180f, Player.body.eulerAngles.z, 1);
        Camera cam = Camera.main;
        // The camera sits on the player and starts at orthographic size 10. Growing the hammer by
        // 10 widens it to 16, so zoom tracks hammer size.
        Assert.Equal(Player.transform.position.x, cam.transform.position.x, 2);
        Assert.Equal(Player.transform.position.y, cam.transform.position.y, 2);
        Assert.Equal(10f, cam.orthographicSize, 1);

        Do("joy 0 0");
        Player.GrowHammer(10f);
        Wait(1f);
        Assert.Equal(16f, cam.orthographicSize, 1);

        // Held against the arena's right edge, the player stays inside the border's wall.
        Game.immunityCooldown = 999f;
        // The player starts 2 units left of max_x_position and pushes right for 3 s. It ends 3 to
        // 5 units past that value, so max_x_position is not itself the stopping point.
        Player.transform.position = new Vector3(Game.max_x_position - 2, 0, 0);
        Do("joy 1 0", "wait 3");
        Assert.InRange(Player.transform.position.x, Game.max_x_position + 3, Game.max_x_position + 5);
    }

    [Fact]
    public void HammerKillScoresGrowsCounts_KillerNamedOnDeath() {
        StartMatch();
        Human bot = Kill(out int before);
        // A kill is worth the victim's hammer size times 75, truncated to an int; a size-1 bot
        // gives 75.
        int gain = (int)(bot.hammerSize * 75);
        Assert.True(bot.isDead);
        Assert.True(bot.dieEffect.activeSelf);
        Assert.Equal(gain, Player.score - before);
        // The same kill grows the player's body, shows the gain as floating text, and bumps both
        // the on-screen kill count and the saved total.
        Assert.True(Player.body.localScale.x > 1f);
        Assert.True(Player.bonusScoreText.gameObject.activeSelf);
        Assert.Equal("+" + gain, Player.bonusScoreText.text);
        Assert.Equal("1", Game.playerboardKillText.text);
        Assert.Equal(1, Save.totalKillCount);
        Wait(1f);
        Assert.False(bot.gameObject.activeSelf);

        // The player is placed on a second bot's hammer and that bot swings. The bot's score rises
        // and the death text quotes its name.
        Human killer = Game.humans.First(h => h != Player && h.gameObject.activeSelf && !h.isDead && h.name.Length <= 14);
        before = killer.score;
        Player.transform.position = killer.hammerCollider.transform.position;
        killer.Attack(false);
        Wait(0.5f);
        Assert.True(Player.isDead);
        Assert.True(killer.score > before);
        var deadText = Player.pController.deadText;
        Assert.True(deadText.gameObject.activeSelf);
        Assert.Equal("Killed by '" + killer.name + "'", deadText.text);
    }

    [Fact]
    public void SprintGrowsSpeedsUpShowsTextAndRefills() {
        StartMatch();
        var bar = Player.pController.sprintCooldownImage;
        Assert.Equal(1f, bar.fillAmount);
        // After 0.8 s of sprint the head is ×1.2, the hammer ×1.3, the body ×1.2 and the speed 8 ×
        // 1.55 = 12.4. The bar empties on use, and 0.8 s into the 5 s cooldown it reads about 0.8
        // / 5 = 0.16.
        Do("click SkillButton", "wait 0.8");
        Assert.Equal(1.2f, Player.headSize, 3);
        Assert.Equal(1.3f, Player.hammerSize, 3);
        Assert.Equal(1.2f, Player.body.localScale.x, 3);
        Assert.Equal(8f * 1.55f, Player.movementSpeed, 3);
        Assert.True(Game.skillText.gameObject.activeSelf);
        Assert.Equal("Sprint!", Game.skillText.text);
        Assert.InRange(bar.fillAmount, 0.15f, 0.17f);

        Wait(4.3f); // the sprint ended at 2 s and the cooldown ran out at 5 s
        Assert.Equal(1f, bar.fillAmount);
        Assert.Equal(1f, Player.headSize, 3);
        Assert.Equal(1f, Player.hammerSize, 3);
        Assert.Equal(8f, Player.movementSpeed, 3);
        Assert.False(Game.skillText.gameObject.activeSelf);
    }

    [Fact]
    public void GrowthSpanAndCaps_SpeedFallsWithHammer() {
        StartMatch();
        // The rest values are head 1, hammer 1 and speed 8 (see the sprint test). Five units give
        // 1.5, 2 and 6.5, that is +0.1, +0.2 and −0.3 per unit.
        Player.GainScore(5f, false, false); // as five kills of size 1
        Wait(0.05f);
        Assert.Equal(1.5f, Player.headSize, 3);
        Assert.Equal(2f, Player.hammerSize, 3);
        Assert.Equal(6.5f, Player.movementSpeed, 3);

        // At that rate eleven units in all would reach 2.1, 3.2 and 4.7, so the asserted 2, 3 and
        // 5 are the caps.
        Player.GainScore(6f, false, false);
        Wait(0.05f);
        Assert.Equal(2f, Player.headSize, 3);
        Assert.Equal(3f, Player.hammerSize, 3);
        Assert.Equal(5f, Player.movementSpeed, 3);

        // Sprint multiplies the capped sizes: 2 × 1.2 = 2.4 and 3 × 1.3 = 3.9. A further gain
        // during sprint does not lift them.
        Do("click SkillButton", "wait 0.7");
        Player.GainScore(1f, false, false);
        Assert.Equal(2.4f, Player.headSize, 3);
        Assert.Equal(3.9f, Player.hammerSize, 3);
    }

    [Fact]
    public void ComboBonusWithinTimer_ChainResetsAfter() {
        StartMatch();
        // The second kill lands 0.4 s after the first, inside the combo timer.
        Kill(out _);
        Wait(0.4f);
        Human second = Kill(out int before);
        int gain = (int)(second.hammerSize * 75);
        // A combo kill adds 10 × the chain length (2) plus 20 on top of the base gain, but the
        // floating text shows only base + 20. For example, a size-1 bot adds 75 + 20 + 20 = 115 to
        // the score while the text reads +95.
        Assert.Equal(gain + 10 * 2 + 20, Player.score - before);
        Assert.Equal("+" + (gain + 20), Player.bonusScoreText.text);
        Assert.Equal("Combo x2", UIManager.Instance.gamePanel.comboIndicatorText.text);
        Assert.Equal("2", Game.playerboardComboText.text);

        // After 3.1 s the chain has lapsed. The third kill scores only its base gain, while the
        // board's combo figure stays at 2.
        Wait(3.1f);
        Human third = Kill(out before);
        gain = (int)(third.hammerSize * 75);
        Assert.True(third.isDead);
        Assert.Equal(gain, Player.score - before);
        Assert.Equal("+" + gain, Player.bonusScoreText.text);
        Assert.Equal("2", Game.playerboardComboText.text);
    }

    [Fact]
    public void KilledBotLeavesPiecesOfItsColour() {
        StartMatch();
        Human bot = Game.humans.Find(h => h != Player && h.gameObject.activeSelf && !h.isDead);
        // A bot holding 1200 points drops three pieces at its death spot, each tinted with the
        // bot's colour. Kill finds the same bot because it uses the same search, which Assert.Same
        // confirms.
        bot.score = 1200;
        Assert.Same(bot, Kill(out _));
        var fresh = PoolManager.Instance.pools.Find(p => p.name == "Piece").objects
            .Where(p => p.activeSelf && p.transform.position == bot.transform.position).ToList();
        Assert.Equal(3, fresh.Count);
        Assert.All(fresh, p => Assert.Equal(bot.humanColor, p.GetComponent<SpriteRenderer>().color));
    }
}
