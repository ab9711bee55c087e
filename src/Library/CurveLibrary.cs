using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace FentaRix.Library
{
    /// <summary>
    /// CurveLibrary is a utility class that provides methods for curve classification, construction, evaluation, filtering, and analysis.
    /// It includes functionality for classifying curves into different types (e.g., lines, polycurves, arcs, circles, freeforms), creating lines from linear equations,
    /// determining curve lengths, and more.
    /// This library is part of the FentaRix project and is designed to be used within Rhino/Grasshopper for geometric analysis and manipulation of curves.
    /// The methods within CurveLibrary are static and can be called directly without instantiating the class.
    /// </summary>
    public static class CurveLibrary
    {
        /// <summary>
        /// Type of curve entity
        /// </summary>
        public enum CurveType
        {
            /// <summary>Straight line</summary>
            Line,
            /// <summary>Polyline or piecewise curve</summary>
            PolyCurve,
            /// <summary>Arc</summary>
            Arc,
            /// <summary>Circle</summary>
            Circle,
            /// <summary>Freeform curve (NURBS)</summary>
            Freeform
        }

        // Constants (non-magic numbers)
        private const double DeduplicationTolerance = 1e-9;
        /// <summary>
        /// Vectors, ranges and hull edges shorter than this count as zero.
        /// </summary>
        private const double VectorZeroTolerance = 1e-10;
        /// <summary>
        /// Slack in degrees added to the angle tolerance in direction matching.
        /// </summary>
        private const double AngleComparisonTolerance = 1e-9;
        /// <summary>
        /// Plane-fit tolerance for the minimum rectangle, and the floor on sample spacing in
        /// polyline sampling.
        /// </summary>
        private const double PlaneFitTolerance = 1e-3;
        /// <summary>
        /// Segments of tolerance times this value or less are dropped in flattening and splitting.
        /// The value also scales the grid cell size.
        /// </summary>
        private const double MinSegmentLengthMultiplier = 10.0;
        /// <summary>
        /// Caps both the division count for surface mapping and the fallback sample count.
        /// </summary>
        private const int MaxSamplePoints = 100000;
        /// <summary>
        /// The floor on fallback samples, and the sample count for arc deviation checks.
        /// </summary>
        private const int MinSamplePoints = 10;
        /// <summary>
        /// The length below which arc fitting treats a curve or a candidate piece as empty.
        /// </summary>
        private const double LengthEpsilon = 2.3283064365386963e-10;
        #region Curve Classification Methods

        /// <summary>
        /// Classify a single curve and add it to the appropriate list
        /// 
        /// This method handles all curve types including the special PolyCurve type.
        /// 
        /// Classification order:
        /// 1. First check if it's a polyline (multi-segment) using IsPolyCurve()
        /// 2. Then classify by type: Circle, Arc, Line, or Freeform
        /// 
        /// Why check polylines first?
        /// A polyline can appear as Line type if it only has 2 points, but it's actually
        /// composed of multiple segments. By checking polylines first, we catch all
        /// multi-segment curves regardless of their apparent type.
        /// </summary>
        public static string ClassifyCurve(Curve curve,
            List<Curve> lines, List<Curve> polyCurves, List<Curve> arcs, List<Curve> circles, List<Curve> freeforms,
            double tolerance)
        {
            // IMPORTANT: Check for polyline first (multi-segment)
            if (IsPolyCurve(curve, tolerance))
            {
                // Each call adds the curve to exactly one list and returns that list's name, which
                // matches the CurveType names.
                polyCurves.Add(curve);
                return "PolyCurve";
            }

            // Then check other types
            return ClassifySingleCurve(curve, lines, arcs, circles, freeforms, tolerance);
        }

        /// <summary>
        /// Check if curve is a polyline (contains multiple segments)
        /// 
        /// Three ways to identify a polyline:
        /// 1. Explicit PolyCurve class (SegmentCount > 1)
        /// 2. Curve that can be tessellated into multiple non-collinear points
        /// 3. Multiple segments with gaps between them
        /// 
        /// A curve is either a polyline OR a line, never both.
        /// This is enforced by checking polylines first in ClassifyCurve().
        /// </summary>
        public static bool IsPolyCurve(Curve curve, double tolerance)
        {
            // Null or invalid curves are never polycurves. Any PolyCurve with more than one
            // segment counts, even when its segments are collinear.
            if (curve == null || !curve.IsValid)
                return false;

            // Determine if geometry qualifies as a polyline via PolyCurve class or vertex scan
            if (curve is PolyCurve pc && pc.SegmentCount > 1)
                return true;

            // Check if it can be tessellated into multiple non-collinear points
            if (curve.TryGetPolyline(out Polyline polyline))
            {
                // Only polylines with a bend count here. A straight polyline falls through and can
                // later classify as Line.
                if (polyline.Count > 2 && !ArePointsCollinear(polyline, tolerance))
                    return true;
            }

            // Check for multiple segments with gaps between them
            Curve[] segments = curve.DuplicateSegments();
            // A gap larger than tolerance between consecutive segments counts; segments that meet
            // end to start do not trigger this test.
            if (segments != null && segments.Length > 1)
            {
                // finally runs even on the early return, so the duplicated segments are always
                // disposed.
                try
                {
                    for (int j = 0; j < segments.Length - 1; j++)
                    {
                        if (segments[j] != null && segments[j + 1] != null)
                        {
                            Point3d segEnd = segments[j].PointAtEnd;
                            Point3d nextStart = segments[j + 1].PointAtStart;
                            if (segEnd.DistanceTo(nextStart) > tolerance)
                                return true; // Multiple segments with gaps - it's a polyline
                        }
                    }
                }
                finally
                {
                    // Clean up duplicated segment curves
                    foreach (var seg in segments)
                        seg?.Dispose();
                }
            }

            return false;
        }

        /// <summary>
        /// Check if all points in a polyline are collinear (lie on the same line)
        /// 
        /// Why this is useful:
        /// A polyline with 3+ points might still be a straight line if all points
        /// are collinear. This prevents misclassifying simple lines as polylines.
        /// 
        /// Algorithm:
        /// 1. Find the point furthest from the first point
        /// 2. Create a line from the first point to that extreme point
        /// 3. Check if all other points are within tolerance of that line
        /// </summary>
        public static bool ArePointsCollinear(Polyline points, double tolerance)
        {
            // Fewer than three points count as collinear.
            if (points == null || points.Count < 3)
                return true;

            // Find the point furthest from the first point (extreme point)
            int extremeIndex = 1;
            // The point farthest from points[0] gives the longest reference direction.
            double maxDistance = points[0].DistanceTo(points[1]);
            for (int i = 2; i < points.Count; i++)
            {
                double dist = points[0].DistanceTo(points[i]);
                if (dist > maxDistance)
                {
                    maxDistance = dist;
                    extremeIndex = i;
                }
            }

            // If every point lies within tolerance of the first point, the set counts as
            // collinear.
            if (maxDistance < tolerance)
                return true; // All points are essentially the same

            // Create line from points[0] through the most distant point
            Line referenceLine = new Line(points[0], points[extremeIndex]);

            // Check if all other points are within tolerance of this line
            for (int i = 1; i < points.Count; i++)
            {
                // The extreme point lies on the reference line by construction.
                if (i == extremeIndex) continue;
                // The distance is measured to the segment from points[0] to the extreme point
                // (finite = true).
                if (referenceLine.DistanceTo(points[i], true) > tolerance)
                    return false; // Found a point that's off the line
            }

            return true;
        }

        /// <summary>
        /// Classify single curve (non-polyline) by type
        /// Checks: Circle → Arc → Line → Freeform
        /// </summary>
        public static string ClassifySingleCurve(Curve curve,
            List<Curve> lines, List<Curve> arcs, List<Curve> circles, List<Curve> freeforms,
            double tolerance)
        {
            // Circle is tested before arc because IsArc also accepts full circles. Both tests use
            // the library's default tolerance, not the tolerance argument. The curve must not be
            // null here.
            if (curve.IsCircle())
            {
                circles.Add(curve);
                return "Circle";
            }
            if (curve.IsArc())
            {
                arcs.Add(curve);
                return "Arc";
            }
            // Only non-circular, non-arc curves reach the line test, which uses the tolerance
            // argument.
            if (IsLine(curve, tolerance))
            {
                lines.Add(curve);
                return "Line";
            }

            // Otherwise it's a freeform curve
            freeforms.Add(curve);
            return "Freeform";
        }

        /// <summary>
        /// Check if curve is a true line (even if stored as PolyCurve)
        /// 
        /// Checks performed:
        /// 1. Check if it's already a LineCurve (fastest)
        /// 2. For NURBS curves, check if control points are collinear
        /// 3. Otherwise check if arc length equals chord length AND midpoint is on the line
        /// </summary>
        public static bool IsLine(Curve curve, double tolerance)
        {
            // Already a line curve
            if (curve is LineCurve)
                return true;

            // Special case for NURBS: check if control points are collinear
            if (curve is NurbsCurve nc)
                return IsNurbsCurveLinear(nc, tolerance);

            // Check if it's a PolyCurve that's actually a straight line
            Point3d start = curve.PointAtStart;
            // NURBS curves have already returned above on their control points alone, so only
            // other curve types reach the length checks.
            Point3d end = curve.PointAtEnd;

            // If points are too close, not a valid line
            if (start.DistanceTo(end) < tolerance)
                return false;

            // Calculate actual arc length vs chord length
            double arcLength = curve.GetLength();
            // Ends within tolerance already returned false, so closed curves are never lines. A
            // straight curve has equal length and chord: 10 over a chord of 10 passes, while 10.05
            // over 10 fails at tolerance 0.01.
            double chordLength = start.DistanceTo(end);

            // Arc length should equal chord length for a straight line
            if (Math.Abs(arcLength - chordLength) > tolerance)
                return false;

            // Check if midpoint lies on the line between start and end
            Point3d middle = curve.PointAt(curve.Domain.Mid);
            // The middle point comes from the parameter midpoint, and its distance is measured to
            // the segment between the ends.
            Line chordLine = new Line(start, end);

            if (chordLine.DistanceTo(middle, true) > tolerance)
                return false;

            return true;
        }

        /// <summary>
        /// Check if NURBS curve is actually linear by examining control point collinearity
        /// </summary>
        public static bool IsNurbsCurveLinear(NurbsCurve nurbsCurve, double tolerance)
        {
            if (nurbsCurve == null) return false;

            // Fewer than two control points give false. Exactly two give true with no further
            // check.
            int count = nurbsCurve.Points.Count;
            if (count < 2) return false;
            if (count == 2) return true; // Two control points = straight line by definition

            // Extract control points
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i < count; i++)
            {
                points.Add(nurbsCurve.Points[i].Location);
            }

            // If the ends coincide, the second control point serves as the other end of the
            // reference line. If that also coincides with the first, the result is false.
            Point3d first = points[0];
            Point3d last = points[points.Count - 1];

            // First and last points must be distinct
            if (first.DistanceTo(last) < tolerance)
            {
                if (points.Count > 2)
                {
                    last = points[1];
                    if (first.DistanceTo(last) < tolerance)
                        return false;
                }
                else
                    return false;
            }

            // Check if all control points are collinear with first and last
            Line idealLine = new Line(first, last);
            // Collinear control points put the curve on that line, since a NURBS curve stays
            // inside the convex hull of its control points.
            foreach (var point in points)
            {
                if (idealLine.DistanceTo(point, true) > tolerance)
                    return false;
            }

            return true;
        }

        #endregion

        #region Curve Construction Methods

        /// <summary>
        /// Create line from linear equation: y = slope * x + intercept
        /// 
        /// Takes slope and intercept to define a line, then constructs from x parameters.
        /// 
        /// Parameters:
        /// - slope: Slope of the line
        /// - intercept: Y-intercept of the line
        /// - xStart, xEnd: X parameters that define the line extent
        /// 
        /// Returns: Line construct with start/end points derived from equation
        /// </summary>
        public static Line CreateLineFromEquation(double slope, double intercept, double xStart, double xEnd)
        {
            // Calculate y values from linear equation y = mx + c
            double yStart = slope * xStart + intercept;
            // Slope 2, intercept 1 and x from 0 to 3 give (0,1,0) to (3,7,0). xStart > xEnd is
            // kept as given, so the line then runs toward decreasing x.
            double yEnd = slope * xEnd + intercept;

            // Create 3D points at z=0 plane (lying flat on horizontal plane)
            Point3d startPoint = new Point3d(xStart, yStart, 0);
            Point3d endPoint = new Point3d(xEnd, yEnd, 0);

            return new Line(startPoint, endPoint);
        }

        /// <summary>
        /// Create line from linear equation using interval domain
        /// Simplified wrapper that uses Interval to pass min/max parameters
        /// </summary>
        public static Line CreateLineFromEquation(double slope, double intercept, Interval xInterval)
        {
            // Ordering makes the line always run toward increasing x, so a reversed interval gives
            // the same line.
            double xSmall = Math.Min(xInterval.T0, xInterval.T1);
            double xLarge = Math.Max(xInterval.T0, xInterval.T1);

            return CreateLineFromEquation(slope, intercept, xSmall, xLarge);
        }

        /// <summary>
        /// Create curve on surface from 3D points
        /// </summary>
        public static NurbsCurve CreateCurveOnSurface(Surface surface, List<Point3d> points, double tolerance, bool closed)
        {
            // Fewer than two points give null.
            if (surface == null || points == null || points.Count < 2)
                return null;

            // For a BrepFace the untrimmed surface is used, so the UVs and the resulting curve
            // ignore trims.
            Surface underlyingSurface = surface is BrepFace brepFace
                ? brepFace.UnderlyingSurface()
                : surface;

            // No tolerance is passed, so there is no distance check and every point maps to its
            // closest point on the surface.
            var uvPoints = ConvertPointsToUV(underlyingSurface, points);
            if (uvPoints == null)
                return null;

            // Closure repeats the first UV and needs more than two points. With two points the
            // curve stays open even when closed is true.
            if (closed && points.Count > 2)
            {
                // Append closing point for closed path definition.
                uvPoints.Add(uvPoints[0]);
            }

            return underlyingSurface.InterpolatedCurveOnSurfaceUV(uvPoints, tolerance);
        }

        /// <summary>
        /// Convert a collection of 3D points on a surface into corresponding UV parameter pairs.
        /// </summary>
        /// <param name="surface">The surface used for UV mapping.</param>
        /// <param name="points">The 3D points to convert.</param>
        /// <param name="tolerance">Optional distance tolerance for validation. Defaults to -1 which disables validation.</param>
        /// <returns>A list of UV points if successful; otherwise, <c>null</c>.</returns>
        public static List<Point2d> ConvertPointsToUV(Surface surface, List<Point3d> points, double tolerance = -1.0)
        {
            // All or nothing: the result has one UV per input, in input order. It is null if any
            // point is invalid, fails to project, or lies farther than a positive tolerance.
            if (surface == null || points == null || points.Count == 0)
                return null;

            var result = new List<Point2d>(points.Count);
            bool validateDistance = tolerance > 0.0;

            for (int i = 0; i < points.Count; i++)
            {
                Point3d point = points[i];
                if (!point.IsValid)
                    return null;

                if (surface.ClosestPoint(point, out double u, out double v))
                {
                    if (validateDistance)
                    {
                        Point3d mappedPoint = surface.PointAt(u, v);
                        if (point.DistanceTo(mappedPoint) > tolerance)
                            return null; // Deviation exceeds tolerance
                    }

                    result.Add(new Point2d(u, v));
                    continue;
                }

                return null; // Failed to project onto surface
            }

            return result;
        }

        /// <summary>
        /// Convert a single 3D point on a surface into UV parameter pair.
        /// </summary>
        /// <param name="surface">The surface used for UV mapping.</param>
        /// <param name="point">The 3D point to convert.</param>
        /// <param name="u">Output U parameter if successful.</param>
        /// <param name="v">Output V parameter if successful.</param>
        /// <returns><c>true</c> when conversion succeeds; otherwise <c>false</c>.</returns>
        public static bool ConvertPointToUV(Surface surface, Point3d point, out double u, out double v)
        {
            // Both outputs are 0 whenever the input is rejected before ClosestPoint runs.
            u = 0.0;
            v = 0.0;

            if (surface == null || !surface.IsValid || !point.IsValid)
                return false;

            Interval uDomain = surface.Domain(0);
            Interval vDomain = surface.Domain(1);
            if (!uDomain.IsValid || !vDomain.IsValid)
                return false;

            // Exceptions during evaluation give false instead of propagating.
            try
            {
                return surface.ClosestPoint(point, out u, out v);
            }
            catch
            {
                return false; // Surface evaluation failed
            }
        }

        #endregion

        #region Curve Filtering Methods

        /// <summary>
        /// Result structure for curve length filtering operations
        /// </summary>
        public class CurveFilterResult
        {
            /// <summary>
            /// Each curve list has an index list at matching positions, and the indices refer to
            /// the input list. Every input index lands in exactly one of the two index lists.
            /// </summary>
            public List<Curve> CurvesInRange { get; set; }
            public List<int> IndicesInRange { get; set; }
            public List<Curve> CurvesOutOfRange { get; set; }
            public List<int> IndicesOutOfRange { get; set; }

            public CurveFilterResult()
            {
                CurvesInRange = new List<Curve>();
                IndicesInRange = new List<int>();
                CurvesOutOfRange = new List<Curve>();
                IndicesOutOfRange = new List<int>();
            }
        }

        /// <summary>
        /// Filter curves by their length against a specified length range.
        /// Invalid curves and curves whose length cannot be measured are reported as out of range.
        /// Single pass over the input: O(n) for n curves.
        /// </summary>
        public static CurveFilterResult FilterCurvesByLength(List<Curve> curves, Interval lengthRange)
        {
            CurveFilterResult result = new CurveFilterResult();

            if (curves == null || curves.Count == 0)
                return result;

            // Pre-allocate capacity to minimize list reallocation
            // Estimate conservative capacity based on typical use case (roughly 50% in range)
            int estimatedCapacity = curves.Count / 2;
            // Half the input count is only a starting capacity, and the lists still grow past it;
            // 7 curves start at 3.
            result.CurvesInRange.Capacity = estimatedCapacity;
            result.IndicesInRange.Capacity = estimatedCapacity;
            result.CurvesOutOfRange.Capacity = estimatedCapacity;
            result.IndicesOutOfRange.Capacity = estimatedCapacity;

            // Single pass through curves
            for (int i = 0; i < curves.Count; i++)
            {
                Curve curve = curves[i];

                // Validate curve
                if (curve == null || !curve.IsValid)
                {
                    // Null and invalid curves are stored as they are, so CurvesOutOfRange may
                    // contain null.
                    result.CurvesOutOfRange.Add(curve);
                    result.IndicesOutOfRange.Add(i);
                    continue;
                }

                try
                {
                    double length = curve.GetLength();

                    // Both ends of the range count as inside.
                    if (lengthRange.IncludesParameter(length))
                    {
                        result.CurvesInRange.Add(curve);
                        result.IndicesInRange.Add(i);
                    }
                    else
                    {
                        result.CurvesOutOfRange.Add(curve);
                        result.IndicesOutOfRange.Add(i);
                    }
                }
                catch
                {
                    // Fallback on measurement failure - don't crash, accumulate in out of range
                    result.CurvesOutOfRange.Add(curve);
                    result.IndicesOutOfRange.Add(i);
                }
            }

            return result;
        }

        /// <summary>
        /// Check if a curve's length falls within a specified range
        /// </summary>
        public static bool IsCurveLengthInRange(Curve curve, Interval lengthRange)
        {
            // Null and invalid curves give false. Exceptions from GetLength are not caught here.
            if (curve == null || !curve.IsValid)
                return false;

            double length = curve.GetLength();
            return lengthRange.IncludesParameter(length);
        }

        /// <summary>
        /// Get lengths of all curves in a list
        /// Single pass with GetLength() calls
        /// </summary>
        public static List<double> GetCurveLengths(List<Curve> curves)
        {
            List<double> lengths = new List<double>();

            if (curves == null)
                return lengths;

            foreach (Curve curve in curves)
            {
                if (curve != null && curve.IsValid)
                {
                    lengths.Add(curve.GetLength());
                }
                else
                {
                    // -1 cannot be a real length, so it marks null or invalid curves while the
                    // list keeps input positions.
                    lengths.Add(-1); // Indicate invalid curve
                }
            }

            return lengths;
        }

        /// <summary>
        /// Get segment count for a curve.
        /// 
        /// - Polylines report their polyline segment count
        /// - PolyCurves report their segment count; a single nested segment is flattened first
        /// - All other curves count as a single segment
        /// </summary>
        public static int GetCurveSegmentCount(Curve curve)
        {
            // Null and invalid curves give 0.
            if (curve == null || !curve.IsValid)
                return 0;

            try
            {
                // First, try to get polyline
                if (curve.TryGetPolyline(out var polyline))
                {
                    // This check comes before the PolyCurve branch, so a PolyCurve made of line
                    // segments reports its polyline segment count.
                    return polyline.SegmentCount;
                }

                // PolyCurve based segmentation
                if (curve is PolyCurve pc)
                {
                    int segmentCount = pc.SegmentCount;
                    if (segmentCount == 1)
                    {
                        // A single segment may hold nested polycurves: flatten and recount
                        using (var duplicatedCurve = pc.DuplicatePolyCurve())
                        {
                            // Flattening works on a duplicate, disposed by the using block, so the
                            // input curve is untouched.
                            duplicatedCurve.RemoveNesting();
                            return duplicatedCurve.SegmentCount;
                        }
                    }
                    return segmentCount;
                }

                // Standard curves are single-segment
                return 1;
            }
            catch
            {
                return 1; // Fallback: failures are treated as single-segment
            }
        }

        /// <summary>
        /// Filter curves by segment count.
        /// Returns tuple of (curves with matching segment count, their original indices)
        /// </summary>
        public static (List<Curve> filteredCurves, List<int> originalIndices) FilterCurvesBySegmentCount(List<Curve> curves, int targetSegmentCount)
        {
            List<Curve> filteredCurves = new List<Curve>();
            List<int> originalIndices = new List<int>();

            // A target below 1 gives empty lists.
            if (curves == null || curves.Count == 0 || targetSegmentCount < 1)
                return (filteredCurves, originalIndices);

            for (int i = 0; i < curves.Count; i++)
            {
                Curve curve = curves[i];
                if (curve != null && curve.IsValid && GetCurveSegmentCount(curve) == targetSegmentCount)
                {
                    filteredCurves.Add(curve);
                    originalIndices.Add(i);
                }
            }

            return (filteredCurves, originalIndices);
        }

        #endregion

        #region Line Direction Filtering Methods

        /// <summary>
        /// Result structure for line direction filtering
        /// </summary>
        public class LineDirectionFilterResult
        {
            public List<Curve> ParallelLines { get; set; }
            public List<int> ParallelIndices { get; set; }
            public List<Curve> NonParallelLines { get; set; }
            public List<int> NonParallelIndices { get; set; }

            public LineDirectionFilterResult()
            {
                ParallelLines = new List<Curve>();
                ParallelIndices = new List<int>();
                NonParallelLines = new List<Curve>();
                NonParallelIndices = new List<int>();
            }
        }

        /// <summary>
        /// Get the unit direction vector of a linear curve.
        /// Direction is curve.PointAtEnd - curve.PointAtStart; returns Vector3d.Zero for invalid, non-linear or degenerate curves.
        /// </summary>
        public static Vector3d GetLineDirection(Curve curve)
        {
            // Invalid, non-linear and degenerate curves give Vector3d.Zero, which callers test
            // for.
            if (curve == null || !curve.IsValid || !curve.IsLinear())
                return Vector3d.Zero;

            // Vector subtraction gives the direction vector
            Point3d startPoint = curve.PointAtStart;
            Vector3d direction = curve.PointAtEnd - startPoint;

            // Endpoints 1e-11 apart give Zero rather than a unitized noise vector.
            if (direction.Length < VectorZeroTolerance)
                return Vector3d.Zero;

            direction.Unitize();
            return direction;
        }

        /// <summary>
        /// Check if two vectors are parallel (parallel or anti-parallel).
        /// Constant-time operation
        /// </summary>
        public static bool IsDirectionMatch(Vector3d v1, Vector3d v2, double angleToleranceDegrees)
        {
            // Handle zero-length reference vectors
            if (v1 == Vector3d.Zero || v2 == Vector3d.Zero)
                return false;

            // Compute angle between vectors
            double angleDirect = Vector3d.VectorAngle(v1, v2);
            // Only exact Zero vectors are rejected above. VectorAngle returns radians in 0..π, and
            // the reversed angle is π minus the direct one, so 179° reads as 1°.
            double angleReverse = Vector3d.VectorAngle(v1, -v2);

            // Check if either direct or reverse angle is within tolerance (handles parallel and anti-parallel)
            double minAngle = Math.Min(angleDirect, angleReverse);
            double minAngleDegrees = minAngle * 180.0 / Math.PI; // Convert to degrees
            // The small slack keeps an angle exactly at the tolerance from failing on rounding. A
            // 2° tolerance accepts both 2° and 178°.
            return minAngleDegrees <= angleToleranceDegrees + AngleComparisonTolerance;
        }

        /// <summary>
        /// Filter linear curves by direction matching.
        /// Separates parallel curves from non-parallel curves in a single pass.
        /// 
        /// Algorithm uses early filtering: First check if curve is linear (cheap).
        /// Only compute direction if curve is linear and valid.
        /// </summary>
        public static LineDirectionFilterResult FilterLinesByDirection(
            List<Curve> curves,
            Vector3d referenceDirection,
            double angleToleranceDegrees,
            bool includeNonParallel = false)
        {
            LineDirectionFilterResult result = new LineDirectionFilterResult();

            // A zero reference direction gives an empty result.
            if (curves == null || curves.Count == 0 || referenceDirection == Vector3d.Zero)
                return result;

            // Single pass through all curves
            for (int i = 0; i < curves.Count; i++)
            {
                Curve curve = curves[i];

                // Phase 1: Filter non-linear or invalid curves (early exit)
                if (curve == null || !curve.IsValid || !curve.IsLinear())
                {
                    // With includeNonParallel false, non-linear and degenerate curves are dropped
                    // without trace. With true, they go to the NonParallel lists, nulls included.
                    if (includeNonParallel)
                    {
                        result.NonParallelLines.Add(curve);
                        result.NonParallelIndices.Add(i);
                    }
                    continue;
                }

                // Phase 2: Compute direction
                Vector3d curveDirection = GetLineDirection(curve);

                // Skip if direction computation failed
                if (curveDirection == Vector3d.Zero)
                {
                    if (includeNonParallel)
                    {
                        result.NonParallelLines.Add(curve);
                        result.NonParallelIndices.Add(i);
                    }
                    continue;
                }

                // Phase 3: Check direction match
                bool isParallel = IsDirectionMatch(referenceDirection, curveDirection, angleToleranceDegrees);

                if (isParallel)
                {
                    result.ParallelLines.Add(curve);
                    result.ParallelIndices.Add(i);
                }
                else if (includeNonParallel)
                {
                    result.NonParallelLines.Add(curve);
                    result.NonParallelIndices.Add(i);
                }
            }

            return result;
        }

        #endregion

        #region Arc Fitting Methods

        /// <summary>
        /// Result of arc fitting operation
        /// </summary>
        public class ArcFitResult
        {
            public List<Arc> Arcs { get; set; }
            public List<double> Radii { get; set; }
            public List<Point3d> Centers { get; set; }

            public ArcFitResult()
            {
                Arcs = new List<Arc>();
                Radii = new List<double>();
                Centers = new List<Point3d>();
            }
        }

        /// <summary>
        /// Fit a curve into circular arcs using an adaptive approach.
        /// 
        /// This algorithm progressively approximates the curve by:
        /// 1. Starting with maximum segment length ~5% of curve length (adaptive)
        /// 2. Attempting to fit arc to current solution curve segment
        /// 3. If error exceeds tolerance, halving the segment length and retrying
        /// 4. If successful, extending solution curve by that segment length
        /// 5. Repeating until the whole curve is covered
        /// </summary>
        public static ArcFitResult FitCurveToArcs(Curve curve, double tolerance)
        {
            ArcFitResult result = new ArcFitResult();

            if (curve == null || !curve.IsValid)
                return result;

            // A non-positive tolerance is replaced by 0.01.
            if (tolerance <= 0)
                tolerance = 0.01;

            double totalLen = curve.GetLength();
            // A curve of length LengthEpsilon or less gives an empty result.
            if (totalLen <= LengthEpsilon) return result;

            // Example: length 100 and tolerance 0.01 start at 5 and stop halving below 0.2, so
            // each step tries 5, 2.5, 1.25, 0.625 and 0.3125.
            double coveredLength = 0.0;
            double startSegmentLength = totalLen * 0.05;
            double minSegmentLength = Math.Max(totalLen * 0.002, tolerance);
            int iter = 0;

            // The loop ends when coverage is within LengthEpsilon of the end, or after 10000
            // steps.
            while (coveredLength < totalLen - LengthEpsilon && iter++ < 10000)
            {
                // LengthParameter maps arc length from the start to a curve parameter. A failure
                // here ends fitting with the arcs found so far.
                if (!curve.LengthParameter(coveredLength, out double tSegmentStart))
                    break;

                double segmentLength = startSegmentLength;
                Arc bestArc = Arc.Unset;
                double bestSegmentLen = 0;

                while (segmentLength >= minSegmentLength)
                {
                    // Clamped at the curve end. bestSegmentLen uses this clamped value, so the
                    // last arc can be shorter than segmentLength.
                    double segmentEndLength = Math.Min(coveredLength + segmentLength, totalLen);
                    if (!curve.LengthParameter(segmentEndLength, out double tSegmentEnd))
                        break;

                    // Trim returns a new curve, which the finally block disposes. Every early
                    // continue halves segmentLength exactly once.
                    Curve candidate = curve.Trim(tSegmentStart, tSegmentEnd);
                    if (candidate == null)
                    {
                        segmentLength *= 0.5;
                        continue;
                    }

                    try
                    {
                        if (candidate.GetLength() < LengthEpsilon)
                        {
                            segmentLength *= 0.5;
                            continue;
                        }

                        // 1. Try exact recognition
                        if (candidate.TryGetArc(out Arc exactArc))
                        {
                            // An exact arc is accepted without deviation sampling.
                            bestArc = exactArc;
                            bestSegmentLen = segmentEndLength - coveredLength;
                            break;
                        }

                        // 2. 3-point arc fitting
                        var domain = candidate.Domain;
                        Point3d sp = candidate.PointAtStart;
                        // The middle point is taken at the parameter midpoint, not the length
                        // midpoint.
                        Point3d mp = candidate.PointAt((domain.T0 + domain.T1) * 0.5);
                        Point3d ep = candidate.PointAtEnd;

                        Arc threePointArc;
                        try
                        {
                            threePointArc = new Arc(sp, mp, ep);
                        }
                        catch
                        {
                            // Collinear or numerical issues
                            segmentLength *= 0.5;
                            continue;
                        }

                        if (!threePointArc.IsValid)
                        {
                            segmentLength *= 0.5;
                            continue;
                        }

                        // Verify deviation using actual tolerance
                        if (IsArcFitWithinTolerance(candidate, threePointArc, tolerance, MinSamplePoints))
                        {
                            // Reached only when all 11 parameter samples lie within tolerance of
                            // the arc: MinSamplePoints is 10, and both ends are included.
                            bestArc = threePointArc;
                            bestSegmentLen = segmentEndLength - coveredLength;
                            break;
                        }
                    }
                    finally
                    {
                        candidate?.Dispose();
                    }

                    // Runs only after a failed deviation check; the other failure paths halve
                    // before their continue.
                    segmentLength *= 0.5; // Shrink step
                }

                // When no length fits, coverage skips ahead by the minimum step and that stretch
                // gets no arc. The arcs therefore need not cover the curve without gaps.
                if (!bestArc.IsValid)
                {
                    // Extreme fallback. Advance by minimum step to prevent infinite loops
                    coveredLength += Math.Max(minSegmentLength, tolerance);
                }
                else
                {
                    // Arcs, Radii and Centers grow together and stay index-aligned.
                    result.Arcs.Add(bestArc);
                    result.Radii.Add(bestArc.Radius);
                    result.Centers.Add(bestArc.Center);

                    // segmentLength still holds the accepted length here. It exceeds
                    // startSegmentLength/1.2 only when the first try fit, so the start grows by
                    // 20% (5, 6, 7.2) only after first-try fits and never shrinks.
                    coveredLength = Math.Min(totalLen, coveredLength + bestSegmentLen);

                    // Expand the start segment length for next step after successful fit
                    startSegmentLength = Math.Max(startSegmentLength, segmentLength * 1.2);
                }
            }

            return result;
        }

        /// <summary>
        /// Verify that an arc fitting result stays within the maximum deviation tolerance.
        /// </summary>
        public static bool IsArcFitWithinTolerance(Curve curve, Arc arc, double tolerance, int samples = 10)
        {
            if (curve == null || !arc.IsValid) return false;

            // samples is clamped to 3..100. The loop is inclusive, so it checks samples + 1 points
            // including both ends; 10 gives 11.
            samples = Math.Max(3, Math.Min(samples, 100));
            var circCurve = new ArcCurve(arc);
            double tolSq = tolerance * tolerance;

            for (int i = 0; i <= samples; i++)
            {
                // Samples are spread evenly in parameter, not in arc length.
                double t = curve.Domain.ParameterAt((double)i / samples);
                Point3d pt = curve.PointAt(t);

                // A single failed closest-point query fails the whole fit.
                if (!circCurve.ClosestPoint(pt, out double arcT)) return false;
                Point3d arcPt = circCurve.PointAt(arcT);

                // Squared distances compared with tolSq give the same result as plain distances,
                // without a square root.
                double distSq = (pt.X - arcPt.X) * (pt.X - arcPt.X) + (pt.Y - arcPt.Y) * (pt.Y - arcPt.Y) + (pt.Z - arcPt.Z) * (pt.Z - arcPt.Z);
                if (distSq > tolSq) return false;
            }

            return true;
        }

        #endregion

        #region Closed Region Identification Methods

        /// <summary>
        /// Result structure containing all identified closed regions
        /// Sorted by area: max surface/outline first, then others
        /// </summary>
        public class ClosedRegionResult
        {
            /// <summary>Outline of the maximum surface</summary>
            public Curve MaxOutline { get; set; }

            /// <summary>Outlines of other surfaces, sorted by decreasing area</summary>
            public List<Curve> OtherOutlines { get; set; }

            /// <summary>Maximum area closed surface (Brep)</summary>
            public Brep MaxSurface { get; set; }

            /// <summary>Other closed surfaces (Breps), sorted by decreasing area</summary>
            public List<Brep> OtherSurfaces { get; set; }

            /// <summary>Count of other surfaces found</summary>
            public int OtherCount { get; set; }

            /// <summary>
            /// MaxOutline and MaxSurface stay null when no region is found; the lists start empty.
            /// </summary>
            public ClosedRegionResult()
            {
                OtherOutlines = new List<Curve>();
                OtherSurfaces = new List<Brep>();
            }
        }

        /// <summary>
        /// Identify all closed planar regions from input curves with half-edge cycle tracing.
        /// 
        /// Algorithm overview:
        /// 1. Flatten & split: Discretize input curves to line segments, split them at mutual intersections
        /// 2. Node mapping: Build quantization map to snap nearly identical endpoints together
        /// 3. Half-edge construction: Model each segment as two directed half-edges (forward/reverse)
        /// 4. Outgoing sorting: Sort half-edges at each node by polar angle
        /// 5. Turn tracing: At each node, continue with the next outgoing half-edge after the reverse of the incoming one
        /// 6. Cycle construction: Trace until returning to start, join edge curves into closed PolyCurve
        /// 7. Planarity validation: Reject loops that are not closed and planar
        /// 8. Area sorting: Return results in decreasing order of area
        /// </summary>
        public static ClosedRegionResult IdentifyClosedRegions(List<Curve> curves, double tolerance)
        {
            ClosedRegionResult result = new ClosedRegionResult();

            if (curves == null || curves.Count == 0)
                return result;

            // Step 1: Validate and prepare curves
            List<Curve> validCurves = new List<Curve>();
            // The plane comes from the first valid planar curve, or WorldXY if there is none. It
            // only affects node snapping and angles during loop tracing, not the split grid.
            Plane basePlane = Plane.WorldXY;
            bool hasPlane = false;

            foreach (Curve curve in curves)
            {
                if (curve != null && curve.IsValid)
                {
                    validCurves.Add(curve);

                    // Try to get a plane from any planar curve for analysis
                    if (!hasPlane && curve.TryGetPlane(out Plane p))
                    {
                        basePlane = p;
                        hasPlane = true;
                    }
                }
            }

            if (validCurves.Count == 0)
                return result;

            // Step 2: Flatten curves to line segments and split at intersections
            List<Curve> flattenedSegments = FlattenToLineSegments(validCurves, tolerance);
            // Splitting runs on the flattened segments, so that loop tracing sees straight pieces
            // meeting only at their ends.
            List<Curve> splitSegments = SplitCurvesByIntersections(flattenedSegments, tolerance);

            if (splitSegments.Count == 0)
                return result;

            // Step 3: Build planar closed loops by half-edge traversal
            List<Curve> candidateOutlines = BuildFaceLoopsByLeftTurn(splitSegments, basePlane, tolerance);
            if (candidateOutlines.Count == 0)
                return result;

            // Step 4: Convert each closed loop into a surface (Brep) and compute area
            var surfaceAreaPairs = new List<(Brep srf, double area)>();
            foreach (Curve loop in candidateOutlines)
            {
                if (loop == null || !loop.IsValid)
                    continue;

                Brep[] planarSrfs = null;
                try
                {
                    planarSrfs = Brep.CreatePlanarBreps(loop, tolerance);
                }
                catch
                {
                    continue;
                }

                if (planarSrfs == null || planarSrfs.Length == 0)
                    continue;

                foreach (var srf in planarSrfs)
                {
                    if (srf == null || !srf.IsValid)
                        continue;

                    // Only single-face results are kept. A loop that yields several faces
                    // contributes nothing.
                    if (srf.Faces == null || srf.Faces.Count != 1)
                        continue;

                    try
                    {
                        var amp = AreaMassProperties.Compute(srf);
                        // Faces of zero area are dropped.
                        if (amp != null && amp.Area > 0.0)
                        {
                            surfaceAreaPairs.Add((srf, amp.Area));
                        }
                    }
                    catch
                    {
                        // Ignore faces that fail area computation
                        continue;
                    }
                }
            }

            if (surfaceAreaPairs.Count == 0)
                return result;

            // Sort by decreasing area: max first
            surfaceAreaPairs.Sort((a, b) => b.area.CompareTo(a.area));

            // First one is max surface
            Brep maxSurface = surfaceAreaPairs[0].srf;
            // Equal areas come out in no fixed order, because List.Sort is not stable.
            result.MaxSurface = maxSurface;

            // Extract max outline by joining boundary edge curves
            var maxBoundaryCurves = maxSurface.DuplicateEdgeCurves(true);
            // Only the first joined curve is kept. If joining yields nothing, MaxOutline stays
            // null while MaxSurface is set.
            Curve[] maxJoined = Curve.JoinCurves(maxBoundaryCurves);
            if (maxJoined != null && maxJoined.Length > 0)
            {
                result.MaxOutline = maxJoined[0];
            }

            // Build other surfaces, already in descending area order
            for (int i = 1; i < surfaceAreaPairs.Count; i++)
            {
                Brep srf = surfaceAreaPairs[i].srf;

                var boundaryCurves = srf.DuplicateEdgeCurves(true);
                Curve[] joined = Curve.JoinCurves(boundaryCurves);
                if (joined != null && joined.Length > 0)
                {
                    // A surface whose edges fail to join adds no outline. OtherOutlines can
                    // therefore be shorter than OtherSurfaces, and positions match only when every
                    // join succeeds.
                    result.OtherOutlines.Add(joined[0]);
                }

                result.OtherSurfaces.Add(srf);
            }

            result.OtherCount = result.OtherSurfaces.Count;

            return result;
        }

        #endregion

        #region Closed Region Helper Methods - Step 1: Flatten to Line Segments

        /// <summary>
        /// Flatten all curves to line segments to enable line-line intersection
        /// </summary>
        public static List<Curve> FlattenToLineSegments(List<Curve> curves, double tolerance)
        {
            if (curves == null || curves.Count == 0)
                return new List<Curve>();

            var result = new List<Curve>(curves.Count);

            // 10×tolerance, the same threshold the splitting step uses.
            double minSegmentLength = tolerance * MinSegmentLengthMultiplier;

            foreach (Curve curve in curves)
            {
                if (curve == null || !curve.IsValid)
                    continue;

                try
                {
                    // Fast path 1: Linear curves become a single line segment
                    if (curve.IsLinear(tolerance))
                    {
                        // A linear curve becomes its chord, so the interior vertices of a straight
                        // polyline are dropped.
                        var lineCurve = new LineCurve(curve.PointAtStart, curve.PointAtEnd);
                        if (lineCurve != null && lineCurve.GetLength() > minSegmentLength)
                        {
                            result.Add(lineCurve);
                        }
                        continue;
                    }

                    // Path 2: Polylines, and other curves tessellated to a polyline, are split into their segments
                    if (ConvertCurveToPolyline(curve, tolerance) is Polyline polyline && polyline.Count >= 2)
                    {
                        // Each polyline edge becomes its own LineCurve. Edges of minSegmentLength
                        // or less are dropped.
                        for (int j = 0; j < polyline.Count - 1; j++)
                        {
                            var line = new Line(polyline[j], polyline[j + 1]);
                            if (line.Length > minSegmentLength)
                            {
                                result.Add(new LineCurve(line));
                            }
                        }
                        continue;
                    }

                    // Fallback 3: Include curve as is (edge cases that give no polyline)
                    if (curve.GetLength() > minSegmentLength)
                    {
                        // A curve kept here stays curved and goes to the intersection step
                        // unflattened.
                        result.Add(curve);
                    }
                }
                catch
                {
                    // Skip problematic curves to ensure algorithm continues
                    continue;
                }
            }

            return result;
        }

        #endregion

        #region Closed Region Helper Methods - Step 2: Split at Intersections

        /// <summary>
        /// Split curves at all their mutual intersection points
        /// </summary>
        public static List<Curve> SplitCurvesByIntersections(List<Curve> curves, double tolerance)
        {
            if (curves == null || curves.Count == 0)
                return new List<Curve>();

            int n = curves.Count;
            BoundingBox[] bboxes = new BoundingBox[n];
            BoundingBox unionBox = BoundingBox.Empty;

            // Bounding box calculated once per curve
            for (int i = 0; i < n; i++)
            {
                // Accurate boxes are computed once and reused for both the grid and the pair test.
                bboxes[i] = curves[i].GetBoundingBox(true);
                unionBox.Union(bboxes[i]);
            }

            // The grid uses world X and Y only. Z never separates curves, so curves stacked in Z
            // share cells and are still intersected.
            double sizeX = unionBox.Max.X - unionBox.Min.X;
            double sizeY = unionBox.Max.Y - unionBox.Min.Y;
            // The cell size is at least 50 times the tolerance; otherwise it is the larger extent
            // divided by max(10, √n). Tolerance 0.01, extent 100 and 400 curves give max(0.5, 100
            // / 20) = 5.
            double maxDim = Math.Max(sizeX, sizeY);

            // Adaptive cell size: balance between grid coverage and collision detection depth
            double cellSize = Math.Max(tolerance * MinSegmentLengthMultiplier * 5, maxDim / Math.Max(MinSegmentLengthMultiplier, Math.Sqrt(n)));

            // Spatial hash grid: only curves sharing a cell are tested against each other
            var grid = new Dictionary<Tuple<int, int>, List<int>>();

            for (int i = 0; i < n; i++)
            {
                var bb = bboxes[i];
                // Cell indices are offsets from the union box minimum, so they start at 0. A curve
                // is added to every cell its box overlaps.
                int minCellX = (int)Math.Floor((bb.Min.X - unionBox.Min.X) / cellSize);
                int minCellY = (int)Math.Floor((bb.Min.Y - unionBox.Min.Y) / cellSize);
                int maxCellX = (int)Math.Floor((bb.Max.X - unionBox.Min.X) / cellSize);
                int maxCellY = (int)Math.Floor((bb.Max.Y - unionBox.Min.Y) / cellSize);

                for (int cx = minCellX; cx <= maxCellX; cx++)
                {
                    for (int cy = minCellY; cy <= maxCellY; cy++)
                    {
                        var cellKey = new Tuple<int, int>(cx, cy);
                        if (!grid.ContainsKey(cellKey))
                            grid[cellKey] = new List<int>();
                        grid[cellKey].Add(i);
                    }
                }
            }

            // Unique curve pairs, encoded as (min << 32) | max
            var allPairs = new HashSet<long>();

            foreach (var cell in grid)
            {
                var indices = cell.Value;
                int count = indices.Count;

                for (int k = 0; k < count; k++)
                {
                    int idxA = indices[k];
                    for (int l = k + 1; l < count; l++)
                    {
                        int idxB = indices[l];
                        // Avoid self-intersection
                        if (idxA != idxB)
                        {
                            // Order normalization
                            int minIdx = Math.Min(idxA, idxB);
                            int maxIdx = Math.Max(idxA, idxB);
                            // The smaller index goes in the high 32 bits and the larger in the low
                            // 32 bits. The larger is cast to uint so it cannot spread a sign bit.
                            // (3, 7) becomes 3·2^32 + 7, and the HashSet drops the repeats from
                            // curves that share several cells.
                            long encodedPair = ((long)minIdx << 32) | (uint)maxIdx;
                            allPairs.Add(encodedPair);
                        }
                    }
                }
            }

            // Track intersection parameters for each curve, starting with the domain ends
            List<List<double>> splitParams = new List<List<double>>(n);
            for (int i = 0; i < n; i++)
            {
                splitParams.Add(new List<double>());
                // Every list starts with both domain ends. Deduplication then merges any
                // intersection that falls at an end into that end.
                splitParams[i].Add(curves[i].Domain.T0);
                splitParams[i].Add(curves[i].Domain.T1);
            }

            // Find intersections only for curves sharing a grid cell
            foreach (long encodedPair in allPairs)
            {
                // Bitwise decoding
                int i = (int)(encodedPair >> 32);
                // Masking the low 32 bits recovers the larger index, so the decoded pair is the
                // encoded pair.
                int j = (int)(encodedPair & 0xFFFFFFFFL);

                // Early exit: skip if bounding boxes don't intersect
                if (!BoxesIntersect(bboxes[i], bboxes[j]))
                    continue;

                // Pairs from a common cell can still have disjoint boxes, which is why the box
                // test runs before this call. The same tolerance serves for both point and overlap
                // detection.
                var intersections = Intersection.CurveCurve(curves[i], curves[j], tolerance, tolerance);

                if (intersections == null || intersections.Count == 0)
                    continue;

                // Extract parameters where curves intersect
                foreach (var evt in intersections)
                {
                    if (evt.IsPoint)
                    {
                        splitParams[i].Add(evt.ParameterA);
                        splitParams[j].Add(evt.ParameterB);
                    }
                    else if (evt.IsOverlap)
                    {
                        // Both ends of an overlap are added, so the shared stretch becomes its own
                        // piece on each curve and appears twice in the output.
                        splitParams[i].Add(evt.OverlapA.T0);
                        splitParams[i].Add(evt.OverlapA.T1);
                        splitParams[j].Add(evt.OverlapB.T0);
                        splitParams[j].Add(evt.OverlapB.T1);
                    }
                }
            }

            // Split curves at intersection parameters
            List<Curve> outputList = new List<Curve>();
            // Minimum length for kept segments
            double minSegmentLength = tolerance * MinSegmentLengthMultiplier;

            // Pieces of 10×tolerance or less are dropped, for example 0.1 or less at tolerance
            // 0.01.
            for (int i = 0; i < n; i++)
            {
                Curve curve = curves[i];

                // The helper sorts splitParams[i] in place before deduplicating it.
                List<double> sortedParams = DeduplicateAndSortParams(splitParams[i]);

                // Split the curve at all intersection parameters
                Curve[] segments = curve.Split(sortedParams);

                // A null or empty split result keeps the whole curve, subject to the same minimum
                // length.
                if (segments != null && segments.Length > 0)
                {
                    foreach (Curve seg in segments)
                    {
                        // Skip invalid or degenerate segments
                        if (seg != null && seg.IsValid && seg.GetLength() > minSegmentLength)
                        {
                            outputList.Add(seg);
                        }
                    }
                }
                else
                {
                    // If splitting fails, treat unsplit curve as single segment
                    if (curve.GetLength() > minSegmentLength)
                    {
                        outputList.Add(curve);
                    }
                }
            }

            return outputList;
        }

        /// <summary>
        /// Check if two bounding boxes intersect
        /// </summary>
        private static bool BoxesIntersect(BoundingBox a, BoundingBox b)
        {
            // The comparisons are strict, so boxes that only touch count as intersecting.
            if (a.Max.X < b.Min.X || a.Min.X > b.Max.X)
                return false;
            if (a.Max.Y < b.Min.Y || a.Min.Y > b.Max.Y)
                return false;
            if (a.Max.Z < b.Min.Z || a.Min.Z > b.Max.Z)
                return false;
            return true;
        }

        /// <summary>
        /// Directed half-edge of the segment graph
        /// </summary>
        private class HalfEdge
        {
            /// <summary>
            /// FromNode and ToNode index the node list built during tracing. Reversed means the
            /// walk runs the segment from its end to its start. AngleAtFrom is the PolarAngle from
            /// FromNode toward ToNode.
            /// </summary>
            public int FromNode;
            public int ToNode;
            public int SegmentIndex;
            public bool Reversed;
            public double AngleAtFrom;
            public int ReverseEdgeIndex;
        }

        /// <summary>
        /// Build planar closed loops from split line segments using half-edge traversal.
        /// At each node, the next half-edge is the one following the reverse of the incoming
        /// half-edge in ascending polar angle order.
        /// </summary>
        private static List<Curve> BuildFaceLoopsByLeftTurn(List<Curve> segments, Plane plane, double tolerance)
        {
            // For a positive tolerance this is twice the tolerance, so 0.01 gives a snapping grid
            // of 0.02.
            double snap = Math.Max(tolerance, tolerance * 2.0);

            // 1) Compile and anchor endpoints onto node table
            var nodeIndexMap = new Dictionary<Tuple<int, int>, int>();
            var nodes = new List<Point3d>();

            // Endpoints are keyed by their plane coordinates rounded to multiples of snap. Points
            // that round to the same cell share one node, and the first point seen fixes that
            // node's position. Distance along the plane normal is ignored, so points stacked above
            // each other merge.
            int NodeIndexFor(Point3d p)
            {
                Vector3d d = p - plane.Origin;
                double x = Vector3d.Multiply(d, plane.XAxis);
                double y = Vector3d.Multiply(d, plane.YAxis);
                // Example with snap 0.02: x = 1.005 and x = 1.009 both round to cell 50 and merge.
                // x = 1.009 and x = 1.011 land in cells 50 and 51 and stay separate, although they
                // are closer than snap.
                int ix = (int)Math.Round(x / snap);
                int iy = (int)Math.Round(y / snap);
                var key = new Tuple<int, int>(ix, iy);

                if (nodeIndexMap.TryGetValue(key, out int existing))
                    return existing;

                int idx = nodes.Count;
                nodes.Add(p);
                nodeIndexMap[key] = idx;
                return idx;
            }

            // 2) Build half-edges: each segment generates one forward half-edge and one reverse half-edge
            // Data structure: adjacency-list of half-edges per node for sorting by angle
            var allHalfEdges = new List<HalfEdge>(segments.Count * 2);
            // Each node lists the half-edges that start at it. A segment whose two ends snap to
            // the same node adds both of its half-edges to that one list.
            var outgoingEdgesPerNode = new Dictionary<int, List<int>>();

            for (int i = 0; i < segments.Count; i++)
            {
                Curve seg = segments[i];
                Point3d start = seg.PointAtStart;
                Point3d end = seg.PointAtEnd;

                int nStart = NodeIndexFor(start);
                int nEnd = NodeIndexFor(end);

                // Forward direction edge
                var forwardEdge = new HalfEdge
                {
                    FromNode = nStart,
                    ToNode = nEnd,
                    SegmentIndex = i,
                    Reversed = false,
                    AngleAtFrom = PolarAngle(plane, start, end)
                };
                int idxF = allHalfEdges.Count;
                allHalfEdges.Add(forwardEdge);

                // Reverse direction edge
                var reverseEdge = new HalfEdge
                {
                    FromNode = nEnd,
                    ToNode = nStart,
                    SegmentIndex = i,
                    Reversed = true,
                    AngleAtFrom = PolarAngle(plane, end, start)
                };
                int idxR = allHalfEdges.Count;
                allHalfEdges.Add(reverseEdge);

                // Each edge knows its anti-edge
                allHalfEdges[idxF].ReverseEdgeIndex = idxR;
                allHalfEdges[idxR].ReverseEdgeIndex = idxF;

                // Index into outgoing edge table
                if (!outgoingEdgesPerNode.ContainsKey(nStart))
                    outgoingEdgesPerNode[nStart] = new List<int>();
                if (!outgoingEdgesPerNode.ContainsKey(nEnd))
                    outgoingEdgesPerNode[nEnd] = new List<int>();

                outgoingEdgesPerNode[nStart].Add(idxF);
                outgoingEdgesPerNode[nEnd].Add(idxR);
            }

            // 3) Sort outgoing edges at each node by polar angle (counter-clockwise order)
            // and record each half-edge's position in its node's sorted list
            var sortedOutgoingOrderPerNode = new Dictionary<int, int>();

            // After sorting, each node's list runs counter-clockwise about the plane normal. It
            // starts from the angle nearest -π, because Atan2 returns values in (-π, π].
            foreach (KeyValuePair<int, List<int>> kvp in outgoingEdgesPerNode)
            {
                var edgesAtNode = kvp.Value;
                edgesAtNode.Sort((a, b) => allHalfEdges[a].AngleAtFrom.CompareTo(allHalfEdges[b].AngleAtFrom));

                for (int i = 0; i < edgesAtNode.Count; i++)
                {
                    // Keys here are half-edge indices, not node indices. The value is the edge's
                    // position in the sorted list of its own FromNode.
                    sortedOutgoingOrderPerNode[edgesAtNode[i]] = i;
                }
            }

            // 4) Trace all non-repeated planar loops
            var visited = new bool[allHalfEdges.Count];
            var outputOutlines = new List<Curve>();

            // A half-edge is marked visited at most once, so it belongs to at most one traced
            // loop. Each segment can therefore border at most two loops, one per side.
            for (int i = 0; i < allHalfEdges.Count; i++)
            {
                if (visited[i])
                    continue;

                int startSearchIdx = i;
                int currIdx = i;
                var pathCurves = new List<Curve>();

                int iterations = 0;
                // The walk ends without output when it reaches a half-edge already used by another
                // walk. The 20000-step cap bounds a single walk.
                while (!visited[currIdx] && iterations++ < 20000)
                {
                    visited[currIdx] = true;
                    HalfEdge traversed = allHalfEdges[currIdx];

                    // Recover original line segment, orient to match traversal direction
                    Curve seg = segments[traversed.SegmentIndex].DuplicateCurve();
                    if (traversed.Reversed)
                        seg.Reverse();
                    pathCurves.Add(seg);

                    int headNode = traversed.ToNode;
                    // Continue with the outgoing half-edge that follows the reverse of the incoming one
                    int reverseEdgeIdx = traversed.ReverseEdgeIndex;

                    // The reverse half-edge starts at headNode, so its position indexes headNode's
                    // sorted list. The next entry is the first edge counter-clockwise from the way
                    // back. At a node with a single edge, the modulo picks the reverse edge
                    // itself, and the walk doubles back along the same segment.
                    if (!sortedOutgoingOrderPerNode.TryGetValue(reverseEdgeIdx, out int posInSortedList))
                        break;

                    var nodeOutEdges = outgoingEdgesPerNode[headNode];
                    int nextIdx = nodeOutEdges[(posInSortedList + 1) % nodeOutEdges.Count];
                    currIdx = nextIdx;

                    // A loop counts only when the walk returns to the exact half-edge it started
                    // from.
                    if (currIdx == startSearchIdx)
                    {
                        // Head-to-tail loop closed, join paths back into one single contiguous curve
                        var polyOutline = new PolyCurve();
                        foreach (var c in pathCurves)
                            polyOutline.Append(c);

                        // Heal microscopic gaps
                        polyOutline.MakeClosed(tolerance);

                        // A loop that fails either test is dropped, while its half-edges stay
                        // visited.
                        if (polyOutline.IsClosed && polyOutline.IsPlanar())
                        {
                            outputOutlines.Add(polyOutline);
                        }
                        break;
                    }
                }
            }

            return outputOutlines;
        }

        /// <summary>
        /// Calculate polar angle of vector from from to to relative to plane XAxis and YAxis
        /// </summary>
        private static double PolarAngle(Plane plane, Point3d from, Point3d to)
        {
            // The direction is projected into the plane and measured from XAxis toward YAxis; the
            // out-of-plane component is dropped. A direction along YAxis gives π/2.
            Vector3d v = to - from;
            double x = Vector3d.Multiply(v, plane.XAxis);
            double y = Vector3d.Multiply(v, plane.YAxis);
            return Math.Atan2(y, x);
        }

        /// <summary>
        /// Deduplicate and sort split parameters to ensure deterministic division counts:
        /// Curve splitting loops produce exact segment counts corresponding to unique, sorted parameters.
        /// </summary>
        private static List<double> DeduplicateAndSortParams(List<double> prms)
        {
            // Sorts the caller's list in place.
            prms.Sort();
            List<double> output = new List<double>(prms.Count);
            double last = double.NaN;

            for (int i = 0; i < prms.Count; i++)
            {
                double current = prms[i];
                // Each value is compared with the last kept value, not with its neighbour. 0,
                // 0.6e-9 and 1.2e-9 keep 0 and 1.2e-9.
                if (output.Count == 0 || Math.Abs(current - last) > DeduplicationTolerance)
                {
                    output.Add(current);
                    last = current;
                }
            }

            return output;
        }

        #endregion

        #region Curve Projection Methods

        /// <summary>
        /// Map (project/transform) curves from source surface to target surface.
        /// 
        /// This method takes curves on a source surface and interpolates them onto
        /// a target surface with different UV domains. The process:
        /// 1. Divide each curve into equal segments
        /// 2. Sample points along the curve at those divisions
        /// 3. Project each point to the source surface to get UV parameters
        /// 4. Remap the UV parameters from source domain to target domain
        /// 5. Evaluate the point at the new UV coordinates on target surface
        /// 6. Create an interpolated curve through all remapped points
        /// 
        /// This is useful for transferring curves between different surface parameterizations.
        /// </summary>
        public static List<Curve> MapCurvesToSurface(List<Curve> curves, BrepFace sourceFace, BrepFace targetFace, int divisionCount, double tolerance)
        {
            List<Curve> mappedCurves = new List<Curve>();

            if (curves == null || curves.Count == 0 || sourceFace == null || targetFace == null)
                return mappedCurves;

            // The source face must be planar; a curved source face gives an empty list.
            if (!sourceFace.IsValid || !targetFace.IsValid)
                return mappedCurves;

            // Get source surface plane for projection
            if (!sourceFace.TryGetPlane(out Plane sourcePlane))
                return mappedCurves;

            // Get source surface UV domains
            Interval sourceUDomain = sourceFace.Domain(0);
            Interval sourceVDomain = sourceFace.Domain(1);

            // Get target surface UV domains
            Interval targetUDomain = targetFace.Domain(0);
            Interval targetVDomain = targetFace.Domain(1);

            if (!sourceUDomain.IsValid || !sourceVDomain.IsValid ||
                !targetUDomain.IsValid || !targetVDomain.IsValid)
                return mappedCurves;

            // Clamp division count to reasonable range
            divisionCount = Math.Max(3, Math.Min(divisionCount, MaxSamplePoints));

            // Pre-allocate capacity
            mappedCurves.Capacity = curves.Count;

            // Process each curve
            foreach (Curve sourceCurve in curves)
            {
                if (sourceCurve == null || !sourceCurve.IsValid)
                    continue;

                try
                {
                    // Skip curves that are too short
                    if (sourceCurve.IsShort(tolerance))
                        continue;

                    // Divide curve into equal segments
                    double[] divisionParams = sourceCurve.DivideByCount(divisionCount, true);
                    // DivideByCount with true includes both ends, so 10 divisions give 11
                    // parameters on an open curve. The count was clamped to 3..100000 above.
                    if (divisionParams == null || divisionParams.Length == 0)
                        continue;

                    // Extract points at each division parameter
                    List<Point3d> samplePoints = new List<Point3d>(divisionParams.Length);

                    foreach (double t in divisionParams)
                    {
                        Point3d pt = sourceCurve.PointAt(t);
                        if (pt.IsValid)
                        {
                            // Project to source surface plane
                            Point3d projectedPt = sourcePlane.ClosestPoint(pt);

                            // Get UV coordinates on source surface
                            if (sourceFace.ClosestPoint(projectedPt, out double sourceU, out double sourceV))
                            {
                                // Verify the projection is close enough
                                Point3d sourceSurfacePt = sourceFace.PointAt(sourceU, sourceV);
                                // Samples whose face point lies farther than tolerance from the
                                // plane point are dropped, not moved, and the curve is built from
                                // what remains.
                                if (sourceSurfacePt.DistanceTo(projectedPt) <= tolerance)
                                {
                                    // Remap UV from source domain to target domain
                                    double remappedU = RemapValue(sourceU, sourceUDomain.Min, sourceUDomain.Max, 0, 1);
                                    // Positions are matched by fraction of each domain. u = 2.5 in
                                    // [0,10] becomes 0.25 and lands at 1.25 in [1,2].
                                    double remappedV = RemapValue(sourceV, sourceVDomain.Min, sourceVDomain.Max, 0, 1);

                                    // Clamp to 0-1 range for safe projection onto target
                                    remappedU = Clamp(remappedU, 0.0, 1.0);
                                    // Clamping keeps every point inside the target domain when the
                                    // source UV falls slightly outside its own.
                                    remappedV = Clamp(remappedV, 0.0, 1.0);

                                    // Map back to target domain and evaluate point
                                    double targetU = RemapValue(remappedU, 0, 1, targetUDomain.Min, targetUDomain.Max);
                                    double targetV = RemapValue(remappedV, 0, 1, targetVDomain.Min, targetVDomain.Max);

                                    Point3d mappedPt = targetFace.PointAt(targetU, targetV);
                                    if (mappedPt.IsValid)
                                    {
                                        samplePoints.Add(mappedPt);
                                    }
                                }
                            }
                        }
                    }

                    // Create interpolated curve through sample points
                    if (samplePoints.Count >= 2)
                    {
                        // Degree 3 through at least two samples, kept in the source curve's order.
                        Curve mappedCurve = Curve.CreateInterpolatedCurve(samplePoints, 3);
                        if (mappedCurve != null && mappedCurve.IsValid)
                        {
                            mappedCurves.Add(mappedCurve);
                        }
                    }
                }
                catch
                {
                    // Silently ignore curve mapping failures
                    continue;
                }
            }

            return mappedCurves;
        }

        /// <summary>
        /// Clamp a value to a specified range.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            // If min is greater than max, the result is always min.
            return Math.Max(min, Math.Min(value, max));
        }

        /// <summary>
        /// Remap (map) a value from one range to another.
        /// Linear interpolation: value in [sourceMin, sourceMax] → value in [targetMin, targetMax]
        /// </summary>
        public static double RemapValue(double value, double sourceMin, double sourceMax, double targetMin, double targetMax)
        {
            // A source range narrower than 1e-10 returns targetMin.
            if (Math.Abs(sourceMax - sourceMin) < VectorZeroTolerance)
                return targetMin; // Avoid division by zero

            // There is no clamping, so values outside the source range extrapolate. 5 in [0,10]
            // mapped to [0,1] gives 0.5, and 15 gives 1.5.
            return targetMin + (value - sourceMin) * (targetMax - targetMin) / (sourceMax - sourceMin);
        }

        #endregion

        #region Minimum Bounding Rectangle Methods

        /// <summary>
        /// Calculate the minimum area oriented bounding rectangle for a curve.
        /// 
        /// ALGORITHM Context:
        /// - The curve is converted to a polyline to avoid complex NURBS computations
        /// - Points are projected onto the curve plane (or World XY when the curve is not planar)
        /// - A 2D convex hull is built and the Rotating Calipers algorithm finds the minimum area rectangle,
        ///   with one rectangle edge lying on a hull edge
        /// - Falls back to the axis-aligned bounding rectangle when no hull or rectangle can be built
        /// </summary>
        public static Polyline CalculateMinimumBoundingRectangle(Curve curve, double tolerance)
        {
            if (curve == null || !curve.IsValid)
                return null;

            try
            {
                // Convert curve to densely sampled polyline points
                Polyline polyline = ConvertCurveToPolyline(curve, tolerance);
                if (polyline == null || polyline.Count < 2)
                    return null;

                // Attempt to fit curve plane, fallback to world plane
                Plane plane;
                // The plane-fit tolerance is fixed at 1e-3, whatever the tolerance argument.
                // Non-planar curves are measured in World XY, so their Z is dropped and the
                // rectangle lies at z = 0.
                if (!curve.TryGetPlane(out plane, PlaneFitTolerance))
                {
                    plane = Plane.WorldXY;
                }

                // Project points to 2D planar coordinates
                List<Point2d> points2D = new List<Point2d>(polyline.Count);
                // Coordinates are taken relative to the plane origin along XAxis and YAxis. The
                // mapping back to 3D below uses the same axes.
                foreach (Point3d p in polyline)
                {
                    Vector3d v = p - plane.Origin;
                    double u = Vector3d.Multiply(v, plane.XAxis);
                    double w = Vector3d.Multiply(v, plane.YAxis);
                    points2D.Add(new Point2d(u, w));
                }

                // Constructing a 2D convex hull boundary
                List<Point2d> hull = ComputeConvexHull2D(points2D);
                // The fallback is a world-aligned box, even for curves in a tilted plane.
                if (hull == null || hull.Count < 3)
                {
                    return CreateAxisAlignedBoundingRectangle(curve);
                }

                // Finding the minimum area rectangle
                var (cornerPoints, minArea) = ComputeMinAreaRectByRotatingCalipers(hull);
                if (cornerPoints == null || minArea <= 0)
                {
                    return CreateAxisAlignedBoundingRectangle(curve);
                }

                // Mapping the corners back to 3D space
                Polyline boundingRect = new Polyline();
                for (int i = 0; i < 4; i++)
                {
                    Point3d worldPt = plane.Origin + plane.XAxis * cornerPoints[i].X + plane.YAxis * cornerPoints[i].Y;
                    boundingRect.Add(worldPt);
                }
                // Repeating the first corner gives a closed polyline of five points.
                boundingRect.Add(boundingRect[0]);

                return boundingRect;
            }
            catch
            {
                // Any exception gives null, not the fallback rectangle.
                return null;
            }
        }

        /// <summary>
        /// Compute 2D convex hull using Monotone Chain Algorithm in O(n log n) duration.
        /// </summary>
        private static List<Point2d> ComputeConvexHull2D(List<Point2d> points)
        {
            // Fewer than three points come back unsorted, as the same list instance.
            if (points == null || points.Count < 3)
                return points;

            // Sorting a copy leaves the caller's point order untouched.
            var sortedPoints = new List<Point2d>(points);
            int n = sortedPoints.Count;

            // Sorting points by X coordinate, Y coordinate as secondary
            sortedPoints.Sort((a, b) =>
            {
                int xCompare = a.X.CompareTo(b.X);
                return xCompare != 0 ? xCompare : a.Y.CompareTo(b.Y);
            });

            // Pruning duplicate points: any kept point within the tolerance, not only the previous one
            var unique = new List<Point2d>(n);
            for (int i = 0; i < n; i++)
            {
                int k = unique.Count - 1;
                // Walks back over the kept points whose X is within DeduplicationTolerance. A
                // point is dropped only when one of those is also within that tolerance in Y.
                while (k >= 0 && sortedPoints[i].X - unique[k].X <= DeduplicationTolerance &&
                    Math.Abs(sortedPoints[i].Y - unique[k].Y) > DeduplicationTolerance)
                    k--;
                if (k < 0 || sortedPoints[i].X - unique[k].X > DeduplicationTolerance)
                {
                    unique.Add(sortedPoints[i]);
                }
            }

            n = unique.Count;
            if (n < 3)
                return unique;

            // Building lower boundaries
            var lower = new List<Point2d>(n);
            for (int i = 0; i < n; i++)
            {
                // A cross product of zero or less is not a left turn, so collinear points are
                // removed as well. The hull keeps only true corners, in counter-clockwise order.
                while (lower.Count >= 2 && Cross2D(lower[lower.Count - 2], lower[lower.Count - 1], unique[i]) <= 0)
                    lower.RemoveAt(lower.Count - 1);
                lower.Add(unique[i]);
            }

            // Building upper boundaries
            var upper = new List<Point2d>(n);
            for (int i = n - 1; i >= 0; i--)
            {
                while (upper.Count >= 2 && Cross2D(upper[upper.Count - 2], upper[upper.Count - 1], unique[i]) <= 0)
                    upper.RemoveAt(upper.Count - 1);
                upper.Add(unique[i]);
            }

            // Each chain ends on the point the other chain starts with, so dropping both last
            // entries avoids repeating the two extreme points. If every point is collinear, only
            // two points remain, and the caller falls back to the axis-aligned rectangle.
            lower.RemoveAt(lower.Count - 1);
            upper.RemoveAt(upper.Count - 1);
            lower.AddRange(upper);

            return lower;
        }

        /// <summary>
        /// Calculate 2D Cross-product value to validate left or right bearings.
        /// </summary>
        private static double Cross2D(Point2d a, Point2d b, Point2d c)
        {
            // The result is positive for a counter-clockwise turn a→b→c, negative for clockwise
            // and zero for collinear points. (0,0), (1,0), (1,1) gives 1.
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary>
        /// Find the minimum area rectangle enclosing a convex hull via the Rotating Calipers algorithm.
        /// </summary>
        private static (Point2d[] corners, double minArea) ComputeMinAreaRectByRotatingCalipers(List<Point2d> hull)
        {
            // Expects the counter-clockwise hull without collinear points that ComputeConvexHull2D
            // returns.
            int n = hull.Count;
            if (n < 3)
                return (null, double.MaxValue);

            double minArea = double.MaxValue;
            Point2d[] bestRect = null;

            // Initialize caliper pointers
            int ptrToMaxX = 0, ptrToMaxY = 0, ptrToMinX = 0;
            // The three pointers start at the extremes for the first edge direction u0 and its
            // left normal v0. After that they only move forward as the edge direction turns, which
            // keeps the whole scan linear in hull size.
            Vector2d u0 = new Vector2d(hull[1].X - hull[0].X, hull[1].Y - hull[0].Y), v0 = new Vector2d(-u0.Y, u0.X);

            for (int i = 1; i < n; i++)
            {
                if (DotProduct2D(hull[i], u0, hull[0]) > DotProduct2D(hull[ptrToMaxX], u0, hull[0])) ptrToMaxX = i;
                if (DotProduct2D(hull[i], v0, hull[0]) > DotProduct2D(hull[ptrToMaxY], v0, hull[0])) ptrToMaxY = i;
                if (DotProduct2D(hull[i], u0, hull[0]) < DotProduct2D(hull[ptrToMinX], u0, hull[0])) ptrToMinX = i;
            }

            // Evaluate a rectangle aligned with each hull edge
            for (int i = 0; i < n; i++)
            {
                Point2d edgePt1 = hull[i];
                Point2d edgePt2 = hull[(i + 1) % n];

                Vector2d edgeVec = new Vector2d(edgePt2.X - edgePt1.X, edgePt2.Y - edgePt1.Y);
                double edgeLen = Math.Sqrt(edgeVec.X * edgeVec.X + edgeVec.Y * edgeVec.Y);

                if (edgeLen < VectorZeroTolerance)
                    continue;

                Vector2d uAxis = new Vector2d(edgeVec.X / edgeLen, edgeVec.Y / edgeLen);
                // On a counter-clockwise hull the left normal points inward, so every hull point
                // has v ≥ 0 when measured from the current edge.
                Vector2d vAxis = new Vector2d(-uAxis.Y, uAxis.X); // Orthogonal normal perpendicular

                // Advancing calipers to the current orientation
                while (true)
                {
                    int nextMaxX = (ptrToMaxX + 1) % n;
                    double currProj = DotProduct2D(hull[ptrToMaxX], uAxis, edgePt1);
                    double nextProj = DotProduct2D(hull[nextMaxX], uAxis, edgePt1);

                    // A pointer advances only while the next vertex projects further by more than
                    // VectorZeroTolerance, so ties leave it in place.
                    if (nextProj > currProj + VectorZeroTolerance)
                        ptrToMaxX = nextMaxX;
                    else
                        break;
                }

                while (true)
                {
                    int nextMaxY = (ptrToMaxY + 1) % n;
                    double currProj = DotProduct2D(hull[ptrToMaxY], vAxis, edgePt1);
                    double nextProj = DotProduct2D(hull[nextMaxY], vAxis, edgePt1);

                    if (nextProj > currProj + VectorZeroTolerance)
                        ptrToMaxY = nextMaxY;
                    else
                        break;
                }

                while (true)
                {
                    int nextMinX = (ptrToMinX + 1) % n;
                    double currProj = DotProduct2D(hull[ptrToMinX], uAxis, edgePt1);
                    double nextProj = DotProduct2D(hull[nextMinX], uAxis, edgePt1);

                    if (nextProj < currProj - VectorZeroTolerance)
                        ptrToMinX = nextMinX;
                    else
                        break;
                }

                // Computing projection extents
                double minProjU = DotProduct2D(hull[ptrToMinX], uAxis, edgePt1);
                double maxProjU = DotProduct2D(hull[ptrToMaxX], uAxis, edgePt1);
                // The edge itself lies on the rectangle's lower side, so the minimum along vAxis
                // is 0 and needs no pointer.
                double minProjV = DotProduct2D(edgePt1, vAxis, edgePt1); // Relative 0
                double maxProjV = DotProduct2D(hull[ptrToMaxY], vAxis, edgePt1);

                double width = maxProjU - minProjU;
                double height = maxProjV - minProjV;
                double area = width * height;

                // Zero-area rectangles are ignored. If every rectangle has zero area, bestRect
                // stays null and the caller falls back to the axis-aligned rectangle.
                if (area > 0 && area < minArea)
                {
                    minArea = area;
                    bestRect = new Point2d[4];
                    // Corners run min-u/min-v, max-u/min-v, max-u/max-v, min-u/max-v, which is
                    // counter-clockwise in plane coordinates.
                    bestRect[0] = new Point2d(edgePt1.X + minProjU * uAxis.X + minProjV * vAxis.X,
                                              edgePt1.Y + minProjU * uAxis.Y + minProjV * vAxis.Y);
                    bestRect[1] = new Point2d(edgePt1.X + maxProjU * uAxis.X + minProjV * vAxis.X,
                                              edgePt1.Y + maxProjU * uAxis.Y + minProjV * vAxis.Y);
                    bestRect[2] = new Point2d(edgePt1.X + maxProjU * uAxis.X + maxProjV * vAxis.X,
                                              edgePt1.Y + maxProjU * uAxis.Y + maxProjV * vAxis.Y);
                    bestRect[3] = new Point2d(edgePt1.X + minProjU * uAxis.X + maxProjV * vAxis.X,
                                              edgePt1.Y + minProjU * uAxis.Y + maxProjV * vAxis.Y);
                }
            }

            return (bestRect, minArea);
        }

        /// <summary>
        /// Computes the dot product projection value of vector (point - reference) against a direction axis.
        /// </summary>
        private static double DotProduct2D(Point2d point, Vector2d direction, Point2d reference)
        {
            return (point.X - reference.X) * direction.X + (point.Y - reference.Y) * direction.Y;
        }

        /// <summary>
        /// Fallback: Create axis-aligned bounding rectangle
        /// </summary>
        private static Polyline CreateAxisAlignedBoundingRectangle(Curve curve)
        {
            // Corner(true, ...) picks the minimum on that axis, so all four corners lie at the
            // box's minimum Z.
            BoundingBox bbox = curve.GetBoundingBox(true);

            Polyline rect = new Polyline(new[]
            {
                bbox.Corner(true, true, true),   // min X, min Y
                bbox.Corner(false, true, true),  // max X, min Y
                bbox.Corner(false, false, true),  // max X, max Y
                bbox.Corner(true, false, true),   // min X, max Y
                bbox.Corner(true, true, true)    // Close back to start
            });

            return rect;
        }

        /// <summary>
        /// Convert any curve to polyline.
        /// 
        /// Tries direct polyline extraction first, then ToPolyline tessellation,
        /// then uniform sampling over the curve domain.
        /// </summary>
        public static Polyline ConvertCurveToPolyline(Curve curve, double tolerance)
        {
            if (curve == null || !curve.IsValid)
                return null;

            try
            {
                // Try direct conversion first
                if (curve.TryGetPolyline(out Polyline polyline))
                {
                    return polyline;
                }

                // Tessellate curve with a 10 degree angle tolerance
                double minSegmentAngleRadians = 10.0 * (Math.PI / 180.0);
                // The arguments are chord tolerance, a 10° angle tolerance, a minimum edge length
                // equal to the tolerance, and no maximum edge length.
                PolylineCurve polyCurve = curve.ToPolyline(tolerance, minSegmentAngleRadians, tolerance, double.MaxValue);

                if (polyCurve != null && polyCurve.TryGetPolyline(out polyline))
                {
                    return polyline;
                }

                // Fallback: Sample the curve domain uniformly
                List<Point3d> fallbackPoints = new List<Point3d>();
                // Sample count between MinSamplePoints and MaxSamplePoints
                int sampleCount = Math.Max(MinSamplePoints, (int)(curve.GetLength() / Math.Max(tolerance, PlaneFitTolerance)));
                // The segment count is length divided by max(tolerance, 0.001), kept between 10
                // and 100000. Length 50 at tolerance 0.01 gives 5000 segments and 5001 points.
                sampleCount = Math.Min(sampleCount, MaxSamplePoints);

                for (int i = 0; i <= sampleCount; i++)
                {
                    // Samples are spread evenly in parameter, not in arc length.
                    double t = (double)i / sampleCount;
                    Point3d pt = curve.PointAt(curve.Domain.ParameterAt(t));
                    fallbackPoints.Add(pt);
                }

                return new Polyline(fallbackPoints);
            }
            catch
            {
                // Last resort: Bounding box corners
                try
                {
                    // Reached only after an exception. The rectangle of world box corners at
                    // minimum Z keeps none of the curve's shape.
                    BoundingBox bbox = curve.GetBoundingBox(true);
                    return new Polyline(new[]
                    {
                        bbox.Corner(true, true, true),
                        bbox.Corner(false, true, true),
                        bbox.Corner(false, false, true),
                        bbox.Corner(true, false, true),
                        bbox.Corner(true, true, true)
                    });
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion
    }
}
