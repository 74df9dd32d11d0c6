// Stand-in for Rhino (RhinoCommon): plug-ins, commands and persistent settings.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Rhino
{
    /// <summary>Settings kept by plug-in id, in memory for the life of the process.</summary>
    public class PersistentSettings
    {
        /// <summary>
        /// PlugIn.Settings finds one shared PersistentSettings per Id through this static
        /// dictionary, so every lookup in the process sees the same values. Load only forwards to
        /// OnLoad, and Command.Run always passes RunMode.Interactive.
        /// </summary>
        private static readonly Dictionary<Guid, PersistentSettings> all = new Dictionary<Guid, PersistentSettings>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static PersistentSettings FromPlugInId(Guid id)
        {
            PersistentSettings settings;
            if (!all.TryGetValue(id, out settings))
                all[id] = settings = new PersistentSettings();
            return settings;
        }

        public string GetString(string key, string defaultValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public void SetString(string key, string value)
        {
            values[key] = value;
        }

        public bool TryGetString(string key, out string value)
        {
            return values.TryGetValue(key, out value);
        }
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success, ErrorShowDialog, ErrorNoDialog }

    public abstract class PlugIn
    {
        public Guid Id { get { return new Guid(((GuidAttribute)Attribute.GetCustomAttribute(GetType(), typeof(GuidAttribute))).Value); } }
        public string Name { get { return Assembly.GetName().Name; } }
        public string Version { get { return Assembly.GetName().Version.ToString(); } }
        public Assembly Assembly { get { return GetType().Assembly; } }
        public PersistentSettings Settings { get { return PersistentSettings.FromPlugInId(Id); } }

        protected virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }

        internal LoadReturnCode Load(ref string errorMessage)
        {
            return OnLoad(ref errorMessage);
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure }
    public enum RunMode { Interactive, Scripted }
    public enum Style { None, Hidden, ScriptRunner, Transparent }

    [AttributeUsage(AttributeTargets.Class)]
    public class CommandStyleAttribute : Attribute
    {
        public CommandStyleAttribute(Style styles) { Styles = styles; }
        public Style Styles { get; private set; }
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }
        public Rhino.PlugIns.PlugIn PlugIn { get; internal set; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc)
        {
            return RunCommand(doc, RunMode.Interactive);
        }
    }
}
