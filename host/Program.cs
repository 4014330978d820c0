// The start program: does the engine's part for the game's scripts (no engine runs here). It starts the
// stand-in servers and the start scenes (Startup.cs, Scenes.cs, settings.json), then runs the player loop
// until Application.Quit, passing each line typed on standard input to the game's console (once the main
// scene holds it) and printing what it answers; the end of the input ends it. With --headless, the
// unattended match host is started instead, reading its own arguments (server, guid, region, testbots,
// warmup) from the command line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool headless = Array.IndexOf(args, "--headless") >= 0;
            if (Environment.GetEnvironmentVariable("PLAYER_DATA_DIR") == null)
                Environment.SetEnvironmentVariable("PLAYER_DATA_DIR", Path.Combine(AppContext.BaseDirectory, "PlayerData"));
            // The build's own data (its resources) stays beside it, wherever the player data goes.
            Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; Application.Quit(); };

            using (Startup.Begin(new Settings(Settings.DefaultFile), headless))
            {
                BlockingCollection<string> typed = headless ? null : ReadLines();
                while (PlayerLoop.Run(1) == 1)
                {
                    // Typed lines wait for the console, which the main scene holds.
                    if (typed == null || Singleton<DebugConsole>.instance == null)
                        continue;
                    string line;
                    while (typed.TryTake(out line))
                        Console.WriteLine(DebugConsole.Execute(line));
                    if (typed.IsCompleted)
                        Application.Quit();
                }
            }
            return 0;
        }

        static BlockingCollection<string> ReadLines()
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            return lines;
        }
    }
}
