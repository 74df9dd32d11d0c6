// Stand-in for Rhino: the program's start. It loads the plug-in, registers its commands,
// opens a new document and runs the commands read from standard input, one a line.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino
{
    public static class Program
    {
        /// <summary>bin/TeltaVel/TeltaVel.rhp, beside this program's folder.</summary>
        public static readonly string PlugInPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "..", "TeltaVel", "TeltaVel.rhp"));

        [STAThread]
        public static int Main(string[] args)
        {
            LoadPlugIn(PlugInPath);
            NewDocument();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                    RhinoApp.RunScript(line, true);
            }
            return 0;
        }

        /// <summary>Creates the plug-in, calls its OnLoad and registers each of its commands.</summary>
        public static PlugIn LoadPlugIn(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name == assembly.FullName ? assembly : null;
            Type[] types = assembly.GetTypes();
            var plugIn = (PlugIn)Activator.CreateInstance(types.Single(t => t.IsSubclassOf(typeof(PlugIn))));
            string errorMessage = null;
            if (plugIn.Load(ref errorMessage) != LoadReturnCode.Success)
                throw new InvalidOperationException("Unable to load " + path + ": " + errorMessage);
            foreach (Type type in types.Where(t => t.IsSubclassOf(typeof(Command)) && !t.IsAbstract))
            {
                var command = (Command)Activator.CreateInstance(type);
                command.PlugIn = plugIn;
                RhinoApp.Register(command);
            }
            return plugIn;
        }

        public static RhinoDoc NewDocument()
        {
            return RhinoDoc.New();
        }
    }
}
