/*
 * Unit tests for the static TreasureLibrary helpers, run with xUnit. They cover text and type
 * lookup for objects in a Rhino document, clock strings built from format strings, a
 * rounded-rectangle GDI+ path, and colour generation (seeded random, rainbow, gradient and HSV).
 * Each test builds its own inputs and shares no state, except that the first one replaces
 * RhinoDoc.ActiveDoc.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FentaRix.Library;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace FentaRix.Tests
{
    public class TreasureLibraryTests
    {
        [Fact]
        public void GetObjectsInfo_NamesTypesAndTextsOfTheActiveDocument()
        {
            var doc = new RhinoDoc();
            // GetObjectsInfo receives only ids, so the document has to be active before the call
            // for those ids to resolve.
            RhinoDoc.ActiveDoc = doc;
            // The last id is a fresh Guid that is not in the document, so its entry should have an
            // empty type and text and a message naming that id.
            var ids = new List<Guid>
            {
                doc.Objects.Add(new TextDot("dot", new Point3d(1, 2, 3))),
                doc.Objects.Add(new TextEntity { PlainText = "text" }),
                doc.Objects.Add(new Leader { PlainText = "leader" }),
                doc.Objects.Add(new Rhino.Geometry.Point(Point3d.Origin)),
                doc.Objects.Add(new LineCurve(Point3d.Origin, new Point3d(1, 0, 0))),
                Guid.NewGuid()
            };

            var infos = TreasureLibrary.GetObjectsInfo(ids);

            // Point and curve objects get a type name but empty text, because only dots, text and
            // leaders carry text content.
            Assert.Equal(new[] { "TextDot", "Text", "Leader", "Point", "Curve", "" }, infos.Select(i => i.TypeName));
            Assert.Equal(new[] { "dot", "text", "leader", "", "", "" }, infos.Select(i => i.TextContent));
            Assert.Contains(ids[5].ToString(), infos[5].Message);

            var leader = doc.Objects.FindId(ids[2]);
            var line = doc.Objects.FindId(ids[4]);
            Assert.True(TreasureLibrary.IsTextType(leader));
            Assert.False(TreasureLibrary.IsTextType(line));
            Assert.Equal("leader", TreasureLibrary.GetTextContent(leader));
            Assert.Equal("Leader", TreasureLibrary.GetObjectTypeName(leader));
            Assert.Equal("Text", TreasureLibrary.GetObjectTypeName(doc.Objects.FindId(ids[1])));
        }

        [Fact]
        public void CurrentTimeAndDateFollowTheirFormats()
        {
            Assert.Matches(@"^\d{2}:\d{2}$", TreasureLibrary.GetCurrentTime("HH:mm"));
            // An empty format string falls back to an hours:minutes:seconds layout.
            Assert.Matches(@"^\d{2}:\d{2}:\d{2}$", TreasureLibrary.GetCurrentTime(""));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), TreasureLibrary.GetCurrentDate());
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", TreasureLibrary.GetCurrentDateTime());
        }

        [Fact]
        public void CreateRoundedRectanglePath_IsClosedWithinTheBounds()
        {
            // The bounds give a bottom of 20 + 24 = 44, and a radius of 5 rounds each corner.
            var bounds = new RectangleF(10, 20, 100, 24);

            using (var path = TreasureLibrary.CreateRoundedRectanglePath(bounds, 5))
            {
                var box = path.GetBounds();
                Assert.Equal(bounds.X, box.X, 3);
                Assert.Equal(bounds.Bottom, box.Bottom, 3);
                Assert.Equal(bounds.Width, box.Width, 3);
                // In GDI+ path types, the 0x80 flag marks the point that closes a subpath.
                Assert.True(path.PathTypes.Last() >= 0x80, "the last point closes the figure");
                // The point (10.5, 20.5) lies in the corner square but outside the radius-5 arc,
                // while (60, 32) is the centre.
                Assert.False(path.IsVisible(10.5f, 20.5f), "the corner is rounded off");
                Assert.True(path.IsVisible(60, 32));
            }
        }

        [Fact]
        public void RandomColors_RepeatForASeedAndStayInTheBrightnessRange()
        {
            // Using seed 7 twice must give identical lists, and each channel stays at or above 100
            // and below 200.
            var first = TreasureLibrary.GenerateRandomColors(20, 7, 100, 200);

            Assert.Equal(first, TreasureLibrary.GenerateRandomColors(20, 7, 100, 200));
            Assert.All(first, c => Assert.True(new[] { c.R, c.G, c.B }.All(v => v >= 100 && v < 200)));
            Assert.Equal(5, TreasureLibrary.GenerateRandomColors(5).Count);

            var assigned = TreasureLibrary.AssignRandomColors(10, 3, 1);
            Assert.Equal(3, assigned.Colors.Count);
            Assert.Equal(10, assigned.AssignedColors.Count);
            Assert.All(assigned.AssignedColors, c => Assert.Contains(c, assigned.Colors));
            // Asking for zero colours still yields a palette of one colour.
            Assert.Single(TreasureLibrary.AssignRandomColors(4, 0, 1).Colors);
        }

        [Fact]
        public void RainbowGradientAndHsvColors()
        {
            var rainbow = TreasureLibrary.GenerateRainbowColors(3);
            // Rebuilding each colour from R, G and B ignores alpha, so only the hue steps are
            // compared.
            Assert.Equal(new[] { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255) }, rainbow.Select(c => Color.FromArgb(c.R, c.G, c.B)));

            var gradient = TreasureLibrary.GenerateGradientColors(Color.FromArgb(0, 100, 200), Color.FromArgb(200, 100, 0), 5);
            Assert.Equal(Color.FromArgb(0, 100, 200), gradient[0]);
            // Index 2 of 5 is halfway along, so red is (0+200)/2 = 100 and blue is (200+0)/2 =
            // 100.
            Assert.Equal(Color.FromArgb(100, 100, 100), gradient[2]);
            Assert.Equal(Color.FromArgb(200, 100, 0), gradient[4]);

            // With value 1 and saturation 0.5, the low channel is 255 × 0.5 = 127.5, which becomes
            // 127, and hue 0.5 puts it in red.
            Assert.Equal(Color.FromArgb(127, 255, 255), TreasureLibrary.ColorFromHSV(0.5, 0.5, 1.0));
        }
    }
}
