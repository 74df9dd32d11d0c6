// Stand-in for Rhino (RhinoCommon): plain geometry, where every object is an axis-aligned box.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>
    /// Geometry here is boxes only: each GeometryBase holds one world-aligned box, Transform can
    /// only scale about an anchor, and ObjectTable applies it to the two box corners. RayShoot
    /// tests rays against those boxes.
    /// </summary>
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
    }

    /// <summary>Only passed to GetBoundingBox, which ignores it: every box is aligned with the world.</summary>
    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
        }
    }

    public struct Ray3d
    {
        public Ray3d(Point3d position, Vector3d direction)
        {
            Position = position;
            Direction = direction;
        }

        public Point3d Position { get; }
        public Vector3d Direction { get; }
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        public Point3d Min { get; }
        public Point3d Max { get; }
        public Point3d Center { get { return new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2); } }
        public Vector3d Diagonal { get { return new Vector3d(Max.X - Min.X, Max.Y - Min.Y, Max.Z - Min.Z); } }
    }

    public struct Transform
    {
        private Point3d anchor;
        private double factor;

        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            return new Transform { anchor = anchor, factor = scaleFactor };
        }

        internal Point3d Apply(Point3d p)
        {
            return new Point3d(anchor.X + (p.X - anchor.X) * factor, anchor.Y + (p.Y - anchor.Y) * factor, anchor.Z + (p.Z - anchor.Z) * factor);
        }
    }

    public class GeometryBase
    {
        private readonly Dictionary<string, string> userStrings = new Dictionary<string, string>();

        internal GeometryBase(BoundingBox box)
        {
            Box = box;
        }

        internal BoundingBox Box { get; set; }

        public string GetUserString(string key)
        {
            string value;
            return userStrings.TryGetValue(key, out value) ? value : null;
        }

        public bool SetUserString(string key, string value)
        {
            userStrings[key] = value;
            return true;
        }

        /// <summary>
        /// The accurate flag is ignored and the stored box comes back, where RhinoCommon computes
        /// the box from the real geometry.
        /// </summary>
        public BoundingBox GetBoundingBox(bool accurate)
        {
            return Box;
        }

        public BoundingBox GetBoundingBox(Plane plane)
        {
            return Box;
        }
    }
}

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        /// <summary>The first point where the ray enters one of the geometries' boxes, or null.</summary>
        public static Point3d[] RayShoot(Ray3d ray, IEnumerable<GeometryBase> geometry, int maxReflections)
        {
            // maxReflections is ignored and at most one point comes back, the entry into the
            // nearest box. RhinoCommon instead follows the ray through its reflections.
            double best = double.MaxValue;
            Point3d p = ray.Position;
            Vector3d d = ray.Direction;
            foreach (GeometryBase g in geometry)
            {
                double enter = 0, leave = double.MaxValue;
                double[] from = { p.X, p.Y, p.Z }, dir = { d.X, d.Y, d.Z };
                double[] min = { g.Box.Min.X, g.Box.Min.Y, g.Box.Min.Z }, max = { g.Box.Max.X, g.Box.Max.Y, g.Box.Max.Z };
                for (int i = 0; i < 3; i++)
                {
                    if (dir[i] == 0)
                    {
                        if (from[i] < min[i] || from[i] > max[i])
                            leave = -1;
                        continue;
                    }
                    double t1 = (min[i] - from[i]) / dir[i], t2 = (max[i] - from[i]) / dir[i];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    leave = Math.Min(leave, Math.Max(t1, t2));
                }
                if (enter <= leave && enter < best)
                    best = enter;
            }
            if (best == double.MaxValue)
                return null;
            return new[] { new Point3d(p.X + d.X * best, p.Y + d.Y * best, p.Z + d.Z * best) };
        }
    }
}
