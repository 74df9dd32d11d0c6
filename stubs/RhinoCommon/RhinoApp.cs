// Stand-in for Rhino (RhinoCommon): the command line that commands and scripts run through.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>
    /// Insert only checks that the file exists and adds a box standing on the point instead of
    /// reading the file. RefreshAllTextures returns true without doing anything.
    /// </summary>
    public static class RhinoApp
    {
        private static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();
        private static readonly Regex insert = new Regex("^_-Insert \"(.*)\" _Enter (\\S+),(\\S+),(\\S+) (\\S+) (\\S+)$");

        internal static void Register(Command command)
        {
            commands[command.EnglishName] = command;
        }

        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>Runs a registered command by its EnglishName, Insert as the plug-in writes it, or RefreshAllTextures.</summary>
        public static bool RunScript(string script, bool echo)
        {
            script = script.Trim();
            Command command;
            Match match = insert.Match(script);
            if (match.Success)
            {
                if (!File.Exists(match.Groups[1].Value))
                {
                    WriteLine("File not found: " + match.Groups[1].Value);
                    return false;
                }
                Func<int, double> number = i => double.Parse(match.Groups[i].Value, CultureInfo.InvariantCulture);
                RhinoDoc.ActiveDoc.Objects.AddBox(new Point3d(number(2), number(3), number(4)), number(5));
                return true;
            }
            if (script == "RefreshAllTextures")
                return true;
            if (commands.TryGetValue(script, out command))
                return command.Run(RhinoDoc.ActiveDoc) == Result.Success;
            WriteLine("Unknown command: " + script);
            return false;
        }
    }
}
