/*
 * Runs the arena's creatures frame by frame: bot brains going through their states, bots fleeing
 * an immune player, farming that holds, aims that end cleanly when their target vanishes, pieces
 * that score on touch, diglets and moles that pop up, warn, surface and score, the nearest-human
 * query and pooled respawns. Most loops step 1/60 s at a time and cap their frame count, and many
 * place a creature again each frame to hold a situation in place. Despawning through PoolManager
 * is how a test makes a creature go away.
 */
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Xunit;

public class CreatureTests : SceneTest {
    /// <summary>
    /// Returns null when no pool has this name.
    /// </summary>
    static PoolManager.Pool PoolOf(string name) => PoolManager.Instance.pools.Find(p => p.name == name);
    /// <summary>
    /// A creature is read as above ground while its BoxCollider2D is enabled.
    /// </summary>
    static bool Shown(Component c) => c.GetComponent<BoxCollider2D>().enabled;
    /// <summary>
    /// A null target is never near, and otherwise it must be less than d units from the human.
    /// </summary>
    static bool Near(Human h, Component c, float d) => c != null && Vector2.Distance(c.transform.position, h.transform.position) < d;

    [Fact]
    public void BotsWanderFarmHuntFightSprintReturn_FleeImmunePlayer() {
        var bots = Game.humans.Where(h => h != Player).ToList();
        var seen = new HashSet<string>();
        var dead = new HashSet<Human>();
        var swinging = new HashSet<Human>();
        // The loop runs ten seconds of frames and collects a label for each brain state and event
        // it sees.
        for (int i = 0; i < 10 * 60; i++) {
            Wait(1 / 60f);
            if (i == 20) // before they look around, each bot walks off on its own random heading
                Assert.True(bots.Count(b => b.GetComponent<Rigidbody2D>().velocity.magnitude > 4f) >= 20);
            foreach (var b in bots.Where(b => b.gameObject.activeSelf)) {
                seen.Add(b.GetComponent<Brain>().state.ToString());
                if (b.isSprinting) seen.Add("sprint");
                // A bot that was seen dead and is later active and alive again counts as back.
                if (b.isDead) dead.Add(b); else if (dead.Contains(b)) seen.Add("back");
                // A swing is labelled only on its first frame. Leaving the set when the attack
                // ends lets the next swing be labelled again.
                if (!b.isAttacking) swinging.Remove(b);
                else if (swinging.Add(b)) // at whom: a human near, else a surfaced mole, else a diglet
                    seen.Add(Near(b, b.nearestHuman, 10f) ? "fight" : Near(b, b.nearestMole, 5.5f) && b.nearestMole.isStopped ? "hunt" : Near(b, b.nearestDiglet, 5f) ? "farm" : "swing");
            }
            if (AIManager.Instance.diglets.Any(d => !d.head.activeSelf)) seen.Add("diglet hit");
        }
        // Except leaves only the labels never seen, so all ten must appear.
        Assert.Empty(new[] { "Idle", "Farming", "Hunting", "Targetting", "farm", "hunt", "fight", "diglet hit", "sprint", "back" }.Except(seen));

        StartMatch(); // 7 s of immunity: even a bigger bot that targets the player runs away from it
        Human bot = Game.humans.First(h => h != Player && h.gameObject.activeSelf && !h.isDead);
        bot.GainScore(5f, false, false);
        var brain = bot.GetComponent<Brain>();
        var away = new Vector3(Player.transform.position.x > 0 ? -6 : 6, 1, 0); // toward the middle
        int targetting = 0;
        // The bot is held about 6 units from the player until it has targeted the player for more
        // than 15 frames in a row. Its heading must also point within about 18 degrees of away (a
        // dot product above 0.95), or the loop ends after 300 frames.
        for (int i = 0; i < 300 && !(targetting > 15 && Vector2.Dot(brain.newDirection, away.normalized) > 0.95f); i++) {
            bot.transform.position = Player.transform.position + away;
            Wait(1 / 60f);
            // The run drops to 0 whenever the bot leaves Targetting or its nearest human is
            // someone else.
            targetting = brain.state == Brain.AIState.Targetting && bot.nearestHuman == Player ? targetting + 1 : 0;
        }
        Assert.True(targetting > 15);
        float farthest = 0f;
        // Once the bot is no longer moved by the test, at some point within 1.5 s it must be more
        // than 10 units from the player.
        for (int i = 0; i < 90; i++, Wait(1 / 60f)) farthest = Mathf.Max(farthest, Vector2.Distance(bot.transform.position, Player.transform.position));
        Assert.True(farthest > 10f);
    }

    [Fact]
    public void FarmingBotKeepsFarming_BotLetsGoOfDigletAndPlayerThatAreGone() {
        var bots = Game.humans.Where(h => h != Player).ToList();
        Human bot = bots[0];
        var brain = bot.GetComponent<Brain>();
        // The 60 s respawn delay keeps despawned bots away for the rest of the test.
        PoolOf("Human").respawnDelay = 60f;
        Wait(2.5f); // every bot has begun to look around
        foreach (var m in AIManager.Instance.moles) PoolManager.Instance.Despawn(m.gameObject);
        foreach (var b in bots.Skip(1)) PoolManager.Instance.Despawn(b.gameObject); // the bot is alone
        Diglet d = AIManager.Instance.diglets[0];
        var states = new List<Brain.AIState>();
        for (int i = 0; i < 60; i++) { // 5.5 units from a diglet: near enough to farm, too far to swing
            bot.transform.position = d.transform.position + new Vector3(5.5f, 0, 0);
            Wait(1 / 60f);
            // Recording starts at the first Farming frame, and every state after it must stay
            // Farming for more than 30 frames.
            if (states.Count > 0 || brain.state == Brain.AIState.Farming) states.Add(brain.state);
        }
        Assert.True(states.Count > 30);
        Assert.All(states, s => Assert.Equal(Brain.AIState.Farming, s));

        for (int i = 0; i < 30 && !brain.isRotating; i++) { // it aims at a diglet, and every diglet goes
            bot.transform.position = d.transform.position + new Vector3(3f, 0, 0);
            Wait(1 / 60f);
        }
        Assert.True(brain.isRotating);
        // Every diglet goes while the bot is aiming, and half a second later no engine exception
        // may have been raised.
        foreach (var g in AIManager.Instance.diglets) PoolManager.Instance.Despawn(g.gameObject);
        Wait(0.5f);
        Assert.Empty(EngineLoop.Exceptions);

        StartMatch(); // a bigger bot charges the player, who dies during the aim
        // With immunity off, the bigger bot goes for the player instead of fleeing as in the
        // previous test.
        Game.immunityCooldown = 0f;
        bot.GainScore(5f, false, false);
        for (int i = 0; i < 60 && !(brain.isRotating && bot.nearestHuman == Player); i++) {
            bot.transform.position = Player.transform.position + new Vector3(4f, 0, 0);
            Wait(1 / 60f);
        }
        Assert.True(brain.isRotating && brain.state == Brain.AIState.Targetting);
        Player.Die(bot.transform.position, bot.humanName);
        // The player dies in the middle of the aim, and the bot must stop rotating within 90
        // frames without an exception.
        for (int i = 0; i < 90 && brain.isRotating; i++) Wait(1 / 60f);
        Assert.False(brain.isRotating);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TouchedPieceScoresAndGoesBackToPool() {
        StartMatch();
        GameObject piece = PoolOf("Piece").objects.First(p => p.activeSelf);
        piece.transform.position = Player.transform.position;
        int score = Player.score;
        float head = Player.headSize;
        // A single frame must return the piece to its pool, inactive but still listed, and add 7
        // to the score and 0.01 to the head size (checked to 4 decimals).
        EngineLoop.RunFrame();
        Assert.False(piece.activeSelf);
        Assert.Contains(piece, PoolOf("Piece").objects);
        Assert.Equal(score + 7, Player.score);
        Assert.Equal(head + 0.01f, Player.headSize, 4);
    }

    [Fact]
    public void DigletPopsHidesMoves_HitBurstsAndScores() {
        StartMatch();
        Diglet d = AIManager.Instance.diglets[0];
        // The diglet is first waited out until it hides, then until it shows, so the checks below
        // begin at a fresh pop-up.
        for (int i = 0; i < 400 && Shown(d); i++) Wait(1 / 60f);
        for (int i = 0; i < 400 && !Shown(d); i++) Wait(1 / 60f);
        d.transform.position = Player.transform.position + new Vector3(4, 0, 0); // near the player, whom bots avoid
        Vector3 at = d.transform.position;
        // Left alone, it hides where it is with its head still on, then within 60 frames shows up
        // somewhere else.
        for (int i = 0; i < 200 && Shown(d); i++) Wait(1 / 60f);
        Assert.True(!Shown(d) && d.head.activeSelf && d.transform.position == at); // hides where it is...
        for (int i = 0; i < 60 && d.transform.position == at; i++) Wait(1 / 60f);
        Assert.True(Shown(d) && d.head.activeSelf); // ...and pops up elsewhere
        Assert.NotEqual(at, d.transform.position);

        // Placed at the hammer's point, the diglet is hit by one swing: head and collider go off,
        // the score rises by 18, one little-worm hit is counted and 4 or 5 active pieces lie on
        // the spot.
        d.transform.position = at = Player.hammerCollider.transform.position;
        int score = Player.score;
        Do("click AttackButton");
        for (int i = 0; i < 30 && d.head.activeSelf; i++) EngineLoop.RunFrame();
        Assert.False(d.head.activeSelf);
        Assert.False(Shown(d));
        Assert.Equal(score + 18, Player.score);
        Assert.Equal(1, Game.playerLittleWormHitCount);
        Assert.InRange(PoolOf("Piece").objects.Count(p => p.activeSelf && p.transform.position == at), 4, 5);
    }

    [Fact]
    public void MoleMovesWarnsSurfacesKnocksBackCountsHitsAndDives() {
        Mole m = AIManager.Instance.moles[0];
        var warn = m.warning.GetComponent<SkeletonAnimation>();
        var seen = new List<string>();
        Vector3 from = m.transform.position;
        float pushed = 0f;
        int swings = 0;
        // Every 0.05 s the mole's phase is recorded only when it changes, and the loop ends at the
        // second "under" or after 400 steps, which is 20 s.
        for (int i = 0; i < 400 && seen.Count(s => s == "under") < 2; i++) {
            string s = m.isStopped ? (m.head.activeSelf ? "up" : "stopping") : m.warning.activeSelf ? warn.AnimationName : "under";
            if (seen.LastOrDefault() != s) seen.Add(s);
            if (s == "red_sign" && Current != Panel.Type.Game) StartMatch(); // the player joins, immune, before it surfaces
            if (Shown(m) && pushed == 0f) Player.transform.position = m.transform.position + new Vector3(m.transform.position.x > 0 ? -1 : 1, 0, 0); // toward the middle
            if (Player.isPlayingPushEffect) pushed = Mathf.Max(pushed, Vector2.Distance(Player.transform.position, m.transform.position));
            else if (s == "up" && Shown(m.head.transform) && Player.canAttack && swings < 2) {
                Vector3 reach = Player.hammerCollider.transform.position - Player.transform.position;
                Player.transform.position = m.head.transform.position - 1.3f * reach;
                Do("click AttackButton");
                swings++;
            }
            Wait(0.05f);
            // While the first "under" phase lasts, the mole must be moving.
            if (seen.Count == 1) Assert.NotEqual(Vector2.zero, m.GetComponent<Rigidbody2D>().velocity);
        }
        // Besides the exact order of phases, the mole must travel more than 5 units, push the
        // player more than 5 units away, show x2 and count two big-worm hits.
        Assert.Equal(new[] { "under", "yellow_sign", "red_sign", "stopping", "up", "under" }, seen);
        Assert.True(Vector2.Distance(from, m.transform.position) > 5f);
        Assert.True(pushed > 5f);
        Assert.Equal("x2", m.hitText.text);
        Assert.Equal(2, Game.playerBigWormHitCount);

        // A second after surfacing, the head is down and the mole has moved more than a unit.
        Vector3 surfacedAt = m.transform.position;
        Wait(1f);
        Assert.False(m.head.activeSelf);
        Assert.True(Vector2.Distance(surfacedAt, m.transform.position) > 1f);
    }

    [Fact]
    public void AIManagerGivesNearestLivingOtherHumanOrNull() {
        var ai = AIManager.Instance;
        var bots = Game.humans.Where(h => h != Player && h.gameObject.activeSelf).ToList();
        // All bots are first parked at (40, 40), about 56.6 from the origin, which is farther than
        // any of the placed ones.
        foreach (var b in bots) b.transform.position = new Vector3(40, 40, 0);
        Human asker = bots[0], dead = bots[1], gone = bots[2], near = bots[3], far = bots[4];
        asker.transform.position = Vector3.zero;
        dead.transform.position = new Vector3(1, 0, 0);
        gone.transform.position = new Vector3(0, 1, 0);
        near.transform.position = new Vector3(0, 2, 0);
        far.transform.position = new Vector3(3, 0, 0);
        dead.Die(Vector3.zero, "x");
        PoolManager.Instance.Despawn(gone.gameObject);
        // From the origin, the dead bot is 1 away, the despawned one 1, near 2 and far 3. With the
        // dead and despawned bots skipped and the asker left out by its name, near is returned.
        Assert.Same(near, ai.RequestClosestHuman(Vector3.zero, asker.humanName, true));

        foreach (var b in bots.Skip(1)) PoolManager.Instance.Despawn(b.gameObject);
        // Once every other bot is despawned, no human qualifies and null is returned.
        Assert.Null(ai.RequestClosestHuman(Vector3.zero, asker.humanName, true));
    }

    [Fact]
    public void PoolReusesGrowsAndBringsHumanBack() {
        var pool = PoolOf("Piece");
        // Spawning until no inactive piece remains leaves the pool with no free object.
        for (int free = pool.objects.Count(p => !p.activeSelf); free > 0; free--) PoolManager.Instance.Spawn("Piece");
        int size = pool.objects.Count;
        GameObject piece = pool.objects[5];
        // The despawned piece is the next one spawned and is moved to the given position. With no
        // piece free after that, a new one is made and the pool grows by one.
        PoolManager.Instance.Despawn(piece);
        Assert.Same(piece, PoolManager.Instance.Spawn("Piece", new Vector3(3, 4, 0), Quaternion.identity));
        Assert.Equal(new Vector3(3, 4, 0), piece.transform.position);
        Assert.NotSame(piece, PoolManager.Instance.Spawn("Piece"));
        Assert.Equal(size + 1, pool.objects.Count);

        Human bot = Game.humans.First(h => h != Player && h.gameObject.activeSelf);
        bot.transform.position = new Vector3(100, 100, 0); // outside the arena
        PoolManager.Instance.Despawn(bot.gameObject);
        // The despawned bot comes back between 2.9 and 3.1 s later, placed within 40 units of the
        // origin on both axes.
        Wait(2.9f);
        Assert.False(bot.gameObject.activeSelf);
        Wait(0.2f);
        Assert.True(bot.gameObject.activeSelf);
        Assert.InRange(bot.transform.position.x, -40f, 40f);
        Assert.InRange(bot.transform.position.y, -40f, 40f);
    }
}
