/*
 * Tests the data-tree list helpers on small number trees: aligning branch lengths by padding or
 * repeating, replacing empty or invalid branches with a preset, viewing one branch or item,
 * removing a branch, and trimming the ends of lists or of the branch list. Removals renumber the
 * remaining paths to a single index; failures report an error instead of throwing.
 */
using System.Linq;
using FentaRix.Library;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Xunit;

namespace FentaRix.Tests
{
    public class ListLibraryTests
    {
        /// <summary>
        /// Branch i goes to path {0;i} and holds the given values as GH_Number.
        /// </summary>
        private static GH_Structure<IGH_Goo> Tree(params double[][] branches)
        {
            var tree = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < branches.Length; i++)
                tree.AppendRange(branches[i].Select(x => (IGH_Goo)new GH_Number(x)), new GH_Path(0, i));
            return tree;
        }

        private static double[] Values(System.Collections.Generic.List<IGH_Goo> branch)
        {
            // The cast throws if a branch holds anything but GH_Number, so this is only used on
            // number results.
            return branch.Select(g => ((GH_Number)g).Value).ToArray();
        }

        [Fact]
        public void AlignListLength_PadsOrRepeatsTheLastItem()
        {
            // Branch lengths 3 and 1, so aligning lifts the short branch to 3.
            var tree = Tree(new double[] { 1, 2, 3 }, new double[] { 4 });

            var padded = ListLibrary.AlignListLength(tree, new GH_Number(0));
            Assert.Equal(3, padded.MaxLength);
            // The pad value fills the two missing slots; the path {0;1} is kept, not renumbered.
            Assert.Equal(new double[] { 4, 0, 0 }, Values(padded.AlignedTree.Branches[1]));
            Assert.Equal("{0;1}", padded.AlignedTree.Paths[1].ToString());

            // With no pad value and the last flag true, the branch's own last item is repeated
            // instead.
            var looped = ListLibrary.AlignListLength(tree, null, true);
            Assert.Equal(new double[] { 4, 4, 4 }, Values(looped.AlignedTree.Branches[1]));
        }

        [Fact]
        public void SelectData_ReplacesEmptyAndAllInvalidBranches()
        {
            var tree = new GH_Structure<IGH_Goo>();
            // Three cases: an empty branch, one whose items are whitespace, null and NaN, and one
            // with a valid item beside a null.
            tree.AppendRange(new IGH_Goo[0], new GH_Path(0));
            tree.AppendRange(new IGH_Goo[] { new GH_String(" "), null, new GH_Number(double.NaN) }, new GH_Path(1));
            tree.AppendRange(new IGH_Goo[] { new GH_String("a"), null }, new GH_Path(2));
            var preset = new GH_String("preset");

            var result = ListLibrary.SelectData(tree, preset);

            // Assert.Same: the preset object itself becomes the single item, not a copy.
            Assert.Same(preset, Assert.Single(result.Branches[0]));
            Assert.Same(preset, Assert.Single(result.Branches[1]));
            // One valid item is enough to keep the branch whole, null included: two items.
            Assert.Equal(2, result.Branches[2].Count);
            Assert.Equal("a", ((GH_String)result.Branches[2][0]).Value);
            Assert.Null(ListLibrary.GenerateNull());
        }

        [Fact]
        public void QuickViewData_ShowsBranchOrItemAndRefusesBadIndex()
        {
            var tree = Tree(new double[] { 1, 2 }, new double[] { 3, 4, 5 });

            // A single index selects the whole branch; branch 1 has path {0;1}.
            var branch = ListLibrary.QuickViewData(tree, 1);
            Assert.True(branch.Success);
            Assert.Equal("{0;1}", branch.Path);
            Assert.Equal(new double[] { 3, 4, 5 }, Values(branch.Data));

            // Adding an item index narrows the result to that one item, 5.
            var item = ListLibrary.QuickViewData(tree, 1, 2);
            Assert.Equal(new double[] { 5 }, Values(item.Data));

            // Branch {0;1} has items 0 to 2, so 3 fails and the message names it.
            var outOfRange = ListLibrary.QuickViewData(tree, 1, 3);
            Assert.False(outOfRange.Success);
            Assert.Contains("3", outOfRange.ErrorMessage);
            // Only branches 0 and 1 exist.
            Assert.False(ListLibrary.QuickViewData(tree, 2).Success);
        }

        [Fact]
        public void RemoveBranch_CountsNegativeIndexFromTheEndAndRenumbers()
        {
            var tree = Tree(new double[] { 1 }, new double[] { 2 }, new double[] { 3 });

            // −1 counts from the end and removes the branch holding 3; the rest become {0} and
            // {1}, so branch 1 holds 2.
            var result = ListLibrary.RemoveBranch(tree, -1);
            Assert.True(result.Success);
            Assert.Equal(2, result.ResultTree.PathCount);
            Assert.Equal(new double[] { 2 }, Values(result.ResultTree.Branches[1]));
            Assert.Equal("{1}", result.ResultTree.Paths[1].ToString());

            var outOfRange = ListLibrary.RemoveBranch(tree, 3);
            Assert.False(outOfRange.Success);
            // On failure the input tree itself comes back, not a copy.
            Assert.Same(tree, outOfRange.ResultTree);
        }

        [Fact]
        public void TrimListEnds_TrimsEachBranchAndWarnsWhenTooShort()
        {
            var tree = Tree(new double[] { 1, 2, 3, 4 }, new double[] { 5, 6 });

            // Both flags drop the first and last item of each branch: {1, 2, 3, 4} becomes {2, 3},
            // while {5, 6} would be empty and is dropped with a warning naming {0;1}.
            var result = ListLibrary.TrimListEnds(tree, true, true);

            Assert.Equal(1, result.ResultTree.PathCount);
            Assert.Equal(new double[] { 2, 3 }, Values(result.ResultTree.Branches[0]));
            Assert.Contains("{0;1}", Assert.Single(result.Warnings));
        }

        [Fact]
        public void TrimTreeBranches_DropsFirstAndLastBranchAndRenumbers()
        {
            var tree = Tree(new double[] { 1 }, new double[] { 2 }, new double[] { 3 }, new double[] { 4 });

            // Dropping the first and last of four branches leaves the ones holding 2 and 3,
            // renumbered {0} and {1}.
            var result = ListLibrary.TrimTreeBranches(tree, true, true);

            Assert.True(result.Success);
            Assert.Equal(new[] { "{0}", "{1}" }, result.ResultTree.Paths.Select(p => p.ToString()));
            Assert.Equal(new double[] { 3 }, Values(result.ResultTree.Branches[1]));
        }
    }
}
