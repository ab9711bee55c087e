// Stand-in for RhinoCommon (Rhino's SDK, not served here): lines, arcs, polylines and other plain shapes.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        internal Point3d From { get; set; }
        internal Point3d To { get; set; }
        public double Length => From.DistanceTo(To);
        internal Vector3d Direction => To - From;

        /// <summary>
        /// The line parameter (0 at From, 1 at To) nearest a point, clamped to the segment when asked.
        /// </summary>
        internal double ClosestParameter(Point3d point, bool limitToFiniteSegment)
        {
            Vector3d d = Direction;
            double lengthSquared = d * d;
            double t = lengthSquared > 0 ? ((point - From) * d) / lengthSquared : 0;
            return limitToFiniteSegment ? Math.Max(0, Math.Min(1, t)) : t;
        }

        internal Point3d PointAt(double t) => From + Direction * t;

        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            return PointAt(ClosestParameter(testPoint, limitToFiniteSegment));
        }

        public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment)
        {
            return ClosestPoint(testPoint, limitToFiniteSegment).DistanceTo(testPoint);
        }

        public NurbsCurve ToNurbsCurve()
        {
            return NurbsCurve.Create(false, 1, new[] { From, To });
        }
    }

    public struct Arc
    {
        /// <summary>
        /// An arc in a plane, centred on the plane's origin, from its X axis through an angle (2*pi: a full circle).
        /// </summary>
        public Arc(Plane plane, double radius, double angleRadians)
        {
            Plane = plane;
            Radius = radius;
            StartAngle = 0;
            EndAngle = angleRadians;
        }

        /// <summary>
        /// The arc from start through interior to end; invalid when the three points are collinear.
        /// </summary>
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            this = Unset;
            Vector3d a = pointOnInterior - startPoint, b = endPoint - startPoint;
            Vector3d n = Vector3d.CrossProduct(a, b);
            double n2 = n * n;
            if (n2 <= 1e-24 * (a * a) * (b * b) || n2 == 0)
                return;
            // Circumcentre of the triangle.
            Vector3d toCenter = (Vector3d.CrossProduct(n, a) * (b * b) + Vector3d.CrossProduct(b, n) * (a * a)) / (2 * n2);
            Point3d center = startPoint + toCenter;
            // Oriented so that the arc runs counter-clockwise from start through interior to end.
            var plane = new Plane(center, startPoint - center, Vector3d.CrossProduct(n, startPoint - center));
            Plane = plane;
            Radius = toCenter.Length;
            StartAngle = 0;
            EndAngle = AngleOf(plane, endPoint);
        }

        public static Arc Unset => new Arc { Radius = RhinoMath.UnsetValue, Plane = new Plane(Point3d.Unset, Vector3d.ZAxis) };

        internal Plane Plane { get; set; }
        public double Radius { get; set; }
        internal double StartAngle { get; set; }
        internal double EndAngle { get; set; }
        internal double Angle => EndAngle - StartAngle;
        public Point3d Center => Plane.Origin;
        public bool IsValid => RhinoMath.IsValidDouble(Radius) && Radius > 0 && Plane.IsValid && Angle > 0 && Angle <= 2 * Math.PI + 1e-12;
        internal bool IsCircle => Math.Abs(Angle - 2 * Math.PI) < 1e-9;
        internal double Length => Radius * Angle;

        internal Point3d PointAt(double angle)
        {
            return Plane.Origin + Plane.XAxis * (Radius * Math.Cos(angle)) + Plane.YAxis * (Radius * Math.Sin(angle));
        }

        /// <summary>
        /// The angle of a point around the plane's origin, 0 to 2*pi (an end point at angle 0 counts as a full turn).
        /// </summary>
        private static double AngleOf(Plane plane, Point3d point)
        {
            Vector3d d = point - plane.Origin;
            double angle = Math.Atan2(d * plane.YAxis, d * plane.XAxis);
            return angle <= 0 ? angle + 2 * Math.PI : angle;
        }
    }

    public struct Sphere
    {
        public Sphere(Point3d center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        internal Point3d Center { get; set; }
        internal double Radius { get; set; }

        public Brep ToBrep()
        {
            return Brep.CreateFromSurface(NurbsSurface.CreateSphere(Center, Radius));
        }
    }

    public struct Rectangle3d
    {
        public Rectangle3d(Plane plane, double width, double height)
        {
            Plane = plane;
            Width = width;
            Height = height;
        }

        internal Plane Plane { get; set; }
        internal double Width { get; set; }
        internal double Height { get; set; }
    }

    public class Polyline : List<Point3d>
    {
        public Polyline()
        {
        }

        public Polyline(IEnumerable<Point3d> points) : base(points)
        {
        }

        public int SegmentCount => Math.Max(0, Count - 1);
    }

    public enum IsoStatus
    {
        None,
        West,
        South,
        East,
        North
    }

    public enum PointContainment
    {
        Unset,
        Inside,
        Outside,
        Coincident
    }

    public enum PointFaceRelation
    {
        Unset,
        Exterior,
        Interior,
        Boundary
    }

    public enum BlendContinuity
    {
        Position = 0,
        Tangency = 1,
        Curvature = 2
    }

    public enum CurveKnotStyle
    {
        Uniform,
        Chord
    }
}
