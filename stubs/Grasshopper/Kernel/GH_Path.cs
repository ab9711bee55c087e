// Stand-in for Grasshopper (the plug-in host of Rhino, not served here): the data tree's path.
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    /// <summary>
    /// The address of one branch in a data tree, such as {0;1}.
    /// </summary>
    public class GH_Path
    {
        private readonly int[] indices;

        public GH_Path(params int[] indices)
        {
            this.indices = (int[])indices.Clone();
        }

        public override string ToString()
        {
            return "{" + string.Join(";", indices) + "}";
        }

        public override bool Equals(object obj)
        {
            return obj is GH_Path other && indices.SequenceEqual(other.indices);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
