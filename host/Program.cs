// solvivia-host: the start program. It stands in for the phone and Unity's player: starts the loopback stand-in
// server (sign-in + content), registers the scenes, loads "start" and runs frames, driven by commands.
//
// Usage: solvivia-host [options] [COMMANDS_FILE]
//   --data DIR        persistentDataPath of the app (PlayerPrefs, downloaded content, player data); default ./solvivia-data
//   --db FILE         the realtime database stand-in's file; default solvivia-db.json next to DIR (beside it, not
//                     in it, so that two app runs with their own data folders can share one database)
//   --accounts FILE   the sign-in stand-in's accounts; default FILE of --db + ".accounts.json"
//   --screen WxH      screen size in pixels; default 1080x1920
//   --dpi N           screen dpi; default 420
//   --platform NAME   Application.platform (a RuntimePlatform name); default Android
// Commands come from COMMANDS_FILE (each echoed as "> command") or else standard input, one a line; empty lines and
// lines starting with '#' are skipped:
//   tap PATH            PATH is "/Main Canvas/..." or relative to "/Main Canvas"; "name#N" = N-th active child of that name
//   type PATH TEXT      set an input field's text (PATH may be quoted: type "Login View/Email input" a@b.c)
//   key KEYCODE         press a key for one frame (Escape, Return, Tab, ...)
//   swipe PATH left|right
//   wait SECONDS        let game time pass
//   screen              print the visible views, texts, inputs, buttons, list rows and the target frame rate
//   quit                end (so does the end of input)
// After each command except screen and quit the host settles: ~1 s of game time, then frames while a web request runs.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SolviviaHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = "solvivia-data", db = null, accounts = null, commandsFile = null;
            int width = 1080, height = 1920;
            float dpi = 420;
            RuntimePlatform platform = RuntimePlatform.Android;

            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string next = i + 1 < args.Length ? args[i + 1] : null;
                switch (a)
                {
                    case "--data": data = next; i++; break;
                    case "--db": db = next; i++; break;
                    case "--accounts": accounts = next; i++; break;
                    case "--screen":
                        {
                            string[] wh = (next ?? "").ToLowerInvariant().Split('x');
                            if (wh.Length != 2 || !int.TryParse(wh[0], out width) || !int.TryParse(wh[1], out height))
                                return Usage("--screen wants WxH, e.g. 1080x1920");
                            i++;
                            break;
                        }
                    case "--dpi":
                        if (!float.TryParse(next, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dpi))
                            return Usage("--dpi wants a number");
                        i++;
                        break;
                    case "--platform":
                        if (!Enum.TryParse(next, true, out platform)) return Usage("unknown platform " + next);
                        i++;
                        break;
                    case "-h":
                    case "--help":
                        return Usage(null);
                    default:
                        if (a.StartsWith("--") || commandsFile != null) return Usage("unknown argument " + a);
                        commandsFile = a;
                        break;
                }
                if (data == null || (a == "--db" && db == null) || (a == "--accounts" && accounts == null))
                    return Usage(a + " wants a value");
            }

            string dataDir = Path.GetFullPath(data);
            if (db == null) db = Path.Combine(Path.GetDirectoryName(dataDir.TrimEnd(Path.DirectorySeparatorChar)), "solvivia-db.json");

            TextReader input = commandsFile != null ? File.OpenText(commandsFile) : Console.In;
            using (var session = new HostSession(dataDir, db, width, height, dpi, accounts, platform))
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    string trimmed = line.Trim();
                    if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                    if (commandsFile != null) Console.WriteLine("> " + trimmed);
                    string output = session.Run(trimmed);
                    if (output.Length > 0) Console.WriteLine(output);
                    if (session.Quit) break;
                }
            }
            if (commandsFile != null) input.Dispose();
            return 0;
        }

        static int Usage(string error)
        {
            if (error != null) Console.Error.WriteLine("solvivia-host: " + error);
            Console.Error.WriteLine("usage: solvivia-host [--data DIR] [--db FILE] [--accounts FILE] [--screen WxH] [--dpi N] [--platform NAME] [COMMANDS_FILE]");
            return error == null ? 0 : 2;
        }
    }
}
