/*
 * Drives the plug-in's commands end to end. Most tests call Start with a support id and library
 * folder, then Run a command by name with callbacks, in order, that each get a Form to read, type
 * into, call page functions on or follow skp: links from. Run returns the printed text. Plants are
 * inserted boxes that carry the dordevex user strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dordevex;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using static TeltaVel.Tests.Host;

namespace TeltaVel.Tests
{
    /// <summary>The commands, run through their pages.</summary>
    public class CommandTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so LoadPlugIn runs before each one.
        /// </summary>
        public CommandTests()
        {
            LoadPlugIn();
        }

        /// <summary>Inserts a model at x,y, as goImport does; it becomes the selected object.</summary>
        private static RhinoObject Insert(double x, double y)
        {
            // For Insert(10, 20) this builds _-Insert "<assembly path>" _Enter 10,20,0 1.0 0.
            // RhinoApp's pattern reads 10,20,0 as the point and 1.0 as the size, so the box runs
            // from 9.5,19.5,0 to 10.5,20.5,1 and becomes the only selected object. The assembly
            // file is used only because Insert needs a file that exists.
            RhinoApp.RunScript("_-Insert \"" + typeof(CommandTests).Assembly.Location + "\" _Enter " + new Point3d(x, y, 0) + " 1.0 0", false);
            return RhinoDoc.ActiveDoc.Objects.MostRecentObject();
        }

        /// <summary>Inserts a model at x,y and makes it an imported plant, as goImport does.</summary>
        private static RhinoObject Plant(double x, double y, string handle)
        {
            // Export and PlantInfo read these four dordevex user strings. For Plant(10, 20, ...)
            // the box centre is 10,20,0.5, which matches the 10~20~0.5 the export test expects.
            RhinoObject plant = Insert(x, y);
            plant.Geometry.SetUserString("dordevex.symbolGroup", "plant");
            plant.Geometry.SetUserString("dordevex.code1", "QR");
            plant.Geometry.SetUserString("dordevex.code2", "Quercus robur");
            plant.Geometry.SetUserString("dordevex.handle", handle);
            return plant;
        }

        /// <summary>
        /// Fills the nine import fields and adds the row. Size 4 and position 10,20 are what the
        /// import test checks on the placed box.
        /// </summary>
        private static void AddPlant(Form import, string model, string group = "TREES")
        {
            foreach (var field in new[] { new[] { "type", "PLANT" }, new[] { "group", group }, new[] { "code1", "QR" }, new[] { "code2", "Quercus robur" },
                                          new[] { "model", model }, new[] { "size", "4" }, new[] { "x", "10" }, new[] { "y", "20" }, new[] { "z", "0" } })
                Type(import, field[0], field[1]);
            Call(import, "addPlant");
        }

        [Fact]
        public void LoadingCreatesThePlugInStoresItsVersionAndRegistersTheCommands()
        {
            // Loading stores the plug-in's version under PlugInVersion. A command name that is not
            // registered would print Unknown command.
            Assert.NotNull(DordevexPlugin.Instance);
            Assert.Equal(DordevexPlugin.Instance.Version, DordevexPlugin.Instance.Settings.GetString("PlugInVersion", null));
            Start("S-1", Library());
            Assert.DoesNotContain("Unknown command", Run("DordevexPlantInfo"));
        }

        [Fact]
        public void SettingsShowsWhatIsSavedAndSavesTheSupportId()
        {
            // The page must show what Start stored, and after save the typed S-2 replaces S-1
            // under support_id.
            Start("S-1", "/tmp/library");
            string version = null, shownId = null, location = null;
            Run("DordevexSettings",
                f => { version = Text(f, "version"); shownId = Text(f, "support_id", "value"); location = Text(f, "lfxloc"); Type(f, "support_id", "S-2"); },
                f => Call(f, "save"));
            Assert.Equal(DordevexPlugin.Instance.Version, version);
            Assert.Equal("S-1", shownId);
            Assert.Equal("/tmp/library", location);
            Assert.Equal("S-2", DordevexPlugin.Instance.Settings.GetString("support_id", null));
        }

        [Fact]
        public void WithoutSettingsEachCommandOpensTheSettingsInstead()
        {
            // With no support id or library from Start(null, null), each command prints the
            // warning, opens the settings dialog instead of its own page and returns false.
            foreach (string command in new[] { "DordevexProjects", "DordevexExport", "DordevexImport" })
            {
                Start(null, null);
                string dialog = null;
                bool result;
                string printed = Run(command, out result, f => dialog = f.Text);
                Assert.Contains("valid support id and library location", printed);
                Assert.DoesNotContain("project", printed);
                Assert.Equal("NorvoRo Settings", dialog);
                Assert.False(result);
            }
        }

        [Fact]
        public void ProjectsOpensAProjectForTheDocument()
        {
            // The typed number must reach the document string dordevex.projectNumber, the next
            // page and the printed text. Following skp:AlertClosed ends the run.
            RhinoDoc doc = Start("S-1", Library());
            string shown = null;
            string printed = Run("DordevexProjects",
                f => { Type(f, "project_number", "P-7"); Call(f, "openProject"); },
                f => { shown = Text(f, "current"); Go(f, "skp:AlertClosed"); });
            Assert.Equal("P-7", doc.Strings.GetValue("dordevex.projectNumber"));
            Assert.Equal("P-7", shown);
            Assert.Contains("NorvoRo: Current Project - P-7", printed);
        }

        [Fact]
        public void ImportPlacesTheLibraryModelsAndAsksAboutPlantsAlreadyThere()
        {
            // The library holds elm.3dm and oak.3dm in Trees/Oak and no birch model, so only oak
            // is placed. Birch gets the replace image and an error line.
            string library = Library();
            RhinoDoc doc = Start("S-1", library);
            doc.Strings.SetString("dordevex.projectNumber", "P-7");
            string oakImage = null, birchImage = null;
            string printed = Run("DordevexImport",
                f => { AddPlant(f, "oak"); AddPlant(f, "birch"); },
                f => { oakImage = Text(f, "comp1_imgid", "src"); birchImage = Text(f, "comp2_imgid", "src"); Call(f, "importPlants"); });

            Assert.EndsWith("/Trees/Oak/oak.png", oakImage);
            Assert.EndsWith("/Dordevex/replaceComp.gif", birchImage);
            Assert.True(File.Exists(Path.Combine(library, "Trees", "Oak", "elm.png")));
            Assert.Contains("ERROR: Can't import no model set for birch", printed);
            // Single also shows that birch added nothing. The size check allows ten percent either
            // side of the typed 4, and the first plant's handle is 1.
            RhinoObject oak = doc.Objects.Single();
            BoundingBox box = oak.Geometry.GetBoundingBox(true);
            Assert.Equal(10, box.Center.X, 6);
            Assert.Equal(20, box.Center.Y, 6);
            Assert.InRange(box.Diagonal.Length / Math.Sqrt(2), 3.6, 4.4);
            Assert.Equal(new[] { "plant", "QR", "Quercus robur", "1" }, new[] { "symbolGroup", "code1", "code2", "handle" }.Select(k => oak.Geometry.GetUserString("dordevex." + k)));
            Assert.Equal("Perspective", doc.Views.ActiveView.ActiveViewport.Name);
            Assert.Equal("Shaded", doc.Views.ActiveView.ActiveViewport.DisplayMode.EnglishName);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Visible);

            // A second import with the oak still in place: pressing Yes on the first form and
            // closing the next leaves the document empty.
            Run("DordevexImport", f => Press(f, "Yes"), f => f.Close());
            Assert.Empty(doc.Objects);
        }

        [Fact]
        public void SelectComponentWritesThePickedModelBackIntoTheImportPage()
        {
            RhinoDoc doc = Start("S-1", Library());
            doc.Strings.SetString("dordevex.projectNumber", "P-7");
            string folder = null, models = null, picked = null, message = null;
            // changeComponent 1 opens the picker for the birch row, listing elm.3dm then oak.3dm
            // from Oak. pick(1) counts from zero, so it picks oak, which goes back into
            // comp1_label. The SHRUBS row has no models, so changeComponent 2 shows the message
            // instead.
            Run("DordevexImport",
                f => { AddPlant(f, "birch"); AddPlant(f, "rose", "SHRUBS"); },
                f => Call(f, "changeComponent", 1),
                f => { folder = (string)Call(f, "getCompFolder"); models = (string)Call(f, "files.join", "|"); Call(f, "pick", 1); },
                f => { picked = Text(f, "comp1_label"); Call(f, "changeComponent", 2); },
                f => { message = Text(f, "content2"); f.Close(); });
            Assert.Equal("Oak", folder);
            Assert.Equal("elm.3dm|oak.3dm", models);
            Assert.Equal("oak", picked);
            Assert.Equal("Shrubs contains no supported models. Please add one of the supported formats to the folder.", message);
        }

        [Fact]
        public void ExportHandsEachImportedPlantToThePage()
        {
            RhinoDoc doc = Start("S-1", Library());
            doc.Strings.SetString("dordevex.projectNumber", "P-7");
            // Records read type~code1~code2~handle~x~y~z. The 0.5 is half the one-unit box height
            // above z 0.
            Plant(10, 20, "1");
            Plant(-3.5, 4, "2");
            string records = null, status = null;
            Run("DordevexExport",
                f => Go(f, "skp:fire"),
                f => { records = (string)Call(f, "records.join", "|"); status = Text(f, "status"); Go(f, "skp:done"); });
            Assert.Equal("PLANT~QR~Quercus robur~1~10~20~0.5|PLANT~QR~Quercus robur~2~-3.5~4~0.5", records);
            Assert.Equal("2 plants sent for project P-7.", status);
        }

        [Fact]
        public void PlantInfoShowsTheSelectedPlantAndItsPreview()
        {
            string library = Library();
            Start("S-1", library);
            Plant(10, 20, "1");
            string group = null, codes = null, preview = null, missing = null;
            // Following skp:requerydone after typing a model name refreshes the preview. Birch has
            // no model, so src is empty; oak points at oak.png in Trees/Oak.
            Run("DordevexPlantInfo",
                f => { group = Text(f, "data_symbol_group", "value"); codes = Text(f, "code1") + " " + Text(f, "code2"); Type(f, "data_symbol360", "birch"); Go(f, "skp:requerydone"); },
                f => { missing = Text(f, "preview", "src"); Type(f, "data_symbol360", "oak"); Go(f, "skp:requerydone"); },
                f => { preview = Text(f, "preview", "src"); f.Close(); });
            Assert.Equal("plant", group);
            Assert.Equal("QR Quercus robur", codes);
            Assert.EndsWith(Path.Combine(library, "Trees", "Oak") + "/oak.png", preview);
            Assert.Equal("", missing);
        }

        [Fact]
        public void PlantInfoRefusesNothingSelectedAndOtherObjects()
        {
            Start("S-1", Library());
            bool result;
            // With nothing selected the command prints the request and returns false. After
            // Insert, the selected box lacks the dordevex strings and is refused.
            Assert.Contains("NorvoRo: Please select a NorvoRo object.", Run("DordevexPlantInfo", out result));
            Assert.False(result);
            Insert(0, 0);
            Assert.Contains("That is not a NorvoRo imported object", Run("DordevexPlantInfo"));
        }

        [Fact]
        public void LibraryRules()
        {
            string library = Library();
            // A file lying directly in Trees is no component. Here oak maps to Shrubs/Roses and
            // elm still to Trees/Oak, and reading the library creates the missing Site Amenities
            // folder.
            File.WriteAllText(Path.Combine(library, "Trees", "stray.3dm"), "");
            Directory.CreateDirectory(Path.Combine(library, "Shrubs", "Roses"));
            File.WriteAllText(Path.Combine(library, "Shrubs", "Roses", "oak.3dm"), "");
            var components = DordevexPlugin.getLibraryComponents(library);
            Assert.True(Directory.Exists(Path.Combine(library, "Site Amenities")));
            Assert.False(components.ContainsKey("stray"));
            Assert.Equal(Path.Combine(library, "Shrubs", "Roses"), components["oak"]);
            Assert.Equal(Path.Combine(library, "Trees", "Oak"), components["elm"]);

            RhinoDoc doc = Start("S-1", library);
            // Select is lazy, so each unit is set on the document just before GetRhinoUnits runs,
            // while Assert.Equal enumerates. Inches gives 1, Feet 2, Meters 6, Centimeters 5 and
            // Millimeters 4.
            var codes = new[] { UnitSystem.Inches, UnitSystem.Feet, UnitSystem.Meters, UnitSystem.Centimeters, UnitSystem.Millimeters }
                .Select(u => { doc.ModelUnitSystem = u; return DordevexPlugin.GetRhinoUnits(); });
            Assert.Equal(new[] { 1, 2, 6, 5, 4 }, codes);
        }
    }
}
