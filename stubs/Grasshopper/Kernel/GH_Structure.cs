// Stand-in for Grasshopper (the plug-in host of Rhino, not served here): the data tree.
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>
    /// A data tree: branches of items, each under its own path, kept in the order their paths were first used.
    /// </summary>
    public class GH_Structure<T> where T : IGH_Goo
    {
        private readonly List<GH_Path> paths = new List<GH_Path>();
        private readonly List<List<T>> branches = new List<List<T>>();

        public int PathCount => paths.Count;

        public IList<GH_Path> Paths => paths.AsReadOnly();

        public IList<List<T>> Branches => branches.AsReadOnly();

        /// <summary>
        /// True when no branch holds an item.
        /// </summary>
        public bool IsEmpty => branches.All(b => b.Count == 0);

        public void Append(T item, GH_Path path)
        {
            Branch(path).Add(item);
        }

        public void AppendRange(IEnumerable<T> items, GH_Path path)
        {
            Branch(path).AddRange(items);
        }

        private List<T> Branch(GH_Path path)
        {
            int index = paths.IndexOf(path);
            if (index >= 0)
                return branches[index];
            paths.Add(path);
            branches.Add(new List<T>());
            return branches[branches.Count - 1];
        }
    }
}
