using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// dotnet run --project host [dataDir [serverState]]: boots the game (saved data in dataDir, by default
    /// mellevel-host under the temp folder, so a second start finds the saved game; the server stand-in's
    /// state in serverState, by default dataDir/server.json) and plays the commands read from standard
    /// input, one a line:
    ///   tap Name Method [args]  call a public method of a component on the active object Name
    ///   tap Name                press the Button on the active object Name
    ///   touch Name              a finger's tap on the world object Name
    ///   key Key                 press a key for a frame (key Escape: the Back button)
    ///   wait seconds            run that much game time (on the clock)
    ///   pause | resume | quit   the application's pause, resume and quit
    ///   screen                  print the active objects and the texts they show
    /// Names with spaces go in quotes; Name#2 names the second active object named Name (in the
    /// screen's order). Commands are read from the start: until the Game scene runs (at most 90 s),
    /// each waits, in order, until what it taps is shown (a boot popup's button, say). At the end of
    /// input: the screen, quit (the game saves), stop.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dir = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "mellevel-host"));
            Console.WriteLine("[host] data in " + dir);
            if (args.Length > 1) Boot.ServerState = Path.GetFullPath(args[1]);
            Boot.Start(dir);
            var input = new BlockingCollection<string>();
            new Thread(() => { for (string l; (l = Console.ReadLine()) != null;) input.Add(l); input.CompleteAdding(); }) { IsBackground = true }.Start();
            string line = null;
            while (Boot.RunUntil(() => Boot.GameRunning || (line ??= input.TryTake(out var l) ? l : null) != null && Commands.Ready(line), 90f - Time.unscaledTime)
                && !Boot.GameRunning && !EngineHost.HasQuit)
            {
                Commands.Run(line);
                line = null;
            }
            Console.WriteLine(Boot.GameRunning ? "[host] the Game scene is running" : "[host] the Game scene did not start");
            EngineHost.RunFrames(2);
            if (line != null && !EngineHost.HasQuit) Commands.Run(line);
            foreach (var next in input.GetConsumingEnumerable())
            {
                if (EngineHost.HasQuit) break;
                Commands.Run(next);
            }
            Commands.Screen();
            Boot.Stop();
        }
    }
}
