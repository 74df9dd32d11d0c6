using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using System.Windows.Forms;


using System.Runtime.InteropServices;

using System.Reflection;
using System.IO;
using System.Diagnostics;



///<summary>
/// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
/// class. DO NOT create instances of this class yourself. It is the
/// responsibility of Rhino to create an instance of this class.</para>
///</summary>

namespace Dordevex
{
    [System.Runtime.InteropServices.Guid("b0fd0902-0021-4189-9ec2-a746dc5fa8ba")]
    public class DordevexPlugin : Rhino.PlugIns.PlugIn
    {
        private static string support_id;
        public static string newComponent;
        
        public static bool fxDEBUG = false;

        public DordevexPlugin()
        {
            
            // Rhino creates the single plug-in object, and the static accessors all reach it
            // through Instance. Calling them before the plug-in loads dereferences null.
            Instance = this;
        }

        /// <summary>
        /// This flips the static debug flag, which is shared by every caller.
        /// </summary>
        public void FXDEBUG()
        {
            if (fxDEBUG)
                fxDEBUG = false;
            else
                fxDEBUG = true;
        }
        /// <summary>Gets the only instance of the DordevexPlugin plug-in.</summary>
        public static DordevexPlugin Instance { get; private set; }


        // You can override methods here to change the plug-in behavior on
        // loading and shut down, add options pages to the Rhino _Option command
        // and mantain plug-in wide options in a document.
        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            System.Diagnostics.Debug.WriteLine("DORDEVEX - loaded!");
            // Settings only get saved when the plug-in is cleanly shut down.
            // Storing the Plug-in's version in the setting allows you to
            // handle version to version migration issues such as renamed
            // commands, for example. If there is a stored setting and the
            // it doesn't match the current plug-in's version, then delete
            // the RUI file on disk that caches menu alias names. It is
            // better to delete it here on load than to delete it in an
            // uninstaller because the RUI file is loaded by Rhino.exe after
            // all installers have finished running.
            const string plugInVersionKey = "PlugInVersion";
            var oldVersion = Settings.GetString(plugInVersionKey, null);
            if (!string.IsNullOrEmpty(oldVersion))
            {
                var comparison = string.Compare(Version, oldVersion, StringComparison.OrdinalIgnoreCase);
                if (0 != comparison)
                {
                    // When Version and oldVersion are different, delete the
                    // cached RUI file of this plug-in.
                    var sb = new System.Text.StringBuilder();
                    var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    sb.Append(path);
                    // The path hard-codes the Rhino 6.0 settings folder. Cached RUI files kept by
                    // other Rhino versions are left alone.
                    sb.Append("\\McNeel\\Rhinoceros\\6.0\\Plug-ins\\");
                    sb.AppendFormat("{0} ({1})", Name, Id);
                    sb.Append("\\settings\\");
                    sb.AppendFormat("{0}.rui", Assembly.GetName().Name);
                    var cachedRuiFileOnDisk = sb.ToString();
                    System.Diagnostics.Debug.WriteLine(cachedRuiFileOnDisk);
                    if (File.Exists(cachedRuiFileOnDisk))
                    {
                        try
                        {
                            File.Delete(cachedRuiFileOnDisk);
                        }
                        catch { }
                    }
                }
            }
            // The version is stored on every load, so the next load can tell a new version.
            Settings.SetString(plugInVersionKey, Version);
            System.Diagnostics.Debug.WriteLine("DORDEVEX "+Version+" LOADED");
            System.Diagnostics.Debug.WriteLine("INSTANCE ID " + Id);
            return base.OnLoad(ref errorMessage);
        }


        public static string GetPluginFolder()
        {

            string path = Instance.Assembly.Location;
            // This removes as many trailing characters as "TeltaVel.rhp" has, whatever the real
            // file name is. It then goes up one level and into the "Dordevex" folder, where the
            // icon and select.htm are looked for.
            string folder = path.Substring(0, path.Length - "TeltaVel.rhp".Length); // remove rhp

            folder = Path.Combine(folder, "../");
            folder = Path.Combine(folder, "Dordevex");
            System.Diagnostics.Debug.WriteLine("pluginPath: " + folder);
            return folder;
        }


        public static string GetSupportID()
        {
            /*Settings are set in main script..
             */
            if (support_id == "" || support_id == null)
            {
                var plugInId = Instance.Id; // System.Guid, unique plug-in id
                var settings = PersistentSettings.FromPlugInId(plugInId);
                string output = "";
                    // TryGetString leaves output null when the key is absent. The caller may
                    // therefore receive null rather than "".
                    settings.TryGetString("support_id", out output);
                support_id = output;
            }

            return support_id;
        }

        public static void SetSupportID(string new_support_id)
        {
            var plugInId = Instance.Id; // System.Guid, unique plug-in id
            var settings = PersistentSettings.FromPlugInId(plugInId);
            settings.SetString("support_id", new_support_id);
            support_id = new_support_id;

        }

        public static string GetLibraryLocation()
        {
            var plugInId = Instance.Id; // System.Guid, unique plug-in id
            var settings = PersistentSettings.FromPlugInId(plugInId);
            string output = "";
            // This returns null when no library location has been saved.
            settings.TryGetString("library_location", out output);
            return output;
            
        }

        public static void SetLibraryLocation(string libraryLoc)
        {
            var plugInId = Instance.Id; // System.Guid, unique plug-in id
            var settings = PersistentSettings.FromPlugInId(plugInId);
            settings.SetString("library_location", libraryLoc);
        }


        public static string GetProjectNumber()
        {
            /*Grab project number from doc data
             */
            return RhinoDoc.ActiveDoc.Strings.GetValue("dordevex.projectNumber");

        }

        public static void SetProjectNumber(string newProjNum)
        {
            /*Set project number in doc data
             */
            RhinoDoc.ActiveDoc.Strings.SetString("dordevex.projectNumber", newProjNum);

        }

        public static int GetRhinoUnits()
        {
            /*Lets JS know what the unit system is.
             */
            Rhino.UnitSystem u = RhinoDoc.ActiveDoc.ModelUnitSystem;

            // These are the codes the JS side expects for each unit system. Any other unit system,
            // such as millimeters, falls back to 4.
            int units = 0;
            if (u == Rhino.UnitSystem.Inches)
            {
                units = 1;
            }
            else if (u == Rhino.UnitSystem.Feet)
            {
                units = 2;
            }
            else if (u == Rhino.UnitSystem.Meters)
            {
                units = 6;
            }
            else if (u == Rhino.UnitSystem.Centimeters)
            {
                units = 5;
            }
            else
            {
                units = 4;
            }


            return units;

        }
        /*Look through given directory and create list of .3dm files, creating missing preview images
         * @param - string libPath - this is the library we wish to search through
         * @return - Dictionary<string, string>, componentname -> its folder it lives in.
         */
        public static Dictionary<string, string> getLibraryComponents(string libPath)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            List<String> supportedTypes = new List<string>();
            supportedTypes.Add(".3dm");

            string[] families = new string[] { "Shrubs", "Site Amenities", "Trees" };

            foreach (var fam in families)
            {

                string directory = Path.Combine(libPath, fam);
                DirectoryInfo directoryInfo;
                // A missing family folder is created empty so later browsing finds it. Only direct
                // subfolders of an existing family are scanned, and files placed directly in the
                // family folder are ignored.
                if (!Directory.Exists(directory))
                {
                    directoryInfo = Directory.CreateDirectory(directory);
                }
                else
                {
                    directoryInfo = new DirectoryInfo(directory);
                    DirectoryInfo[] dirs = directoryInfo.GetDirectories();

                    foreach (var dir in dirs)
                    {

                        foreach (var file in dir.GetFiles())
                        {
                            // The extension match is case-sensitive. A file named "Tree.3DM" is
                            // skipped here, in ProcessDirectories and in Fetch3DMPNGS.
                            if (supportedTypes.Contains(file.Extension))
                            {
                                //Added the crop off to remove the .3dm at the end
                                var tocrop = ".3dm".Length;
                                var componentName = file.Name.Substring(0, file.Name.Length - tocrop);
                                var sourcePath = file.DirectoryName;

                                try
                                {
                                    // Dictionary.Add throws on a duplicate key. The first folder
                                    // found keeps the name, and later files with the same name are
                                    // only logged. The same name in two families, such as Trees
                                    // and Shrubs, also counts as a duplicate.
                                    dict.Add(componentName, sourcePath);

                                }
                                catch (Exception)
                                {
                                    System.Diagnostics.Debug.WriteLine("Please use unique file names");
                                }

                                // A preview is made only when no PNG with the same base name sits
                                // beside the model. For example, "oak.3dm" gets "oak.png". An
                                // existing image is never regenerated, even if the model has
                                // changed.
                                if (!hasPreviewImage(componentName, sourcePath))
                                {
                                    System.Diagnostics.Debug.WriteLine("Creating image for " + componentName);
                                    var just3dmPath = Path.Combine(sourcePath, componentName);
                                    var just3dm = just3dmPath + ".3dm";
                                    System.Drawing.Bitmap rhinoPreview = Rhino.RhinoDoc.ExtractPreviewImage(just3dm);

                                    // ExtractPreviewImage can return null, for example when the
                                    // file has no embedded preview. In that case no PNG is
                                    // written, and Fetch3DMPNGS will then leave the model out of
                                    // the dialog.
                                    if (rhinoPreview != null)
                                    {
                                        var imagePath = System.IO.Path.ChangeExtension(just3dm, "png");

                                        rhinoPreview.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
                                        rhinoPreview.Dispose();
                                    }

                                }
                            }
                        }

                    }    
                }
            }
            return dict;
        }


        /*Check if .3dm file has a png image associated with it so we don't need to create one..
         * @param - string - file
         * @param - string - path
         * @return boolean on if it has or not
         */
        private static bool hasPreviewImage(string fileName, string path)
        {

            var fullPath = System.IO.Path.Combine(path, fileName) + ".png";

            if (File.Exists(fullPath))
            {
                return true;
            }

            return false;
        }

        public static List<string> ProcessDirectories(string folder)
        {
            List<string> componentFolders = new List<string>();
            System.Diagnostics.Debug.WriteLine("process " + folder);

            DirectoryInfo info = new DirectoryInfo(folder);
            DirectoryInfo[] dirs = info.GetDirectories();
            foreach (var foldr in dirs)
            {
                FileInfo[] files = foldr.GetFiles();

                // Only want folders that have some 3dm
                bool has3dm = false;
                foreach (FileInfo file in files)
                {
                    if (file.Extension == ".3dm")
                    {
                        has3dm = true;
                    }
                }
                if (has3dm)
                    componentFolders.Add(foldr.Name);
                
            }

            return componentFolders;
        }
        /*Shows the select component window and returns it
         */
        public static System.Windows.Forms.Form createSelectComponentWindow(string projdata_id, string symbolGroup, string compFolder, bool importPage)
        {

            // Location of library
            string componentsLocation = GetLibraryLocation();
            string user_id = DordevexPlugin.GetSupportID();
            string pluginFolder = DordevexPlugin.GetPluginFolder();

            // Any symbolGroup other than SHRUBS or TREES leaves the library root unchanged. The
            // navigation handler, by contrast, maps it to "Site Amenities".
            if (symbolGroup == "SHRUBS")
                componentsLocation = System.IO.Path.Combine(componentsLocation, "Shrubs");
            else if (symbolGroup == "TREES")
                componentsLocation = System.IO.Path.Combine(componentsLocation, "Trees");

            /*
             * Opens the select page so we can pick components, we pass projdata_id to JS so we can read it back when done.
             */
            Form prompt = new Form();
            prompt.Text = "NorvoRo Select Component";
            var p = System.IO.Path.Combine(pluginFolder, "Dordevex.ico");
            prompt.Icon = new System.Drawing.Icon(p);
            prompt.ShowIcon = true;
            prompt.Height = 500;
            prompt.Width = 740;
            string path = System.IO.Path.Combine(pluginFolder, "select.htm?");

            // The library path is URL encoded, so spaces, '&' or '#' in it reach the page as written.
            path = path + "support_id=" + user_id + "&projdata_id=" + projdata_id;
            path = path + "&planttype=" + symbolGroup + "&library=" + System.Net.WebUtility.UrlEncode(componentsLocation);

            // Creates a browser window containing the add and cancel button page view.
            WebBrowser webBrowser = new WebBrowser();
            webBrowser.Dock = DockStyle.Fill;
            webBrowser.Navigate(path);
            // The handler is attached after Navigate is called. This still works because
            // navigation completes asynchronously on the UI thread, so the first link the page
            // raises is seen here.
            webBrowser.Navigating += SelectComponent_Navigating;
            prompt.Controls.Add(webBrowser);
            // ShowDialog blocks until the form closes, so the returned form has already been
            // closed or disposed by the time the caller gets it.
            prompt.ShowDialog();
            return prompt;
        }

        private static void SelectComponent_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {

            var wb1 = (WebBrowser)sender;

            var url = e.Url.ToString();
            // Only "skp:" URLs are handled here; others navigate normally. The check assumes the
            // URL has at least four characters, and a shorter one would throw. Setting Cancel
            // keeps the browser from trying to load the pseudo-URL.
            if (url.Substring(0, 4) == "skp:")
            {
                e.Cancel = true;
                url = url.Substring("skp:".Length);
                // Folder change lists images for folder.
                if (url.Contains("folderchange@"))
                {

                    // Retrieve file name of new folder.
                    string folderName = url.Substring("folderchange@".Length);

                    string componentsLocation = GetLibraryLocation();
                    // The page reports the plant type. Anything other than TREES or SHRUBS is
                    // treated as Site Amenities.
                    string type = (string)wb1.Document.InvokeScript("getPlantType");
                    if (type == "TREES")
                        componentsLocation = System.IO.Path.Combine(componentsLocation, "Trees");
                    else if (type == "SHRUBS")
                        componentsLocation = System.IO.Path.Combine(componentsLocation, "Shrubs");
                    else
                        componentsLocation = System.IO.Path.Combine(componentsLocation, "Site Amenities");

                    addImages(wb1, componentsLocation, folderName);

                }
                // "Done" sends file name of new component selection.
                else if (url.Contains("done@"))
                {
                    //get the file ie: .3dm
                    url = url.Substring("done@".Length);

                    object[] parameters = { "projdata_id" };
                    // The page is asked to hand back the projdata_id that was passed to it in the
                    // query string of select.htm, so the selection can be tied to the right
                    // record.
                    string projdata_id = (string)wb1.Document.InvokeScript("fetchElement", parameters);

                    if (projdata_id != null)
                    {
                        //Enter info back into json and update cache
                        DordevexImport.updateComponent(url, projdata_id);
                        // Disposing the parent form ends the ShowDialog call in
                        // createSelectComponentWindow. This only happens when the page returns a
                        // projdata_id. Otherwise the dialog stays open.
                        wb1.Parent.Dispose();
                    }
                }
                // Page onLoaded - scrape folders in component folder and add to dropdown, display images
                // of first folder found.
                else if (url.Contains("onLoadAction"))
                {

                    // Scrape the folders
                    string componentsLocation = GetLibraryLocation();
                    string type = (string)wb1.Document.InvokeScript("getPlantType");
                    if (type == "TREES")
                        componentsLocation = System.IO.Path.Combine(componentsLocation, "Trees");
                    else if (type == "SHRUBS")
                        componentsLocation = System.IO.Path.Combine(componentsLocation, "Shrubs");
                    else
                        componentsLocation = System.IO.Path.Combine(componentsLocation, "Site Amenities");
                    
                    List<string> folders = ProcessDirectories(componentsLocation);
                    string[] options = folders.ToArray();

                    foreach (var folder in options)
                    {
                        object[] option = { folder };
                        wb1.Document.InvokeScript("addSelectOption", option);
                    }
                    // When no subfolder holds a .3dm file, the page gets a message instead of
                    // images.
                    if (options.Length != 0)
                    {
                        // The images shown are for whatever folder the page reports as current
                        // after the options are added.
                        string selection = (string)wb1.Document.InvokeScript("getCompFolder");
                        addImages(wb1, componentsLocation, selection);
                    }
                    else
                    {
                        string symbolGroup = (string)wb1.Document.InvokeScript("getPlantType");
                        string typeOfComp = "";
                        if (symbolGroup == "TREES")
                            typeOfComp = "Trees";
                        else if (symbolGroup == "SHRUBS")
                            typeOfComp = "Shrubs";
                        else
                            typeOfComp = "Site Amenities";
                        string content = typeOfComp + " contains no supported models. Please add one of the supported formats to the folder.";
                        object[] args = { "content2", content };
                        wb1.Document.InvokeScript("setElementInnerText", args);
                    }

                }

            }
        }

        private static void addImages(WebBrowser page, string lib, string compfolder)
        {
            var componentFolder = System.IO.Path.Combine(lib, compfolder);
            List<string[]> arrays = Fetch3DMPNGS(componentFolder);
            // sort mainly tree components to be in the same order
            arrays.Sort((x, y) => x[0].CompareTo(y[0]));
            string[][] files = arrays.ToArray();

            for (int i = 0; i < files.Length; i++)
            {
                var files3dm = files[i];
                var file = files3dm[0];
                var image = files3dm[1];
                object[] row = { file, image, i };
                page.Document.InvokeScript("insertIntoTable", row);
            }

        }

        /*  Given a folder, get files that are .3dm and also have images associated with them
        */
        public static List<string[]> Fetch3DMPNGS(string folder)
        {
            List<string[]> NamesAndImages = new List<string[]>();

            DirectoryInfo info = new DirectoryInfo(folder);
            FileInfo[] files = info.GetFiles();

            foreach (var file in files)
            {
                if (file.Extension == ".3dm")
                {
                    var full = file.FullName;

                    int cropEnd = full.Length - ".3dm".Length;
                    string path = full.Substring(0, cropEnd);
                    
                    string filePath = path + ".png";

                    // Models without a matching PNG are left out of the list.
                    if (File.Exists(filePath)) // add to array if it exists
                    {
                        // Each entry holds the file name with its extension and the full PNG path.
                        // addImages sorts and sends these in that order.
                        string[] new3dm = new string[] { file.Name, filePath};
                        NamesAndImages.Add(new3dm);

                    }

                }
            }

            return NamesAndImages;
        }

        /// <summary>
        /// Create a modal prompt window
        /// </summary>
        /// <param name="title">The window title.</param>
        /// <param name="path">The page the browser navigates to.</param>
        /// <returns>The resultant prompt form.</returns>
        public static Form CreatePrompt(string title, string path, ref Form prompt, ref WebBrowser myBrowser, WebBrowserNavigatingEventHandler webBrowserNavigatingEvent, WebBrowserNavigatedEventHandler webBrowserNavigatedEvent = null, int width = 500, int height = 420) // optional
        {


            prompt = new System.Windows.Forms.Form();
            prompt.Width = width;
            prompt.Height = height;
            // The scale base is the standard 6x13 font size. PerformAutoScale then resizes the
            // width and height given here to the current font or DPI.
            prompt.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            prompt.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            prompt.Text = title;
            var p = DordevexPlugin.GetPluginFolder();
            var icon = System.IO.Path.Combine(p, "Dordevex.ico");
            prompt.Icon = new System.Drawing.Icon(icon);
            prompt.ShowIcon = true;

            WebBrowser webBrowser = new WebBrowser();
            webBrowser.Navigate(path);
            webBrowser.Dock = DockStyle.Fill;
            prompt.Controls.Add(webBrowser);
            // The navigating handler is attached after Navigate, just as in
            // createSelectComponentWindow. The caller's ref argument receives the browser too.
            webBrowser.Navigating += webBrowserNavigatingEvent;
            if (webBrowserNavigatedEvent != null) webBrowser.Navigated += webBrowserNavigatedEvent;
            myBrowser = webBrowser;
            // The browser is added to Controls a second time. Adding a control that is already in
            // the same collection leaves it with a single entry.
            prompt.Controls.Add(webBrowser);

            prompt.PerformAutoScale();

            return prompt;
        }
    }
}
