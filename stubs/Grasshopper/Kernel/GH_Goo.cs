// Stand-in for Grasshopper (the plug-in host of Rhino, not served here): the goo wrappers of tree items.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// An item of a data tree.
    /// </summary>
    public interface IGH_Goo
    {
    }

    /// <summary>
    /// An item of a data tree wrapping one value.
    /// </summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public override string ToString()
        {
            return Value == null ? "Null" : Value.ToString();
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String(string value) : base(value) { }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number(double value) : base(value) { }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer(int value) : base(value) { }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean(bool value) : base(value) { }
    }

    public class GH_Point : GH_Goo<Point3d>
    {
        public GH_Point(Point3d value) : base(value) { }
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector(Vector3d value) : base(value) { }
    }

    public class GH_Curve : GH_Goo<Curve>
    {
        public GH_Curve(Curve value) : base(value) { }
    }

    public class GH_Surface : GH_Goo<Brep>
    {
        public GH_Surface(Brep value) : base(value) { }
    }

    public class GH_Brep : GH_Goo<Brep>
    {
        public GH_Brep(Brep value) : base(value) { }
    }

    public class GH_Mesh : GH_Goo<Mesh>
    {
        public GH_Mesh(Mesh value) : base(value) { }
    }
}
