using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dordevex;
using Rhino;
using Xunit;

namespace TeltaVel.Tests
{
    /// <summary>
    /// Loads the plug-in once, as the Rhino stand-in does, and presses the buttons of the dialogs
    /// that a command opens by calling their pages' own functions.
    /// </summary>
    public static class Host
    {
        private static Rhino.PlugIns.PlugIn plugIn;

        /// <summary>Called before any test method that names the plug-in's types is compiled.</summary>
        public static void LoadPlugIn()
        {
            if (plugIn == null)
                plugIn = Program.LoadPlugIn(Program.PlugInPath);
        }

        /// <summary>A new document, with these settings saved (null: nothing saved).</summary>
        public static RhinoDoc Start(string supportId, string library)
        {
            DordevexPlugin.SetSupportID(supportId);
            DordevexPlugin.SetLibraryLocation(library);
            return Program.NewDocument();
        }

        /// <summary>
        /// Runs the command. Each step runs, from a timer inside the dialogs' own loops, on the topmost
        /// dialog once its page has loaded, or on a message box. Returns what the command printed.
        /// </summary>
        public static string Run(string command, out bool result, params Action<Form>[] steps)
        {
            var queue = new Queue<Action<Form>>(steps);
            var errors = new List<Exception>();
            var started = DateTime.Now;
            var next = started;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
            timer.Tick += (s, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null)
                    return;
                if (queue.Count == 0 || errors.Count > 0 || DateTime.Now - started > TimeSpan.FromSeconds(20))
                {
                    // Under Mono, a dialog disposed while modal (as the select window is) leaves the
                    // dialog below it disabled, and a disabled form ignores Close.
                    if (top.Enabled) top.Close(); else top.Dispose();
                }
                // A step's links reach the command after the step, so the next step waits a little.
                else if (DateTime.Now > next && (Browser(top) == null ? top.GetType().Name.Contains("MessageBox") : Browser(top).Document != null))
                {
                    next = DateTime.Now.AddMilliseconds(250);
                    try { queue.Dequeue()(top); }
                    catch (Exception ex) { errors.Add(ex); }
                }
            };
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Application.ThreadException += onError;
            Console.SetOut(output);
            timer.Start();
            try
            {
                result = RhinoApp.RunScript(command, false);
            }
            finally
            {
                timer.Stop();
                Console.SetOut(console);
                Application.ThreadException -= onError;
            }
            Assert.Empty(errors);
            Assert.Empty(queue);
            return output.ToString();
        }

        public static string Run(string command, params Action<Form>[] steps)
        {
            bool result;
            return Run(command, out result, steps);
        }

        public static WebBrowser Browser(Form dialog)
        {
            return dialog.Controls.OfType<WebBrowser>().FirstOrDefault();
        }

        /// <summary>Calls a function of the dialog's page, as its button does.</summary>
        public static object Call(Form dialog, string function, params object[] args)
        {
            return Browser(dialog).Document.InvokeScript(function, args);
        }

        /// <summary>What the page shows in an element: its text, or the value of a field.</summary>
        public static string Text(Form dialog, string id, string property = "innerHTML")
        {
            return (string)Call(dialog, "document.getElementById(\"" + id + "\")." + property + ".toString");
        }

        /// <summary>Types the text into a field of the page, as the user does.</summary>
        public static void Type(Form dialog, string id, string text)
        {
            Call(dialog, "(function (text) { document.getElementById(\"" + id + "\").value = text; })", text);
        }

        /// <summary>Follows a link, as a button whose onclick sets location.href does.</summary>
        public static void Go(Form dialog, string url)
        {
            Call(dialog, "(function (url) { location.href = url; })", url);
        }

        /// <summary>A library with Trees/Oak/oak.3dm and oak.png, Trees/Oak/elm.3dm without a preview, and an empty Shrubs folder.</summary>
        public static string Library()
        {
            string library = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(library, "Trees", "Oak"));
            Directory.CreateDirectory(Path.Combine(library, "Shrubs"));
            foreach (string file in new[] { "oak.3dm", "oak.png", "elm.3dm" })
                File.WriteAllText(Path.Combine(library, "Trees", "Oak", file), "");
            return library;
        }

        public static void Press(Form messageBox, string button)
        {
            messageBox.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        }
    }
}
