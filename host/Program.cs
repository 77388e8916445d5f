using System;
using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// dotnet run --project host [dataDir [serverState]]: boots the game (saved data in dataDir, by default
    /// mellevel-host under the temp folder, so a second start finds the saved game; the server stand-in's
    /// state in serverState, by default dataDir/server.json), runs until the
    /// Game scene is up, then plays the commands read from standard input, one a line:
    ///   tap Name Method [args]  call a public method of a component on the active object Name
    ///                           (Name@n: the n-th, from 0, of the objects of that name as screen lists them)
    ///   tap Name                press the Button on the active object Name
    ///   touch Name              a finger's tap on the world object Name
    ///   wait seconds            run that much game time
    ///   pause | resume | quit   the application's pause, resume and quit
    ///   screen                  print the active objects and the texts they show
    /// Names with spaces go in quotes. At the end of input: the screen, quit (the game saves), stop.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dir = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "mellevel-host"));
            Console.WriteLine("[host] data in " + dir);
            if (args.Length > 1) Boot.ServerState = Path.GetFullPath(args[1]);
            Boot.Start(dir);
            Console.WriteLine(Boot.RunUntil(() => Boot.GameRunning, 90f) ? "[host] the Game scene is running" : "[host] the Game scene did not start");
            EngineHost.RunFrames(2);
            string line;
            while (!EngineHost.HasQuit && (line = Console.ReadLine()) != null) Commands.Run(line);
            Commands.Screen();
            Boot.Stop();
        }
    }
}
