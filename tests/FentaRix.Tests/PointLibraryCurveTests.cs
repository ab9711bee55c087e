/*
 * Exercises the PointLibrary curve queries, whose results are codes. Against a closed curve a
 * point is 1 inside, -1 outside and 0 on; an open curve gives 2. Against an open curve a point is
 * 1 left, -1 right and 0 on; a closed curve gives 2. The file also fits curves to noisy, unordered
 * points with each FitAlgorithm, and checks the point-set helpers for sorting, centroid, principal
 * direction and random vectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FentaRix.Library;
using Rhino.Geometry;
using Xunit;
using static FentaRix.Tests.Shapes;

namespace FentaRix.Tests
{
    public class PointLibraryCurveTests
    {
        [Fact]
        public void ClosedCurveRelationTellsInsideOutsideAndOn()
        {
            var circle = new ArcCurve(new Arc(new Plane(P(1, 1, 2), Vector3d.ZAxis), 2, 2 * Math.PI));
            // The point is at z 5, above the circle's plane at z 2, yet it still counts as inside,
            // so height off the plane does not decide the result.
            Assert.Equal(1, PointLibrary.GetPointClosedCurveRelation(P(2, 1.5, 5), circle, 0.001));
            Assert.Equal(-1, PointLibrary.GetPointClosedCurveRelation(P(3.5, 1, 2), circle, 0.001));
            Assert.Equal(0, PointLibrary.GetPointClosedCurveRelation(P(1, 3, 2), circle, 0.001));

            // A square tilted 45 degrees, with z following x, so the check does not rest on the
            // world XY plane.
            var tilted = new PolylineCurve(new[] { P(0, 0, 0), P(4, 0, 4), P(4, 4, 4), P(0, 4, 0), P(0, 0, 0) });
            Assert.Equal(1, PointLibrary.GetPointClosedCurveRelation(P(2, 2, 5), tilted, 0.001));
            Assert.Equal(-1, PointLibrary.GetPointClosedCurveRelation(P(6, 2, 3), tilted, 0.001));

            // An open line has no inside, so the code 2 comes back.
            Assert.Equal(2, PointLibrary.GetPointClosedCurveRelation(P(0, 0), new LineCurve(P(0, 0), P(1, 0)), 0.001));
        }

        [Fact]
        public void OpenCurveRelationTellsLeftRightAndOn()
        {
            var line = new LineCurve(P(0, 0), P(10, 0));
            Assert.Equal(1, PointLibrary.GetPointOpenCurveRelation(P(3, 2), line, 0.001));
            Assert.Equal(-1, PointLibrary.GetPointOpenCurveRelation(P(3, -2), line, 0.001));
            // 0.0005 off the line is within the 0.001 tolerance, so the point counts as on the
            // line.
            Assert.Equal(0, PointLibrary.GetPointOpenCurveRelation(P(3, 0.0005), line, 0.001));

            var arc = new ArcCurve(new Arc(P(0, 0), P(2, 2), P(4, 0)));
            // The arc runs from (0,0) over (2,2) to (4,0) and heads +x at its top. So (2,1) under
            // it is on the right and (2,3) above it is on the left.
            Assert.Equal(-1, PointLibrary.GetPointOpenCurveRelation(P(2, 1), arc, 0.001));
            Assert.Equal(1, PointLibrary.GetPointOpenCurveRelation(P(2, 3), arc, 0.001));
            // A full circle is closed, which gives 2.
            Assert.Equal(2, PointLibrary.GetPointOpenCurveRelation(P(2, 1), new ArcCurve(new Arc(Plane.WorldXY, 1, 2 * Math.PI)), 0.001));
        }

        [Theory]
        [InlineData(PointLibrary.FitAlgorithm.Polyline, 1e-12)]
        [InlineData(PointLibrary.FitAlgorithm.MovingAverage, 0.25)]
        [InlineData(PointLibrary.FitAlgorithm.PCA, 0.25)]
        [InlineData(PointLibrary.FitAlgorithm.LeastSquares, 0.25)]
        public void FitCurveToPointsFollowsNoisyPointsAlongALine(PointLibrary.FitAlgorithm algorithm, double allowedError)
        {
            var random = new Random(7);
            // Thirty points along y = 0.5x at z 1, with up to ±0.1 of seeded noise, so every run
            // sees the same data.
            var points = Enumerable.Range(0, 30).Select(i => P(i * 0.5, 0.25 * i + (random.NextDouble() - 0.5) * 0.2, 1)).ToList();
            points.Reverse();
            // Insert shifts the old index 20 to 21, so removing 21 moves that point to index 5.
            // The list ends up reversed and no longer ordered along the line.
            points.Insert(5, points[20]);
            points.RemoveAt(21);

            Curve curve = PointLibrary.FitCurveToPoints(points, 5, algorithm);

            // The noise-free line between the end x values: 29 × 0.5 = 14.5 and 29 × 0.25 = 7.25.
            var line = new Line(P(0, 0, 1), P(14.5, 7.25, 1));
            Assert.True(curve.GetLength() > 0.8 * line.Length);
            for (int i = 0; i <= 20; i++)
                Assert.True(line.DistanceTo(curve.PointAt(curve.Domain.ParameterAt(i / 20.0)), false) < 0.1);
            // Polyline passes through the points, so its error is near zero; the smoothing
            // algorithms may miss by up to 0.25.
            Assert.InRange(PointLibrary.CalculateFittingError(points, curve), 0, allowedError);
        }

        [Fact]
        public void FitCurveToPointsByPcaAveragesTheTrailingPointsToo()
        {
            // Ten points in four groups (2, 3, 2, 3): the curve runs from the first group's mean to the last's.
            var points = Enumerable.Range(0, 10).Select(i => P(i, 0)).ToList();
            Curve curve = PointLibrary.FitCurveToPoints(points, 4, PointLibrary.FitAlgorithm.PCA);
            // 0.5 is the mean of 0 and 1, and 8 is the mean of 7, 8 and 9.
            Assert.True(curve.PointAtStart.DistanceTo(P(0.5, 0)) < 1e-9);
            Assert.True(curve.PointAtEnd.DistanceTo(P(8, 0)) < 1e-9);
        }

        [Fact]
        public void PointHelpersSortAndMeasurePointSets()
        {
            var points = new List<Point3d> { P(2, 0), P(0, 0), P(3, 0), P(1, 0), P(5, 0.5) };
            // The expected order starts at the outlying (5,0.5) and then runs down x one unit at a
            // time.
            Assert.Equal(new[] { P(5, 0.5), P(3, 0), P(2, 0), P(1, 0), P(0, 0) }, PointLibrary.SortPointsByNearestNeighbor(points));
            // x is (2+0+3+1+5)/5 = 2.2 and y is 0.5/5 = 0.1; an empty list gives the origin.
            Assert.Equal(P(2.2, 0.1), PointLibrary.CalculateCentroid(points));
            Assert.Equal(P(0, 0), PointLibrary.CalculateCentroid(new List<Point3d>()));

            Vector3d direction = PointLibrary.FindPrincipalDirection(points);
            Assert.Equal(1, direction.Length, 12);
            // Coincident points have no spread, so the direction falls back to the X axis.
            Assert.Equal(Vector3d.XAxis, PointLibrary.FindPrincipalDirection(new List<Point3d> { P(1, 1), P(1, 1) }));
            // An angle below 1e-12 means the direction is parallel to (3,0.5,0) with the same
            // sense, not reversed.
            Assert.True(Vector3d.VectorAngle(direction, new Vector3d(3, 0.5, 0)) < 1e-12);

            // A world axis comes back. The z values of ±5 give Z below, and a y range of 6 against
            // an x range of 1 gives Y.
            Assert.Equal(Vector3d.XAxis, PointLibrary.CalculatePrincipalAxis(points));
            Assert.Equal(Vector3d.ZAxis, PointLibrary.CalculatePrincipalAxis(new List<Point3d> { P(0, 0, 0), P(0, 1, 5), P(1, 0, -5) }));
            Assert.Equal(Vector3d.YAxis, PointLibrary.CalculatePrincipalAxis(new List<Point3d> { P(0, -3), P(1, 3) }));

            var random = new Random(3);
            for (int i = 0; i < 20; i++)
                Assert.InRange(PointLibrary.GenerateRandomVector(2, 3, random).Length, 2, 3);
        }
    }
}
