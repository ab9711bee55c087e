// Stand-in for RhinoCommon (Rhino's SDK, not served here): the geometry base classes and the simple geometry types.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime
{
    public abstract class CommonObject : IDisposable
    {
        /// <summary>
        /// Fixed at true here, unlike RhinoCommon, which checks the underlying object.
        /// </summary>
        public virtual bool IsValid => true;

        /// <summary>
        /// Does nothing in this stub; RhinoCommon's Dispose frees the native object.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Rhino.Geometry
{
    public abstract class GeometryBase : Rhino.Runtime.CommonObject
    {
        public abstract GeometryBase Duplicate();

        /// <summary>
        /// The world-aligned box around the geometry.
        /// </summary>
        public abstract BoundingBox GetBoundingBox(bool accurate);

        /// <summary>
        /// The box around the geometry, aligned with a plane's axes and given in that plane's coordinates.
        /// </summary>
        public BoundingBox GetBoundingBox(Plane plane)
        {
            var copy = Duplicate();
            copy.Transform(Rhino.Geometry.Transform.PlaneToPlane(plane, Plane.WorldXY));
            return copy.GetBoundingBox(true);
        }

        public abstract bool Transform(Transform xform);
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; set; }

        public override GeometryBase Duplicate() => new Point(Location);

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);

        public override bool Transform(Transform xform)
        {
            var p = Location;
            p.Transform(xform);
            Location = p;
            return true;
        }
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location)
        {
            Text = text;
            Point = location;
        }

        public string Text { get; set; }
        internal Point3d Point { get; set; }

        public override GeometryBase Duplicate() => new TextDot(Text, Point);

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);

        public override bool Transform(Transform xform)
        {
            var p = Point;
            p.Transform(xform);
            Point = p;
            return true;
        }
    }

    public class Mesh : GeometryBase
    {
        public Mesh()
        {
        }

        public MeshVertexList Vertices { get; } = new MeshVertexList();

        public override GeometryBase Duplicate()
        {
            var copy = new Mesh();
            copy.Vertices.AddRange(Vertices);
            return copy;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                var p = Vertices[i];
                p.Transform(xform);
                Vertices[i] = p;
            }
            return true;
        }
    }

    public class MeshVertexList : List<Point3d>
    {
        public new int Add(Point3d vertex)
        {
            base.Add(vertex);
            return Count - 1;
        }
    }

    /// <summary>
    /// A subdivision object; FentaRix only recognises its type.
    /// </summary>
    public class SubD : GeometryBase
    {
        public override GeometryBase Duplicate() => new SubD();

        /// <summary>
        /// Gives an empty box, and Transform below changes nothing yet returns true; Rhino measures
        /// and moves a real SubD.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Empty;

        public override bool Transform(Transform xform) => true;
    }

    /// <summary>
    /// An annotation: its text, at a point.
    /// </summary>
    public abstract class AnnotationBase : GeometryBase
    {
        public string PlainText { get; set; }

        internal Plane Plane { get; set; } = Plane.WorldXY;

        public override GeometryBase Duplicate()
        {
            var copy = (AnnotationBase)MemberwiseClone();
            return copy;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Plane.Origin, Plane.Origin);

        /// <summary>
        /// Only the origin moves and the axes stay as they were, while Rhino also turns and scales
        /// an annotation's plane.
        /// </summary>
        public override bool Transform(Transform xform)
        {
            var origin = Plane.Origin;
            origin.Transform(xform);
            Plane = new Plane(origin, Plane.XAxis, Plane.YAxis);
            return true;
        }
    }

    public class TextEntity : AnnotationBase
    {
    }

    public class Leader : AnnotationBase
    {
    }

    public class LinearDimension : AnnotationBase
    {
    }

    public class AngularDimension : AnnotationBase
    {
    }

    public class RadialDimension : AnnotationBase
    {
    }
}
