// Each test runs on a fresh scene from example/ with a fresh PlayerPrefs file and a seeded Random; no
// script may throw. The game keeps static singletons, so the tests run one at a time.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest : IDisposable {
    readonly string prefsFile = Path.Combine(Path.GetTempPath(), "arena-tests", Guid.NewGuid() + ".prefs");

    protected SceneTest() {
        EngineLoop.Reset();
        PlayerPrefs.FilePath = prefsFile;
        UnityEngine.Random.InitState(7);
        Launch();
    }

    public void Dispose() {
        var thrown = EngineLoop.Exceptions.ToArray();
        EngineLoop.Reset();
        File.Delete(prefsFile);
        Assert.Empty(thrown);
    }

    /// <summary>A new launch on the same PlayerPrefs file, as a relaunch of the app.</summary>
    protected static void Launch() {
        EngineLoop.Reset();
        ArenaScene.Build();
        EngineLoop.RunFrame();
    }

    protected static GameManager Game => GameManager.Instance;
    protected static Human Player => GameManager.Instance.player;
    protected static SaveState Save => SaveManager.Instance.state;
    protected static Panel.Type Current => UIManager.Instance.GetCurrentPanelType();
    protected static void Do(params string[] commands) { foreach (var c in commands) Host.Execute(c); }
    protected static void Wait(float seconds) => EngineLoop.Step(seconds);

    /// <summary>Plays through the first-launch tutorial into a match.</summary>
    protected static void StartMatch() {
        Do("click PlayButton");
        if (Current == Panel.Type.Tutorial) Do("click CloseButton");
    }

    /// <summary>Puts a bot right in front of the player's hammer and swings.</summary>
    protected static Human SwingAtBot() {
        Human bot = Game.humans.Find(h => h != Player && h.gameObject.activeSelf && !h.isDead);
        Vector3 front = Player.hammerCollider.transform.position;
        bot.transform.position = front;
        Do("click AttackButton");
        Wait(0.5f);
        return bot;
    }
}
