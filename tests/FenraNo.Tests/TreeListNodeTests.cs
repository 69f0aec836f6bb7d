/*
 * Checks the node queries that TreeListNode answers through the delegates SampleTree installs:
 * level, counts, row numbers, hit tests, ordering and path. The tree from Ui.Tree() has A, B and C
 * at the top level. A holds A1 and A2, and A1 holds A1a and A1b.
 */
using System.Windows.Forms;
using FenraNo.Example;
using Xunit;

namespace FenraNo.Tests
{
	public class TreeListNodeTests
	{
		[Fact]
		public void NodeQueriesAreComputedFromTheTreeHandedIn()
		{
			SampleTree tree = Ui.Tree();
			TreeListNode a = Ui.Node(tree, "A"), b = Ui.Node(tree, "B");
			a.Expand();
			// Children of the hidden root are at level 0.
			Assert.Equal(0, a.Level());
			Assert.Equal(2, Ui.Node(tree, "A1b").Level());
			Assert.Equal(2, a.ChildrenCount);
			// Counts A itself plus its two children; the children of the collapsed A1 are not
			// counted.
			Assert.Equal(3, a.VisibleNodeCount);
			// Visible rows are A, A1, A2, B, so B is at 3.
			Assert.Equal(3, b.RowNumber(true));
			// In full tree order, A, A1, A1a, A1b and A2 come before B.
			Assert.Equal(5, b.RowNumber(false));

			ListViewItem item = a.GetListViewItem();
			// The list view item copies the node text and each sub item's text in column order.
			Assert.Equal(new[] { "A", "A one", "A two" }, new[] { item.Text, item.SubItems[1].Text, item.SubItems[2].Text });

			a.ExpandAll();
			Assert.True(Ui.Node(tree, "A1").IsExpanded);
			// With A1 expanded as well, A1a and A1b join the count: 5.
			Assert.Equal(5, a.VisibleNodeCount);
			a.CollapseAll();
			Assert.False(a.IsExpanded || Ui.Node(tree, "A1").IsExpanded);
			a.Toggle();
			Assert.True(a.IsExpanded);
		}

		[Fact]
		public void GetNodeAtCountsRowsFromOneUnderTheRootAndSkipsCollapsedChildren()
		{
			SampleTree tree = Ui.Tree();
			Ui.Node(tree, "A").Expand();
			TreeListNode found = null;
			// Rows: A, A1, A2, B, C; the children of the collapsed A1 and B take none.
			Assert.True(tree.Root.GetNodeAt(3, 0, ref found));
			Assert.Same(Ui.Node(tree, "A2"), found);
			Assert.True(tree.Root.GetNodeAt(5, 0, ref found));
			Assert.Same(Ui.Node(tree, "C"), found);
			// With rows of 18 pixels, y = 4*18+10 falls in row 4, which is B.
			Assert.True(tree.Root.GetNodeAt(4 * 18 + 10, 0, 18, ref found));
			Assert.Same(Ui.Node(tree, "B"), found);
			Assert.False(tree.Root.GetNodeAt(6, 0, ref found));
			Assert.Null(found);
			// A's rows A, A1, A2 lie one row below its offset, as GetNodeAt counts them.
			TreeListNode a = Ui.Node(tree, "A");
			// 3*18 still falls on A's last row, A2, while 4*18 already reaches B.
			Assert.True(a.IsNodeAt(3 * 18, 0, 18));
			Assert.False(a.IsNodeAt(4 * 18, 0, 18));
		}

		[Fact]
		public void CompareToOrdersSiblingsEitherWay()
		{
			SampleTree tree = Ui.Tree();
			TreeListNode a = Ui.Node(tree, "A"), c = Ui.Node(tree, "C");
			// A comes before its sibling C.
			Assert.Equal(-1, a.CompareTo(c));
			Assert.Equal(1, c.CompareTo(a));
			Assert.Equal(0, c.CompareTo(c));
		}

		[Fact]
		public void FullPathJoinsTheTextsBelowTheRoot()
		{
			SampleTree tree = Ui.Tree();
			// Texts below the root are joined with a backslash, and the root's own path is empty.
			Assert.Equal("A\\A1\\A1a", Ui.Node(tree, "A1a").FullPath);
			Assert.Equal("", tree.Root.FullPath);
		}
	}
}
