// Plays the host's part: makes input as a Grasshopper component would, calls FentaRix jobs and prints what comes back.
using System;
using System.Linq;
using FentaRix.Library;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace FentaRix.Example
{
    public static class Program
    {
        public static void Main()
        {
            // Two branches of unequal length go in, three numbers under path {0;0} and one string
            // under {0;1}, so the call below receives branch lengths 3 and 1.
            var tree = new GH_Structure<IGH_Goo>();
            tree.AppendRange(new IGH_Goo[] { new GH_Number(1), new GH_Number(2), new GH_Number(3) }, new GH_Path(0, 0));
            tree.AppendRange(new IGH_Goo[] { new GH_String("a") }, new GH_Path(0, 1));

            var aligned = ListLibrary.AlignListLength(tree, new GH_String("pad"));
            Console.WriteLine($"AlignListLength: longest branch {aligned.MaxLength}");
            // GH_Structure adds each new path and its branch together, so Paths[i] is the path of
            // Branches[i].
            for (int i = 0; i < aligned.AlignedTree.PathCount; i++)
                Console.WriteLine($"  {aligned.AlignedTree.Paths[i]}: {string.Join(", ", aligned.AlignedTree.Branches[i])}");

            var helix = MathLibrary.CreateHelixAlongZ(Point3d.Origin, 2.0, 3.0, 2);
            // The F3 format prints the curve length with three decimals.
            Console.WriteLine($"CreateHelixAlongZ: {helix.SamplePoints.Count} sample points, curve length {helix.HelixCurve.GetLength():F3}");
        }
    }
}
