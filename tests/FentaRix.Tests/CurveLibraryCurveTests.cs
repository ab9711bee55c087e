/*
 * Exercises CurveLibrary's curve helpers with xUnit facts, each building small planar shapes from
 * points made by P and checking the results against values worked out by hand. The facts cover
 * sorting curves into kind lists, building lines from a slope and intercept, and filtering by
 * length, segment count and direction. They also cover fitting arcs, flattening to line segments,
 * splitting at crossings, and polygonising a curve for its minimum bounding rectangle. No state is
 * shared between facts, and SCurve builds a fresh S-shaped curve whenever one is needed.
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
    public class CurveLibraryCurveTests
    {
        /// <summary>
        /// Degree-3 curve interpolated through five points that rise to (2,2), fall through (4,0)
        /// to (6,-2) and rise again, so its bend changes side; it serves as the freeform case that
        /// is neither line, arc nor polyline.
        /// </summary>
        private static Curve SCurve() => Curve.CreateInterpolatedCurve(new[] { P(0, 0), P(2, 2), P(4, 0), P(6, -2), P(8, 0) }, 3);

        [Fact]
        public void ClassifyCurvePutsEachKindInItsOwnList()
        {
            // The second line starts one unit past the end of the first, so this polycurve has a
            // gap, yet it is still expected to land in the polycurve list.
            var gapped = new PolyCurve();
            gapped.Append(new LineCurve(P(0, 0), P(1, 0)));
            gapped.Append(new LineCurve(P(2, 0), P(3, 1)));
            var curves = new Curve[]
            {
                new LineCurve(P(0, 0), P(5, 0)),
                new PolylineCurve(new[] { P(0, 0), P(2, 0), P(2, 2) }),
                gapped,
                new ArcCurve(new Arc(P(0, 0), P(1, 1), P(2, 0))),
                new ArcCurve(new Arc(Plane.WorldXY, 3, 2 * Math.PI)),
                SCurve()
            };
            // Five empty output lists in the order line, polycurve, arc, circle, freeform; each
            // classify call is expected to add its curve to just one of them and return that
            // kind's name.
            var lists = Enumerable.Range(0, 5).Select(_ => new List<Curve>()).ToArray();
            var kinds = curves.Select(c => CurveLibrary.ClassifyCurve(c, lists[0], lists[1], lists[2], lists[3], lists[4], 0.001)).ToList();

            // The polyline and the gapped polycurve both report PolyCurve and share lists[1] in
            // input order, while the full turn of radius 3 reports Circle rather than Arc.
            Assert.Equal(new[] { "Line", "PolyCurve", "PolyCurve", "Arc", "Circle", "Freeform" }, kinds);
            Assert.Same(curves[0], Assert.Single(lists[0]));
            Assert.Equal(new[] { curves[1], curves[2] }, lists[1]);
            Assert.Same(curves[3], Assert.Single(lists[2]));
            Assert.Same(curves[4], Assert.Single(lists[3]));
            Assert.Same(curves[5], Assert.Single(lists[4]));
        }

        [Fact]
        public void CreateLineFromEquationSpansTheXRange()
        {
            // Slope 2, intercept 1, x from 0 to 3: y = 2*0+1 = 1 at the start and 2*3+1 = 7 at the
            // end.
            var line = CurveLibrary.CreateLineFromEquation(2, 1, 0, 3).ToNurbsCurve();
            Assert.Equal(P(0, 1), line.PointAtStart);
            Assert.Equal(P(3, 7), line.PointAtEnd);

            // Slope -1, intercept 2 over the reversed interval (3, -1) still runs from low x to
            // high: y = 3 at x = -1 and y = -1 at x = 3.
            var fromInterval = CurveLibrary.CreateLineFromEquation(-1, 2, new Interval(3, -1)).ToNurbsCurve();
            Assert.Equal(P(-1, 3), fromInterval.PointAtStart);
            Assert.Equal(P(3, -1), fromInterval.PointAtEnd);
        }

        [Fact]
        public void LengthFiltersMeasureEachCurve()
        {
            // Lengths are 1, pi for the half circle of radius 1, 5 + 6 = 11 for the polyline, and
            // 0 for the point-like line.
            var curves = new List<Curve>
            {
                new LineCurve(P(0, 0), P(1, 0)),
                new ArcCurve(new Arc(Plane.WorldXY, 1, Math.PI)),
                new PolylineCurve(new[] { P(0, 0), P(3, 4), P(3, 10) }),
                new LineCurve(P(1, 1), P(1, 1))
            };
            // Only the half circle, about 3.14, lies in [2, 6]; every other index falls in the
            // out-of-range list.
            var filtered = CurveLibrary.FilterCurvesByLength(curves, new Interval(2, 6));
            Assert.Equal(new[] { 1 }, filtered.IndicesInRange);
            Assert.Equal(new[] { 0, 2, 3 }, filtered.IndicesOutOfRange);
            Assert.True(CurveLibrary.IsCurveLengthInRange(curves[2], new Interval(10, 12)));
            Assert.False(CurveLibrary.IsCurveLengthInRange(curves[1], new Interval(4, 5)));

            // Rounding to nine places absorbs the arc's length being only near pi; the zero-length
            // line is expected to report -1, not 0.
            var lengths = CurveLibrary.GetCurveLengths(curves);
            Assert.Equal(new[] { 1, Math.Round(Math.PI, 9), 11, -1 }, lengths.Select(l => Math.Round(l, 9)));
        }

        [Fact]
        public void SegmentCountsCountPolylineAndPolycurveSegments()
        {
            var arcs = new PolyCurve();
            arcs.Append(new Arc(P(0, 0), P(1, 1), P(2, 0)));
            arcs.Append(new Arc(P(2, 0), P(3, -1), P(4, 0)));
            // An outer polycurve holding one polycurve of three arcs; the expected count of 3
            // means nested segments are counted through rather than as one.
            var nested = new PolyCurve();
            var inner = arcs.DuplicatePolyCurve();
            inner.Append(new Arc(P(4, 0), P(5, 1), P(6, 0)));
            nested.Append(inner);
            var curves = new List<Curve> { new PolylineCurve(new[] { P(0, 0), P(1, 0), P(1, 1), P(0, 1) }), arcs, nested, new LineCurve(P(0, 0), P(1, 0)), SCurve() };

            Assert.Equal(new[] { 3, 2, 3, 1, 1 }, curves.Select(CurveLibrary.GetCurveSegmentCount));
            // Returns the matching curves and their input indices together; index 2 is the nested
            // polycurve, second in the returned list.
            var (withThree, indices) = CurveLibrary.FilterCurvesBySegmentCount(curves, 3);
            Assert.Equal(new[] { 0, 2 }, indices);
            Assert.Same(curves[2], withThree[1]);
        }

        [Fact]
        public void DirectionFilterKeepsParallelAndAntiParallelLines()
        {
            // From (1,1) to (4,5) the offset is (3,4) of length 5, so the unit direction is (0.6,
            // 0.8).
            Vector3d direction = CurveLibrary.GetLineDirection(new LineCurve(P(1, 1), P(4, 5)));
            Assert.Equal(0.6, direction.X, 12);
            Assert.Equal(0.8, direction.Y, 12);
            Assert.Equal(Vector3d.Zero, CurveLibrary.GetLineDirection(SCurve()));
            // With tolerance 1 the angle is in degrees: (-2, 0.01) is about 0.29 degrees off the
            // negative x axis, so reversed vectors match, while (1,1) at 45 degrees does not.
            Assert.True(CurveLibrary.IsDirectionMatch(Vector3d.XAxis, new Vector3d(-2, 0.01, 0), 1));
            Assert.False(CurveLibrary.IsDirectionMatch(Vector3d.XAxis, new Vector3d(1, 1, 0), 1));

            var curves = new List<Curve>
            {
                new LineCurve(P(0, 0), P(3, 0)),
                new LineCurve(P(5, 2), P(1, 2)),
                new LineCurve(P(0, 0), P(1, 1)),
                new ArcCurve(new Arc(P(0, 0), P(1, 0.1), P(2, 0))),
                new PolylineCurve(new[] { P(0, 5), P(2, 5), P(7, 5) })
            };
            // The reference (2,0,0) need not be unit length; the reversed line at index 1 and the
            // straight three-point polyline at index 4 count as parallel, while the diagonal and
            // the slightly bowed arc do not.
            var result = CurveLibrary.FilterLinesByDirection(curves, new Vector3d(2, 0, 0), 1, true);
            Assert.Equal(new[] { 0, 1, 4 }, result.ParallelIndices);
            Assert.Equal(new[] { 2, 3 }, result.NonParallelIndices);
        }

        [Fact]
        public void FitCurveToArcsRecoversAnArc()
        {
            // An arc of radius 5 about (1,2) sweeping 120 degrees, so every fitted piece should
            // share that radius and centre.
            var arc = new Arc(new Plane(new Point3d(1, 2, 0), Vector3d.ZAxis), 5, 2 * Math.PI / 3);
            var fit = CurveLibrary.FitCurveToArcs(new ArcCurve(arc), 0.01);

            Assert.NotEmpty(fit.Arcs);
            Assert.All(fit.Radii, r => Assert.Equal(5, r, 9));
            Assert.All(fit.Centers, c => Assert.True(c.DistanceTo(arc.Center) < 1e-9));
            var whole = new ArcCurve(arc);
            var pieces = fit.Arcs.Select(a => new ArcCurve(a)).ToList();
            // The pieces must add up to the arc's length and chain end to start without gaps.
            Assert.Equal(whole.GetLength(), pieces.Sum(a => a.GetLength()), 6);
            Assert.True(pieces[0].PointAtStart.DistanceTo(whole.PointAtStart) < 1e-9);
            Assert.True(pieces[pieces.Count - 1].PointAtEnd.DistanceTo(whole.PointAtEnd) < 1e-6);
            for (int i = 0; i + 1 < pieces.Count; i++)
                Assert.True(pieces[i].PointAtEnd.DistanceTo(pieces[i + 1].PointAtStart) < 1e-6);
        }

        [Fact]
        public void FitCurveToArcsFollowsAnSCurveWithinTolerance()
        {
            Curve s = SCurve();
            // The S-curve's bend changes side, so at tolerance 0.01 more than two arcs are
            // expected.
            var fit = CurveLibrary.FitCurveToArcs(s, 0.01);

            Assert.True(fit.Arcs.Count > 2);
            var pieces = fit.Arcs.Select(a => new ArcCurve(a)).ToList();
            // Lengths agree only to one decimal place, since each arc may stray up to the
            // tolerance from the curve.
            Assert.Equal(s.GetLength(), pieces.Sum(a => a.GetLength()), 1);
            foreach (var arc in pieces)
            {
                for (int i = 0; i <= 4; i++)
                    Assert.True(Distance(s, arc.PointAt(arc.Domain.ParameterAt(i / 4.0))) <= 0.01);
            }
            Assert.True(Distance(s, pieces[0].PointAtStart) < 1e-9);
            // The first half of the curve is near the arc through its points at parameters 0, 0.25
            // and 0.5, but the whole S is far from the first fitted arc.
            Assert.True(CurveLibrary.IsArcFitWithinTolerance(s.Trim(0, 0.5), new Arc(s.PointAt(0), s.PointAt(0.25), s.PointAt(0.5)), 0.01));
            Assert.False(CurveLibrary.IsArcFitWithinTolerance(s, fit.Arcs[0], 0.01));
        }

        [Fact]
        public void FlattenAndSplitCutCrossingLinesIntoFourPieces()
        {
            Curve s = SCurve();
            // The expected lengths 4, 1, 2 and the chords starting at the S-curve's start show
            // that the 0.005 polyline step and the 0.001 line give no segments at this tolerance.
            var flat = CurveLibrary.FlattenToLineSegments(new List<Curve>
            {
                new LineCurve(P(0, 0), P(4, 0)),
                new PolylineCurve(new[] { P(0, 1), P(1, 1), P(1, 3), P(1, 3.005) }),
                new LineCurve(P(9, 9), P(9, 9.001)),
                s
            }, 0.001);
            Assert.Equal(new[] { 4.0, 1, 2 }, flat.Take(3).Select(c => Math.Round(c.GetLength(), 9)));
            Assert.All(flat, c => Assert.IsType<LineCurve>(c));
            // The freeform curve becomes chords running along it from end to end.
            var chords = flat.Skip(3).ToList();
            Assert.True(chords.Count > 10);
            Assert.Equal(s.PointAtStart, chords[0].PointAtStart);
            Assert.Equal(s.PointAtEnd, chords[chords.Count - 1].PointAtEnd);
            Assert.All(chords, c => Assert.InRange(Distance(s, c.PointAt(c.Domain.Mid)), 0, 0.001));

            // A horizontal and a vertical line cross at (1,0); each is cut there, giving 1 and 3
            // for the horizontal, then 1 and 3 for the vertical.
            var pieces = CurveLibrary.SplitCurvesByIntersections(new List<Curve>
            {
                new LineCurve(P(0, 0), P(4, 0)),
                new LineCurve(P(1, -1), P(1, 3))
            }, 0.001);
            Assert.Equal(new[] { 1.0, 3, 1, 3 }, pieces.Select(c => Math.Round(c.GetLength(), 9)));
            Assert.Equal(P(1, 0), pieces[0].PointAtEnd);
            Assert.Equal(P(1, 0), pieces[3].PointAtStart);
        }

        [Fact]
        public void MinimumBoundingRectangleFindsRotatedRectangleAndCircleSquare()
        {
            // Rotating a 4 by 2 rectangle 30 degrees about (1,1) makes its axis-aligned box
            // larger, so the minimum rectangle has to follow the rotated sides.
            var rotation = Transform.Rotation(Math.PI / 6, Vector3d.ZAxis, P(1, 1));
            var corners = new[] { P(0, 0), P(4, 0), P(4, 2), P(0, 2), P(0, 0) }.Select(p =>
            {
                p.Transform(rotation);
                return p;
            }).ToList();
            var rectangle = new PolylineCurve(corners);

            Assert.Equal(corners, CurveLibrary.ConvertCurveToPolyline(rectangle, 0.01));
            var box = CurveLibrary.CalculateMinimumBoundingRectangle(rectangle, 0.01);
            // Four corners plus the first corner repeated to close the outline.
            Assert.Equal(5, box.Count);
            Assert.All(corners, c => Assert.Contains(box, b => b.DistanceTo(c) < 1e-9));

            var circle = new ArcCurve(new Arc(new Plane(P(2, 3), Vector3d.ZAxis), 3, 2 * Math.PI));
            // Radius 3 about (2,3) at tolerance 0.01: vertices lie on the circle and each chord
            // stays at least 3 - 0.01 from the centre, keeping the sag within tolerance.
            var polygon = CurveLibrary.ConvertCurveToPolyline(circle, 0.01);
            Assert.True(polygon.Count > 8);
            Assert.All(polygon, p => Assert.Equal(3, p.DistanceTo(P(2, 3)), 9));
            for (int i = 0; i + 1 < polygon.Count; i++)
                Assert.True(new Line(polygon[i], polygon[i + 1]).DistanceTo(P(2, 3), true) >= 3 - 0.01 - 1e-9);
            // A wide circle whose chords turn little: the distance tolerance, not the angle, keeps them close.
            var wide = CurveLibrary.ConvertCurveToPolyline(new ArcCurve(new Arc(Plane.WorldXY, 450, 2 * Math.PI)), 0.1);
            for (int i = 0; i + 1 < wide.Count; i++)
                Assert.True(new Line(wide[i], wide[i + 1]).DistanceTo(Point3d.Origin, true) >= 450 - 0.1 - 1e-9);
            // A circle's minimum rectangle is a square of side 6, less up to 0.03 for chord sag; a
            // zero dot product of adjacent sides checks the right angle.
            var square = CurveLibrary.CalculateMinimumBoundingRectangle(circle, 0.01);
            var sides = Enumerable.Range(0, 4).Select(i => square[i].DistanceTo(square[i + 1])).ToList();
            Assert.All(sides, side => Assert.InRange(side, 6 - 0.03, 6 + 1e-9));
            Assert.Equal(0, (square[1] - square[0]) * (square[2] - square[1]), 9);

            // Two turns of a helix pass over the same points seen from above: still the square of its circle.
            var helix = CurveLibrary.CalculateMinimumBoundingRectangle(MathLibrary.CreateHelixAlongZ(P(0, 0), 2, 3, 2).HelixCurve, 0.01);
            // A side of 4 matches a circle of radius 2 seen from above.
            Assert.All(Enumerable.Range(0, 4), i => Assert.InRange(helix[i].DistanceTo(helix[i + 1]), 4 - 0.02, 4 + 0.01));
        }
    }
}
