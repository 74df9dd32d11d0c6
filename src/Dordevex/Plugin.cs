using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;
using TeltaVel.Properties;

using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.PlugIns;

namespace Dordevex
{
	/// <summary>
	/// The ScriptRunner style lets RunCommand start other commands through RhinoApp.RunScript.
	/// </summary>
	[CommandStyle(Style.ScriptRunner)]
	public class DordevexExport : Command
	{
		private static DordevexExport _instance;

		public DordevexExport()
		{
			_instance = this;
		}

		///<summary>The only instance of this command.</summary>
		public static DordevexExport Instance
		{
			get { return _instance; }
		}

		///<returns>The command name as it appears on the Rhino command line.</returns>
		public override string EnglishName
		{
			get { return "DordevexExport"; }
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			String landfxsupportid = DordevexPlugin.GetSupportID();
			String libLocation = DordevexPlugin.GetLibraryLocation();

			//if we dont have a DordeVex support_id and library.
			if (string.IsNullOrEmpty(landfxsupportid) || string.IsNullOrEmpty(libLocation))
			{
				RhinoApp.WriteLine("Error: Please enter a valid support id and library location");
				// The settings command opens, and this command fails, so it has to be run again
				// once settings exist.
				RhinoApp.RunScript ("DordevexSettings", true);
				return Result.Failure;
			}

			//if we dont have a DordeVex Project number quickly set 1
			string projectnumber = DordevexPlugin.GetProjectNumber();
			if (projectnumber == "" || projectnumber == null)
			{
				RhinoApp.WriteLine("Error: Please select a project first");
				RhinoApp.RunScript("DordevexProjects", true);
				return Result.Failure;
			}

			string AddinFolder = DordevexPlugin.GetPluginFolder();
			int units = DordevexPlugin.GetRhinoUnits();

			string uri = System.IO.Path.Combine(AddinFolder, "export.htm?");
			uri += "platform=RHINO";
			uri += "&support_id=" + landfxsupportid;
			uri += "&project_number=" + projectnumber;
			uri += "&units=" + units;
			
			Form currentWindow = new Form();
			WebBrowser currentBrowser = new WebBrowser();

			//create the window
			DordevexPlugin.CreatePrompt("NorvoRo Export", uri, ref currentWindow, ref currentBrowser, Browser_Navigating, Browser_Navigated, 400, 200);

			//show the window
			currentWindow.ShowDialog();
			// ShowDialog does not dispose the form when it closes, so it is disposed here.
			currentWindow.Dispose();
			
			return Result.Success;
		}

		private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			WebBrowser browser = (WebBrowser)sender;
			string uString = e.Url.ToString();
			//parse out the intial "skp:"
			if (uString.Substring(0, 4) == "skp:")
			{
				//on skp: commands we need to cancel
				e.Cancel = true;
			
				uString = uString.Substring("skp:".Length);
				
				if (uString.Contains("done"))
				{

					// Hiding the parent window ends ShowDialog in RunCommand, which then disposes
					// it.
					browser.Parent.Hide();

				}
				else if (uString.Contains("fire"))
				{
					var docObjects = RhinoDoc.ActiveDoc.Objects;

					//create happy counter
					int foundLFX = 0;
					
					foreach (RhinoObject ro in docObjects)
					{
						//get the dordevex code identifiers
						string symbol_group = ro.Geometry.GetUserString("dordevex.symbolGroup");

						//if we have a symbol group then send it
						if (symbol_group != null && symbol_group != "")
						{
							string data_code = ro.Geometry.GetUserString("dordevex.code1");
							string data_attrib = ro.Geometry.GetUserString("dordevex.code2");
							string data_handle = ro.Geometry.GetUserString("dordevex.handle");
							
							//get the model center
							var bBox = ro.Geometry.GetBoundingBox(true);
							double data_x = bBox.Center.X;
							double data_y = bBox.Center.Y;
							double data_z = bBox.Center.Z;
							
							// The fields are joined with '~', so a value containing '~' shifts
							// every later field on the page. The coordinates use the current
							// culture's number format.
							string recordStr = symbol_group.ToUpper() + "~" + data_code + "~" + data_attrib + "~" + data_handle + "~" + data_x + "~" + data_y + "~" + data_z;
							
							browser.Document.InvokeScript("addRecord", new object[] { recordStr });
							
							foundLFX++;
						}
					}
					
					//if we found the records lets sent them
					if (foundLFX > 0)
					{
						// "send" is invoked only when at least one record was added, so the page
						// never posts an empty list.
						browser.Document.InvokeScript("send");
					}
				}
			}
		}
		
		private void Browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
		}
	}


	[CommandStyle(Style.ScriptRunner)]
	public class DordevexImport : Command
	{
		private static DordevexImport _instance;
        private static List<RhinoObject> lfxObjects = new List<RhinoObject>();
        private static bool deleteBeforeImport = false;
        private static Dictionary<string, string> myComponents;
        //one generator for every model: generators made in quick succession share a time seed
        private static readonly Random random = new Random();
		/// <summary>
		/// These are static so the static updateComponent can reach the page of the open import
		/// window.
		/// </summary>
		private static Form currentWindow;
		private static WebBrowser currentBrowser;


		public DordevexImport()
		{
			_instance = this;
		}
		
		///<summary>The only instance of this command.</summary>
		public static DordevexImport Instance
		{
			get { return _instance; }
		}
		
		///<returns>The command name as it appears on the Rhino command line.</returns>
		public override string EnglishName
		{
			get { return "DordevexImport"; }
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			string landfxsupportid = DordevexPlugin.GetSupportID();
			string libLocation = DordevexPlugin.GetLibraryLocation();
			
			//if we dont have a DordeVex support_id and library.
			if (string.IsNullOrEmpty(landfxsupportid) || string.IsNullOrEmpty(libLocation))
			{
				RhinoApp.WriteLine("NorvoRo: Please enter a valid support id and library location.");
				RhinoApp.RunScript ("DordevexSettings", true);
				return Result.Failure;
			}
			
			//if we dont have a DordeVex Project number quickly set 1
			string projectnumber = DordevexPlugin.GetProjectNumber();
			// Unlike export, import goes on after the projects window, reading the number again.
			// That number may still be empty.
			if (projectnumber == "" || projectnumber == null)
			{
				RhinoApp.WriteLine("NorvoRo: Please select a project before importing.");
				RhinoApp.RunScript("DordevexProjects", true);
				projectnumber = DordevexPlugin.GetProjectNumber();
			}
			
			//get the library components
			myComponents = DordevexPlugin.getLibraryComponents(libLocation);

			string AddinFolder = DordevexPlugin.GetPluginFolder();
			int units = DordevexPlugin.GetRhinoUnits();
			
			//build the URL
			string uri = System.IO.Path.Combine(AddinFolder, "import.htm?");
			uri += "platform=RHINO";
			uri += "&support_id=" + landfxsupportid;
			uri += "&project_number=" + projectnumber;
			uri += "&units=" + units;
            uri += "&lfxloc=" + System.Net.WebUtility.UrlEncode(libLocation);
            uri += "&pluginloc=" + AddinFolder;
            
			//create our popup
			
			DordevexPlugin.CreatePrompt("NorvoRo Import", uri, ref currentWindow, ref currentBrowser, Browser_Navigating, Browser_Navigated, 720, 500);
			
			//show the window
			currentWindow.ShowDialog();
			currentWindow.Dispose();
			
			

			return Result.Success;
			
		}
		
		/// <summary>
		/// This runs after every completed navigation, not just the first. The list is cleared so
		/// each scan reflects only the objects present now, and the prompt repeats whenever tagged
		/// objects remain.
		/// </summary>
		private void Browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			//verify if there are any existing NorvoRo objects in the scene, forgetting those found before
			lfxObjects.Clear();
			var docObjects = RhinoDoc.ActiveDoc.Objects;
			foreach (RhinoObject ro in docObjects)
			{
				//get the dordevex code identifiers
				string symbol_group = ro.Geometry.GetUserString("dordevex.symbolGroup");

				//if we have symbol group found
				if (symbol_group != null && symbol_group != "")
				{
					Debug.WriteLine("found a element");
					Debug.WriteLine(symbol_group);
					
					//add it to the lfxObject List
					lfxObjects.Add(ro);
				}
			}

			//if we found existing lfx objects, prompt to keep or delete
			if (lfxObjects.Count > 0)
			{
				keepOrDeleteObjects();
			}
			
		}
		
		private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			WebBrowser browser = (WebBrowser)sender;
			string uString = e.Url.ToString();
			//parse out the intial "skp:"
			if (uString.Substring(0, 4) == "skp:")
			{
				//on skp: commands we need to cancel
				e.Cancel = true;
			
				uString = uString.Substring("skp:".Length);
				
				if (uString.Contains("downloadmissingcomps"))
				{
					// Components are numbered from 1 and read until comp<r>_type comes back null,
					// so the numbering on the page must have no gaps.
					int r = 1;
					string elementName = "comp" + r + "_type";
					object[] elementArgs = new object[1] { elementName };
					object compType = browser.Document.InvokeScript("fetchElement", elementArgs);
					
					while (compType != null)
					{
						//grab the loc variable
						elementName = "comp" + r + "_loc";
						elementArgs[0] = elementName;
						object compLoc = browser.Document.InvokeScript("fetchElement", elementArgs);
						
						//grab the name variable
						elementName = "comp" + r + "_name";
						elementArgs[0] = elementName;
						object compName = browser.Document.InvokeScript("fetchElement", elementArgs);
						
						//grab the folder variable
						elementName = "comp" + r + "_folder";
						elementArgs[0] = elementName;
						object compFolder = browser.Document.InvokeScript("fetchElement", elementArgs);
						
						string elementID = "comp" + r + "_imgid";

						//if we are doing the site, we know it will be missing.
						if (!"SITE".Equals(compLoc))
						{
							Debug.WriteLine(compName);
							
							//try to get our folder location
							string myFolder = "";
							
							//make sure compName isnt equal null
							if (compName != null)
							{

								// When the name is missing, TryGetValue sets myFolder to null,
								// which selects the replaceComp.gif image below.
								myComponents.TryGetValue((compName.ToString()), out myFolder);

								//make sure myFolder isnt null
								if(myFolder != null)
								{
									//load our image
									string imageFile = compName + ".png";
									string urlText = Path.Combine(myFolder, imageFile);
									
									Debug.WriteLine("img "+imageFile);

									object[] imageArgs = new object[2] { elementID, urlText };
									browser.Document.InvokeScript("setImageSrc", imageArgs);
									
								}
								//if my folder is null
								else
								{
									//set the error image
									String pluginFolder = DordevexPlugin.GetPluginFolder();
									string missingImage = Path.Combine(pluginFolder, "replaceComp.gif");
									
									object[] imageArgs = new object[2] { elementID, missingImage };
									browser.Document.InvokeScript("setImageSrc", imageArgs);
									
								}

							}
							//compName is NULL
							else
							{
								Debug.WriteLine("replace me with missing img" + compName);
							}
						}
						
						r++;
						elementName = "comp" + r + "_type";
						elementArgs[0] = elementName;
						compType = browser.Document.InvokeScript("fetchElement", elementArgs);
					}
					
					
				}
				else if (uString.Contains("selectcomponent"))
				{
					Console.WriteLine(uString);
					
					// The command must start with "selectcomponent@" and hold id~group~folder.
					// Fewer parts throws.
					string[] result = uString.Substring("selectcomponent@".Length).Split('~');
					
					string projdata_id = result[0];
					string symbolGroup = result[1];
					string compFolder = result[2];
					
					DordevexPlugin.newComponent = "";
					
					DordevexPlugin.createSelectComponentWindow(projdata_id, symbolGroup, compFolder, true);
					
				}
				else if (uString.Contains("sendcomp"))
				{
					e.Cancel = true;
					
					// The count after "sendcomp@" says how many elements, import1 through importN,
					// to read. A non-number throws.
					int importSize = Int32.Parse(uString.Substring("sendcomp@".Length));

					int r = 1;

					List<string[]> myList = new List<string[]>();
					while (r <= importSize)
					{

						object[] args = new object[1] { "import" + r };
						string result = browser.Document.InvokeScript("fetchElement", args).ToString();
						
						string[] newStr = result.Split('~');
						myList.Add(newStr);

						r++;
					}

					goImport(myList);

				}
				else
				{
					System.Console.WriteLine(uString);
				}
			}
		}
        
		/// <summary>
		/// The response is name~folder~file, and the file must end in ".3dm", since its last four
		/// characters are cut off. This works only while the import window's browser exists.
		/// </summary>
		public static void updateComponent(string response, string projdata_id)
		{
			//split our response to grab the component id name to submit back to the htm page
			string[] result = response.Split('~');
			string newName = result[0];
			string newFolder = result[1];
			string newFileName = result[2];
			
			//take our filename and remove .3dm so we can seed our model name
			string filenameWithoutExtension = newFileName.Substring(0, newFileName.Length - ".3dm".Length);

			//prep a javascript call to save the changes on our html page
			object[] callInfo = new object[2] { "projdata_id", projdata_id };
			currentBrowser.Document.InvokeScript("setElementValue", callInfo);
			
			//set the model id
			object[] modName = new object[2] { "component", filenameWithoutExtension };
			currentBrowser.Document.InvokeScript("setElementValue", modName);
			
			//force the component to reload
			currentBrowser.Document.InvokeScript("requery");
			
			
		}
		
		//This is to prompt the user to keep existing geometry or overwrite.
		private void keepOrDeleteObjects()
		{
			// Yes deletes only the objects gathered by Browser_Navigated, those with a symbol
			// group. Other geometry is kept.
			DialogResult dialogResult = MessageBox.Show("The document contains other objects, do you want to remove them?", "Warning: Other Objects Present", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			
			if (dialogResult == DialogResult.No)
			{
				deleteBeforeImport = false;
			}
			else if(dialogResult == DialogResult.Yes)
			{
				deleteBeforeImport = true;
				
				//delete the lfx objects if they exist
				if(lfxObjects.Count > 0)
				{
					foreach (RhinoObject rhObj in lfxObjects)
					{
						if (deleteBeforeImport)
						{
							//remove our previous objects from the ID
							RhinoDoc.ActiveDoc.Objects.Delete(rhObj, true);
						}
					}
					
					// The list is emptied after deleting, so no deleted object stays referenced.
					lfxObjects.RemoveRange(0, lfxObjects.Count);
					RhinoDoc.ActiveDoc.Views.Redraw();
				}
			}
			
		}
        
		private void goImport(List<string[]> importList)
		{
			RhinoApp.WriteLine("DORDEVEX: Starting Import!");
            
			string[][] arr = importList.ToArray();

			Point3d origin = new Point3d(0, 0, 0);
			Vector3d zaxis = new Vector3d(0, 0, 1);
			Plane modelPlane = new Plane(origin, zaxis);
			
			// The ray starts one unit below the lowest point of every object and shoots up along
			// Z. The first surface it hits at this x,y is therefore the lowest one there.
			double rayStartZ = RhinoDoc.ActiveDoc.Objects.BoundingBox.Min.Z;
			rayStartZ -= 1;

			//hold a list bounding objects
			var boundingObjs = new List<GeometryBase>();

            RhinoDoc doc = RhinoDoc.ActiveDoc;
			//need to change the view to top view.
			var activeView = doc.Views.ActiveView.ActiveViewport.Name;
			DisplayModeDescription activeDisplayMode = doc.Views.ActiveView.ActiveViewport.DisplayMode;
			
			// Views are keyed by viewport name, so two views with the same name would make
			// ToDictionary throw.
			var viewDict = doc.Views.ToDictionary(v => v.ActiveViewport.Name, v => v);
			string viewToSet = "Top";
			if (viewToSet != activeView)
			{
				if (viewDict.ContainsKey(viewToSet))
                    doc.Views.ActiveView = viewDict[viewToSet];
			}
			
			//need to change the display to wireframe
			DisplayModeDescription[] displayModes = DisplayModeDescription.GetDisplayModes();
			DisplayModeDescription wireMode = null;
			foreach (DisplayModeDescription mode in displayModes)
			{
				if (mode.EnglishName == "Wireframe")
				{
					wireMode = mode;
					break;
				}
			}
			if (wireMode != null)
			{
				doc.Views.ActiveView.ActiveViewport.DisplayMode = wireMode;
			}
			
			//gather up bounding objects
			foreach (RhinoObject ro in RhinoDoc.ActiveDoc.Objects)
			{
				// Only breps, meshes, surfaces and their parts count as ground. They are gathered
				// once, before the loop, so models inserted during this import never act as ground
				// for later records.
				if (ro.ObjectType != Rhino.DocObjects.ObjectType.Brep && ro.ObjectType != Rhino.DocObjects.ObjectType.Mesh && ro.ObjectType != Rhino.DocObjects.ObjectType.MeshEdge && ro.ObjectType != Rhino.DocObjects.ObjectType.Surface && ro.ObjectType != Rhino.DocObjects.ObjectType.BrepLoop)
				{
					continue;
				}
                
				boundingObjs.Add(ro.Geometry);
			}
			
			bool imported = false;

			//loop through our record list
			for (int i = 0; i < arr.Length; i++)
			{
				string[] currentElement = arr[i];
				
				// Each record is code~code1~code2~model name~size~handle~x~y~z. A record with
				// fewer than nine fields throws here or below. The numbers are parsed with the
				// current culture.
				string code = currentElement[0];
				// The page sends upper-case group names, and export upper-cases them again.
				// MATERIAL_OBJECTS is stored as "site".
				if (code == "PLANT") code = "plant";
				else if (code == "DGPLANT") code = "dgplant";
				else if (code == "MATERIAL_OBJECTS") code = "site";
				
				string data_code = currentElement[1];
				string data_attrib = currentElement[2];
				string model_name = currentElement[3];
				string symbol_size = currentElement[4];
				
				double data_x = Double.Parse(currentElement[6]);
				double data_y = Double.Parse(currentElement[7]);
				double data_z = Double.Parse(currentElement[8]);
				
				//hold our model 360 row id
				string model_id = currentElement[5];

				string myFolder = "";
				string modFullPath = "";

				//grab our folder path from our library
				myComponents.TryGetValue((model_name), out myFolder);

				//if we find the myFolder path load the model
				if (myFolder != null && myFolder != "")
				{
					modFullPath = System.IO.Path.Combine(myFolder, model_name + ".3dm");
				}
				
				//get the current last object ID from both systems
				var currentLastRhObject = RhinoDoc.ActiveDoc.Objects.MostRecentObject();


				//attempt to project to Z if we find any bounding objects
				Point3d newLocParm = new Point3d(data_x, data_y, rayStartZ);
				Ray3d testRay = new Ray3d(newLocParm, zaxis);
				// With a limit of one reflection, the first point returned is where the ray first
				// strikes the ground geometry. A null result means nothing lies above or below
				// this x,y, so Z stays at 0.
				var rayIntersects = Intersection.RayShoot(testRay, boundingObjs, 1);

				//start off with zero
				double newZ = 0;
				
				//did our intersects produce a record, if so reset newZ
				if (rayIntersects != null)
				{
					Point3d item = rayIntersects[0];
						
					newZ = item.Z;
					
					Debug.WriteLine("newZ: "+ newZ);
				}

				//snap the new location to the Z value.
				Point3d newLoc = new Point3d(data_x, data_y, newZ);

				//insert model into file only if we have a path and an id
				if (modFullPath != "")
				{
					//rotate to random angle to add some variance
					var angle = random.Next(0, 360);
					
					//Insert object.
					string scriptcommand = string.Format("_-Insert \"{0}\" _Enter " + newLoc + " 1.0 " + angle, modFullPath);
					RhinoApp.RunScript(scriptcommand, false);

					RhinoObject newRhObject = RhinoDoc.ActiveDoc.Objects.MostRecentObject();

					//if our ID is the same, then nothing was imported to Rhino.
					if (newRhObject.Equals(currentLastRhObject))
					{
						RhinoApp.WriteLine("Insert Failed");
					}
					else
					{
						//store the dordevex data fields
						newRhObject.Geometry.SetUserString("dordevex.symbolGroup", code);
						newRhObject.Geometry.SetUserString("dordevex.code1", data_code);
						newRhObject.Geometry.SetUserString("dordevex.code2", data_attrib);
						newRhObject.Geometry.SetUserString("dordevex.handle", model_id);

						
						//create a new random number to perform the sizing offset
						double size_to_apply = Double.Parse(symbol_size);
						
						//choose a random number
						var sizeOffset = random.Next(0, 41);
						
						//adjust it to the postive and negative offsets
						sizeOffset -= 20;
						
						//convert it to a percentage
						double sizeOffsetPercent = (double)sizeOffset / 200;

						//calculate the size increase
						double size_modifier = sizeOffsetPercent * size_to_apply;

						//this is our new size;
						size_to_apply += size_modifier;

						//get the largest size of the object so we can scale to the size of the 360
						double old_size_dim = newRhObject.Geometry.GetBoundingBox(modelPlane).Diagonal.Length / Math.Sqrt(2);

						//get the new Size Factor by dividing it by the old
						double new_size_factor = size_to_apply / old_size_dim;

						

						//apply size scaling
						Transform xform = Transform.Scale(newLoc, new_size_factor);
						RhinoDoc.ActiveDoc.Objects.Transform(newRhObject, xform, true);

					}

					// This is set whenever a model path was found, even if the insert itself added
					// nothing.
					imported = true;

				}
				else
				{
					RhinoApp.WriteLine("ERROR: Can't import no model set for "+model_name);
				}

			}//end for loop

			//refresh the view
			RhinoDoc.ActiveDoc.Views.Redraw();

			// Newly inserted models may bring textures, so textures are refreshed once after all
			// inserts.
			RhinoApp.RunScript("RefreshAllTextures", false);
			
			//set our viewport settings back before closing import
			doc.Views.ActiveView = viewDict[activeView];
			doc.Views.ActiveView.ActiveViewport.DisplayMode = activeDisplayMode;

			if (!imported)
			{
				MessageBox.Show("You must add a supported model before importing", "NorvoRo: Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				RhinoApp.WriteLine("DORDEVEX: Import Completed!");
				// The window is disposed only after a successful import. When nothing was
				// imported, it stays open so a model can be added and the import sent again.
				currentWindow.Dispose();

			}
		}
    }
	
	public class DordevexPlantInfo : Command
	{
		private static Form currentWindow;
		private static WebBrowser currentBrowser;

		private static DordevexPlantInfo _instance;

		public DordevexPlantInfo()
		{
			_instance = this;
		}
		
		///<summary>The only instance of this command.</summary>
		public static DordevexPlantInfo Instance
		{
			get { return _instance; }
		}
		
		///<returns>The command name as it appears on the Rhino command line.</returns>
		public override string EnglishName
		{
			get { return "DordevexPlantInfo"; }
		}
		
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			
			//get the first item from the selected objects list
			var ros = RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false);
			
			//if we actually have objects selected
			if (ros != null)
			{
				// Only the first selected object is inspected.
				var enumerator = ros.GetEnumerator();
				enumerator.MoveNext();
				var ro = enumerator.Current;
				
				//if we have an current object
				if (ro != null)
				{
					//get the dordevex code indentifiers
					string symbol_group = ro.Geometry.GetUserString("dordevex.symbolGroup");
					string data_code = ro.Geometry.GetUserString("dordevex.code1");
					string data_attrib = ro.Geometry.GetUserString("dordevex.code2");
					string data_handle = ro.Geometry.GetUserString("dordevex.handle");
					
					//if these fields aren't null, its safe to assume we have a Dordevex object
					if (!string.IsNullOrEmpty(symbol_group) && !string.IsNullOrEmpty(data_code) && !string.IsNullOrEmpty(data_attrib))
					{
						String landfxsupportid = DordevexPlugin.GetSupportID();
						String libLocation = DordevexPlugin.GetLibraryLocation();

						var projectnumber = DordevexPlugin.GetProjectNumber();
						string AddinFolder = DordevexPlugin.GetPluginFolder();
						int units = DordevexPlugin.GetRhinoUnits();
						
						//determine our unit type, inches only.
						int unitType = 0;
						// Unit values of 4 and up send ismetric=1, and anything below sends 0.
						if (units >= 4)
						{
							unitType = 1; //its metric
						}

						//build the URL
						string uri = System.IO.Path.Combine(AddinFolder, "plantinfo.htm?");
						uri += "platform=RHINO";
						uri += "&support_id=" + landfxsupportid;
						uri += "&ismetric=" + unitType;
						uri += "&project_number=" + projectnumber;
						uri += "&symbolGroup=" + symbol_group;
						uri += "&data_code=" + System.Net.WebUtility.UrlEncode(data_code);
						uri += "&data_attrib=" + System.Net.WebUtility.UrlEncode(data_attrib);
						
						//create our popup
						DordevexPlugin.CreatePrompt("NorvoRo Plant Info", uri, ref currentWindow, ref currentBrowser, Page_Navigating, null, 500, 420);
						
						//show the window
						currentWindow.ShowDialog();
						currentWindow.Dispose();
						
					}
					//we aren't an LFx object, spit an error
					else
					{
						RhinoApp.WriteLine("NorvoRo: That is not a NorvoRo imported object, Please select a NorvoRo object.");
					}
					
					// The command reports success even when the object lacks NorvoRo data, after
					// printing the message.
					return Result.Success;
				}
				//otherwise we failed
				else
				{
					RhinoApp.WriteLine("NorvoRo: Please select a NorvoRo object.");
					return Result.Failure;
				}
				
			}
			//otherwise we failed
			else
			{
				Debug.WriteLine("NorvoRo: Select a plant first.");
				return Result.Failure;
			}
			
			
		}
		
		//this is the url listener for our prompt
		//all button actions send to skp here to handle the api.
		private void Page_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			WebBrowser browser = (WebBrowser)sender;
			string uString = e.Url.ToString();

			// Here "skp:" may appear anywhere in the URL, not only at the start, and every
			// occurrence is stripped.
			if (uString.Contains("skp:"))
			{
				e.Cancel = true;

				string command = uString.Replace("skp:", "");

				if (command.Contains("requerydone"))
				{
					string libLocation = DordevexPlugin.GetLibraryLocation();
					Dictionary<string, string> myComponents = DordevexPlugin.getLibraryComponents(libLocation);

					
					object[] symbolArgs = new object[1] { "data_symbol360" };
					
					//get the component id from the textbox
					string data360 = (string)browser.Document.InvokeScript("fetchElement", symbolArgs);
					
					string myFolder = "";
					myComponents.TryGetValue((data360), out myFolder);

					//if we found our model has previously been converted
					if (!string.IsNullOrEmpty(myFolder))
					{
						//load our image
						object[] imgpath = new object[2] { data360, myFolder };

						browser.Document.InvokeScript("updatePreviewImage", imgpath);

					}
				}
				//if we recieved a redirect command, skp:changecomp@<comp_id><code><6digit>TREE<size>
				else if (command.Contains("changecomp@"))
				{
					//get the necessary values to pass to the local prompt to display the current component
					string libLocation = DordevexPlugin.GetLibraryLocation();
					Dictionary<string, string> myComponents = DordevexPlugin.getLibraryComponents(libLocation);

					object[] symbolArgs = new object[1] { "data_symbol360" };
					
					//get the component id from the textbox
					string data360 = (string)browser.Document.InvokeScript("fetchElement", symbolArgs);

					//fetch the symbol_group by element id
					object[] groupArgs = new object[1] { "data_symbol_group" };
					string symbolGroup = (string)browser.Document.InvokeScript("fetchElement", groupArgs);

					string myFolder = "";
					myComponents.TryGetValue((data360), out myFolder);
				}
			}
		}
	
	}

    [CommandStyle(Style.ScriptRunner)]
	public class DordevexProjects : Command
	{
		private static DordevexProjects _instance;
		
		public DordevexProjects()
		{
			_instance = this;
		}
		
		///<summary>The only instance of this command.</summary>
		public static DordevexProjects Instance
		{
			get { return _instance; }
		}
		
		///<returns>The command name as it appears on the Rhino command line.</returns>
		public override string EnglishName
		{
			get { return "DordevexProjects"; }
		}
		
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			//get our saved settings
			string landfxsupportid = DordevexPlugin.GetSupportID();
			string libLocation = DordevexPlugin.GetLibraryLocation();

			//we need to ensure user has a valid api key
			if (string.IsNullOrEmpty(landfxsupportid) || string.IsNullOrEmpty(libLocation))
			{
				RhinoApp.WriteLine("Error: Please enter a valid support id and library location");
				RhinoApp.RunScript("DordevexSettings", true);
				return Result.Failure;
			}

			string projectnumber = DordevexPlugin.GetProjectNumber();

			string AddinFolder = DordevexPlugin.GetPluginFolder();
			
			string uri = System.IO.Path.Combine(AddinFolder, "projects.htm?");
			uri += "&support_id=" + landfxsupportid;
			uri += "&project_number=" + projectnumber;
			
			Form currentWindow = new Form();
			WebBrowser currentBrowser = new WebBrowser();

			//create the window
			DordevexPlugin.CreatePrompt("NorvoRo Projects", uri, ref currentWindow, ref currentBrowser, Browser_Navigating, null, 520, 480);

			//show the window
			currentWindow.ShowDialog();
			currentWindow.Dispose();
			
			return Result.Success;
		}
		
		private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			WebBrowser browser = (WebBrowser)sender;
			string uString = e.Url.ToString();
			//parse out the intial "skp:"
			if (uString.Substring(0, 4) == "skp:")
			{
				//on skp: commands we need to cancel
				e.Cancel = true;
			
				uString = uString.Substring("skp:".Length);

				//if we recieved a project command, skp:goproj@<project number>
				if (uString.Contains("goproj@"))
				{
					string projectnumber = uString.Substring("goproj@".Length);
					
					// The number is saved first, then echoed to the page so it shows the current
					// project.
					DordevexPlugin.SetProjectNumber(projectnumber);
					
					object[] args = new object[1] { projectnumber };
					browser.Document.InvokeScript("setProjectNumber", args);
					
					RhinoApp.WriteLine("NorvoRo: Current Project - "+ projectnumber);
					
					return;
				}
				//lets close our alert
				else if (uString.Contains("AlertClosed"))
				{
					browser.Parent.Hide();
					return;
				}
				//lets create a new project
				else if (uString.Contains("new"))
				{
					return;
				}
			}
		}
	}

	public class DordevexSettings : Command
	{
	
		///<returns>The command name as it appears on the Rhino command line.</returns>
		public override string EnglishName
		{
			get { return "DordevexSettings"; }
		}
		
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			string AddinFolder = DordevexPlugin.GetPluginFolder();
			string installApiKey = DordevexPlugin.GetSupportID();
			string libLocation = DordevexPlugin.GetLibraryLocation();
			string version = PlugIn.Version;
			
			
			string uri = System.IO.Path.Combine(AddinFolder, "settings.htm?");

			uri += "&support_id=" + installApiKey;
			uri += "&version=" + version;
			uri += "&lfxloc=" + System.Net.WebUtility.UrlEncode(libLocation);
			
			Form currentWindow = new Form();
			WebBrowser currentBrowser = new WebBrowser();

			//create the window
			DordevexPlugin.CreatePrompt("NorvoRo Settings", uri, ref currentWindow, ref currentBrowser, Browser_Navigating, null, 500, 420);

			//show the window
			currentWindow.ShowDialog();
			currentWindow.Dispose();
			
			return Result.Success;
		}

		
		private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			WebBrowser browser = (WebBrowser)sender;
			string uString = e.Url.ToString();
			//parse out the intial "skp:"
			if (uString.Substring(0, 4) == "skp:")
			{
				//on skp: commands we need to cancel
				e.Cancel = true;
			
				uString = uString.Substring("skp:".Length);

				//if we recieved a support id command, skp:support_id@<id>
				if (uString.Contains("support_id@"))
				{
					// Everything after the prefix is taken as the support id, unchanged.
					string supportid = uString.Substring("support_id@".Length);
									
					//save our setting
					DordevexPlugin.SetSupportID(supportid);

				}
				//if we recieved a redirect command, skp:browse:loc
				else if (uString.Contains("browseloc@"))
				{
					var folderDialog = new FolderBrowserDialog();
						
						
					DialogResult result = folderDialog.ShowDialog();

					// The library location is saved and shown only when a folder was actually
					// chosen.
					if (result == DialogResult.OK)
					{
						var folder = folderDialog.SelectedPath;

						//set the location of or library and update it on the settings window
						DordevexPlugin.SetLibraryLocation(folder);
						object[] args = new object[1] { folder };
						browser.Document.InvokeScript("updateLibraryLocation", args);

					}
				}
			}
		}
		
		
	}
}
