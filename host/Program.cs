// The host program: registers the scenes, loads scene 0, runs the commands read from standard input, then 2 s more and quits.
using System;
using UnityStandIn;

namespace Host
{
    public static class Program
    {
        /// <summary>For tests: everything reset (data under dataPath), the scenes registered and scene 0 loaded.</summary>
        public static void Boot(string dataPath)
        {
            Player.Reset(dataPath);
            Scenes.Register();
            Player.Start(0);
        }

        public static int Main(string[] args)
        {
            // SEED (optional) makes a run repeatable.
            string seed = Settings.Get("SEED", null);
            if (!string.IsNullOrEmpty(seed))
                UnityEngine.Random.InitState(int.Parse(seed));

            Scenes.Register();
            Player.Start(0);
            string line;
            while (!Commands.Ended && !Player.QuitRequested && (line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.Out.WriteLine("> " + line.Trim());
                Commands.Execute(line, Console.Out);
            }
            if (!Commands.Ended)
            {
                Commands.Wait(2);
                Player.Quit();
            }
            Console.Out.Flush();
            return 0;
        }
    }
}
