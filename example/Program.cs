// The start: makes the scene, runs its first frame, then one typed command a line from standard input
// until quit, the end of the input, or the game quits itself.
using System;
using UnityEngine;

public static class Program {
    public static void Main() {
        ArenaScene.Build();
        EngineLoop.RunFrame();
        Console.WriteLine("> scene ready; commands: wait S, click NAME, type FIELD TEXT, joy X Y, key KEY, call Type.Method [ARGS], ad close, pause S, screen, quit");
        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null) {
            if (!Host.Execute(line)) break;
        }
    }
}
