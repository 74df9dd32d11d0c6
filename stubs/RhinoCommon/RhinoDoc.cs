// Stand-in for Rhino (RhinoCommon): the document with its objects, strings and views.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>
    /// New makes an empty millimeter document the ActiveDoc, and Perspective starts as the active,
    /// shaded view. The enum's numeric values differ from RhinoCommon's, where Millimeters is 2 and
    /// Inches 8.
    /// </summary>
    public enum UnitSystem { None, Millimeters, Centimeters, Meters, Inches, Feet }

    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; private set; }

        internal static RhinoDoc New()
        {
            return ActiveDoc = new RhinoDoc();
        }

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public StringTable Strings { get; } = new StringTable();
        public ObjectTable Objects { get; } = new ObjectTable();
        public ViewTable Views { get; } = new ViewTable();

        /// <summary>A blank placeholder preview for a model file that exists.</summary>
        public static Bitmap ExtractPreviewImage(string path)
        {
            return File.Exists(path) ? new Bitmap(64, 64) : null;
        }
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectType { None, Point, Curve, Surface, Brep, Mesh, InstanceReference, MeshEdge, BrepLoop }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectType type)
        {
            Geometry = geometry;
            ObjectType = type;
        }

        public GeometryBase Geometry { get; }
        public ObjectType ObjectType { get; }
        internal bool IsSelected { get; set; }
    }

    public class StringTable
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetValue(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public string SetString(string key, string value)
        {
            string old = GetValue(key);
            values[key] = value;
            return old;
        }
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        /// <summary>What Insert adds: a box of the given size standing on the point, the only selected object.</summary>
        internal void AddBox(Point3d point, double size)
        {
            foreach (RhinoObject other in objects)
                other.IsSelected = false;
            var box = new BoundingBox(new Point3d(point.X - size / 2, point.Y - size / 2, point.Z), new Point3d(point.X + size / 2, point.Y + size / 2, point.Z + size));
            objects.Add(new RhinoObject(new GeometryBase(box), ObjectType.InstanceReference) { IsSelected = true });
        }

        public RhinoObject MostRecentObject()
        {
            return objects.LastOrDefault();
        }

        public bool Delete(RhinoObject obj, bool quiet)
        {
            return objects.Remove(obj);
        }

        public bool Transform(RhinoObject obj, Transform xform, bool deleteOriginal)
        {
            // deleteOriginal is ignored and the object itself gets the scaled box, whereas
            // RhinoCommon adds a transformed copy when it is false. The box stays axis aligned.
            obj.Geometry.Box = new BoundingBox(xform.Apply(obj.Geometry.Box.Min), xform.Apply(obj.Geometry.Box.Max));
            return true;
        }

        public BoundingBox BoundingBox
        {
            get
            {
                if (objects.Count == 0)
                    return new BoundingBox(new Point3d(0, 0, 0), new Point3d(0, 0, 0));
                var boxes = objects.Select(o => o.Geometry.Box).ToList();
                return new BoundingBox(new Point3d(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z)),
                                       new Point3d(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z)));
            }
        }

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips)
        {
            return objects.Where(o => o.IsSelected).ToList();
        }

        public IEnumerator<RhinoObject> GetEnumerator()
        {
            return objects.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ViewTable : IEnumerable<RhinoView>
    {
        private readonly List<RhinoView> views = new[] { "Top", "Front", "Right", "Perspective" }.Select(name => new RhinoView(name)).ToList();

        public ViewTable()
        {
            ActiveView = views.Last();
        }

        public RhinoView ActiveView { get; set; }

        public void Redraw()
        {
        }

        public IEnumerator<RhinoView> GetEnumerator()
        {
            return views.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Rhino.Display
{
    public class DisplayModeDescription
    {
        private static readonly DisplayModeDescription[] modes = { new DisplayModeDescription("Wireframe"), new DisplayModeDescription("Shaded") };

        private DisplayModeDescription(string name)
        {
            EnglishName = name;
        }

        public string EnglishName { get; }

        public static DisplayModeDescription[] GetDisplayModes()
        {
            return (DisplayModeDescription[])modes.Clone();
        }

        internal static DisplayModeDescription Shaded { get { return modes[1]; } }
    }

    public class RhinoViewport
    {
        internal RhinoViewport(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public DisplayModeDescription DisplayMode { get; set; } = DisplayModeDescription.Shaded;
    }

    public class RhinoView
    {
        internal RhinoView(string name)
        {
            ActiveViewport = new RhinoViewport(name);
        }

        public RhinoViewport ActiveViewport { get; }
    }
}
