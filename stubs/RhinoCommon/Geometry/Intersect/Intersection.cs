// Stand-in for RhinoCommon (Rhino's SDK, not served here): plane and curve intersections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        /// <summary>
        /// The line where two planes meet; false for parallel planes.
        /// </summary>
        public static bool PlanePlane(Plane planeA, Plane planeB, out Line intersectionLine)
        {
            intersectionLine = default;
            Vector3d direction = Vector3d.CrossProduct(planeA.Normal, planeB.Normal);
            double d2 = direction * direction;
            if (d2 < 1e-20)
                return false;
            double da = planeA.Normal * (Vector3d)planeA.Origin, db = planeB.Normal * (Vector3d)planeB.Origin;
            // The point on both planes nearest the world origin.
            Vector3d p = (Vector3d.CrossProduct(planeB.Normal, direction) * da + Vector3d.CrossProduct(direction, planeA.Normal) * db) / d2;
            direction.Unitize();
            var start = (Point3d)p;
            intersectionLine = new Line(start, start + direction);
            return true;
        }

        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance) => throw new NotImplementedException();
    }

    public class IntersectionEvent
    {
        public bool IsPoint { get; internal set; }
        public bool IsOverlap => !IsPoint;
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public Interval OverlapA { get; internal set; }
        public Interval OverlapB { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(List<IntersectionEvent> events)
        {
            this.events = events;
        }

        public int Count => events.Count;

        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
