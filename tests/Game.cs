using System;
using System.IO;
using Steamworks;
using Xunit;

// The helpers keep their state in static classes for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game's part for the tests: starts Steam, pumps its callbacks once a frame and reads what
/// was written to the console.
/// </summary>
public static class Game {

    public static void Start() {
        SteamAPI.Init();
        Frames();
    }

    public static void Frames(int count = 5) {
        for(int frame = 0; frame < count; frame++) {
            SteamAPI.RunCallbacks();
        }
    }

    public static string ReadConsole(Action action) {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try {
            action();
        } finally {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
