/*
 * Drives a TreeListView over the sample tree of 15 nodes, whose top-level nodes are A, B and C.
 * Tests cover drawing, scrolling, expanding, and single and multiple selection. Drawn hooks
 * FilterNodeColumns to record which rows each paint draws and in what order. Selected lists the
 * selection in collection order. Rows are assumed to be 18 pixels high, with a 20-pixel header and
 * three 100-pixel columns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FenraNo.Example;
using Xunit;

namespace FenraNo.Tests
{
	public class TreeListViewTests
	{
		static List<string> Drawn(TreeListView view)
		{
			List<string> drawn = new List<string>();
			// Replaces any existing FilterNodeColumns hook; each paint calls it once for each
			// drawn row, top to bottom.
			view.FilterNodeColumns = node => drawn.Add(node.Text);
			Ui.Paint(view);
			return drawn;
		}

		static string[] Selected(TreeListView view)
		{
			SelectedTreeListNodeCollection nodes = view.SelectedNodes;
			return Enumerable.Range(0, nodes.Count).Select(i => nodes[i].Text).ToArray();
		}

		[Fact]
		public void TreeDrawsVisibleNodesInOrderWithIndentBoxesIconsAndSubItems()
		{
			SampleTree tree = Ui.Tree();
			TreeListView view = Ui.View<TreeListView>(tree);
			ImageList icons = new ImageList();
			Bitmap icon = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(icon))
				g.Clear(Color.Red);
			icons.Images.Add(icon);
			view.SmallImageList = icons;
			Ui.Node(tree, "A").Expand();
			using (Form form = Ui.Show(view, 400, 300))
			{
				// A is expanded, so its children show, but the children of the collapsed A1 do
				// not.
				Assert.Equal(new[] { "A", "A1", "A2", "B", "C" }, Drawn(view));
				// A child is indented to the right of its parent.
				Assert.True(Ui.At(view, Ui.Node(tree, "A1")).X > Ui.At(view, Ui.Node(tree, "A")).X);
				// Plus boxes on the nodes with children only.
				Ui.At(view, Ui.Node(tree, "A1"), "pmRects");
				Assert.Throws<ArgumentException>(() => Ui.At(view, Ui.Node(tree, "A2"), "pmRects"));

				Bitmap shot = Ui.Paint(view);
				Point a = Ui.At(view, Ui.Node(tree, "A"));
				// The red icon is drawn somewhere to the left of A's row point.
				Assert.Contains(Enumerable.Range(0, a.X), x => shot.GetPixel(x, a.Y).ToArgb() == Color.Red.ToArgb());
				Assert.True(Ui.Inked(shot, new Rectangle(104, a.Y - 6, 90, 12), view.BackColor), "sub item in column 1");
				// Nothing is drawn in the empty area below the last row.
				Assert.False(Ui.Inked(shot, new Rectangle(104, Ui.At(view, Ui.Node(tree, "C")).Y + 12, 290, 40), view.BackColor));
			}
		}

		[Fact]
		public void ScrollRangeFollowsTheVisibleRows()
		{
			SampleTree tree = Ui.Tree();
			TreeListView view = Ui.View<TreeListView>(tree);
			using (Form form = Ui.Show(view, 400, 20 + 18 * 6))
			{
				VScrollBar bar = Ui.Get<VScrollBar>(view, "vScrollBar");
				// Three rows fit in a six-row view, so the bar is hidden; after ExpandAll, 15 rows
				// give a maximum of 15*18-1.
				Assert.False(bar.Visible);
				view.ExpandAll();
				Assert.True(bar.Visible);
				Assert.Equal(15 * 18 - 1, bar.Maximum);
				Assert.Equal(15, tree.Rows(true).Count);
				view.CollapseAll();
				Assert.False(bar.Visible);
				Assert.Equal(new[] { "A", "B", "C" }, Drawn(view));
			}
		}

		[Fact]
		public void PlusBoxKeysAndDoubleClickExpandAndCollapse()
		{
			SampleTree tree = Ui.Tree();
			TreeListView view = Ui.View<TreeListView>(tree);
			TreeListNode a = Ui.Node(tree, "A");
			using (Form form = Ui.Show(view, 400, 300))
			{
				Drawn(view);
				int bY = Ui.At(view, Ui.Node(tree, "B")).Y;
				// Clicking A's plus box expands it, and B moves down by the two new rows A1 and
				// A2.
				Ui.Click(view, Ui.At(view, a, "pmRects"));
				Assert.Equal(new[] { "A", "A1", "A2", "B", "C" }, Drawn(view));
				Assert.Equal(bY + 2 * 18, Ui.At(view, Ui.Node(tree, "B")).Y);

				// A is selected first so that Left and Right act on it; a double click toggles it
				// back to collapsed.
				Ui.Click(view, Ui.At(view, a));
				Ui.Key(view, Keys.Left);
				Assert.False(a.IsExpanded);
				Ui.Key(view, Keys.Right);
				Assert.True(a.IsExpanded);
				Ui.Click(view, Ui.At(view, a), MouseButtons.Left, 2);
				Assert.False(a.IsExpanded);

				// The first F5 leaves only the top-level rows, and the second shows all 15.
				Ui.Key(view, Keys.F5);
				Assert.Equal(new[] { "A", "B", "C" }, Drawn(view));
				Ui.Key(view, Keys.F5);
				Assert.Equal(15, Drawn(view).Count);
			}
		}

		[Fact]
		public void ClickKeysAndSettersSelectOneNode()
		{
			SampleTree tree = Ui.Tree();
			TreeListView view = Ui.View<TreeListView>(tree);
			int changed = 0;
			view.SelectedItemChanged = (s, e) => changed++;
			using (Form form = Ui.Show(view, 400, 300))
			{
				TreeListNode current = null;
				// Up with nothing selected selects nothing; Down then picks the first row, and Up
				// on the first row keeps it.
				Ui.Key(view, Keys.Up);
				view.GetCurrentNode(ref current);
				Assert.Null(current);
				Ui.Key(view, Keys.Down);
				Assert.Equal(new[] { "A" }, Selected(view));
				Ui.Key(view, Keys.Up);
				Assert.Equal(new[] { "A" }, Selected(view));

				changed = 0;
				Drawn(view);
				Ui.Click(view, Ui.At(view, Ui.Node(tree, "C")));
				// A click that selects C raises SelectedItemChanged exactly once.
				Assert.Equal(1, changed);
				Assert.Equal(new[] { "C" }, Selected(view));
				view.GetCurrentNode(ref current);
				Assert.Same(Ui.Node(tree, "C"), current);
				// SelectedIndex is the node's position among all nodes, not among the visible
				// rows.
				Assert.Equal(tree.Rows(false).IndexOf(current), view.SelectedIndex);
				Ui.Key(view, Keys.Down);
				// Down on the last visible row keeps C selected.
				Assert.Equal(new[] { "C" }, Selected(view));

				// A click below the last row clears the selection and sets SelectedIndex to -1.
				Ui.Click(view, 200, 250);
				Assert.Empty(Selected(view));
				Assert.Equal(-1, view.SelectedIndex);

				// Index 5 in full order (A, A1, A1a, A1b, A2, B) is B.
				view.SelectedIndex = 5;
				Assert.Equal(new[] { "B" }, Selected(view));
				Ui.Node(tree, "B").Expand();
				// SelectedRow counts visible rows: A, B, B1, so row 2 is B1.
				view.SelectedRow = 2;
				Assert.Equal(new[] { "B1" }, Selected(view));
			}
		}

		[Fact]
		public void SelectedNodeUnderCollapsedParentsIsExpandedToAndScrolledIntoView()
		{
			SampleTree tree = Ui.Tree();
			TreeListView view = Ui.View<TreeListView>(tree);
			view.EnsureVisible = true;
			using (Form form = Ui.Show(view, 400, 20 + 18 * 6))
			{
				view.SelectedNode = Ui.Node(tree, "C1b");
				// Selecting a hidden node expands each collapsed ancestor down to it.
				Assert.True(Ui.Node(tree, "C").IsExpanded && Ui.Node(tree, "C1").IsExpanded);
				Assert.Contains("C1b", Drawn(view));
				// Seven rows in a view of six: the scroll stops at the last page.
				Assert.Equal(18, Ui.Get<VScrollBar>(view, "vScrollBar").Value);

				view.SelectedNode = Ui.Node(tree, "A");
				// Selecting a node above the view scrolls back to the top.
				Assert.Equal(0, Ui.Get<VScrollBar>(view, "vScrollBar").Value);
			}
		}

		[Fact]
		public void CtrlAndShiftPickSeveralNodesInTreeOrder()
		{
			SampleTree tree = Ui.Tree();
			TreeListView view = Ui.View<TreeListView>(tree);
			view.MultiSelect = true;
			view.ExpandAll();
			using (Form form = Ui.Show(view, 400, 400))
			{
				Drawn(view);
				Ui.Click(view, Ui.At(view, Ui.Node(tree, "B")));
				// Holding Ctrl makes each click toggle one node, so the second click on B removes
				// the B picked by the plain click.
				Ui.Key(view, Keys.ControlKey | Keys.Control);
				Ui.Click(view, Ui.At(view, Ui.Node(tree, "A1a")));
				Ui.Click(view, Ui.At(view, Ui.Node(tree, "C")));
				Ui.Click(view, Ui.At(view, Ui.Node(tree, "B")));
				Assert.Equal(new[] { "A1a", "C" }, Selected(view));
				// Releases Ctrl.
				Ui.Key(view, Keys.ControlKey);

				// A plain click sets A1b as the anchor; with Shift, a click selects every visible
				// row from the anchor to the clicked node.
				Ui.Click(view, Ui.At(view, Ui.Node(tree, "A1b")));
				Ui.Key(view, Keys.ShiftKey | Keys.Shift);
				Ui.Click(view, Ui.At(view, Ui.Node(tree, "B1")));
				Assert.Equal(new[] { "A1b", "A2", "B", "B1" }, Selected(view));
				Ui.Click(view, Ui.At(view, Ui.Node(tree, "A")));
				// Clicking above the anchor gives the range from A down to A1b.
				Assert.Equal(new[] { "A", "A1", "A1a", "A1b" }, Selected(view));
				Ui.Key(view, Keys.Down | Keys.Shift);
				// Shift+Down moves the far end from A to A1, leaving A1 to A1b.
				Assert.Equal(new[] { "A1", "A1a", "A1b" }, Selected(view));

				Ui.Key(view, Keys.ShiftKey);
				// Once Shift is released, a click selects only C.
				Ui.Click(view, Ui.At(view, Ui.Node(tree, "C")));
				Assert.Equal(new[] { "C" }, Selected(view));
			}
		}

		[Fact]
		public void ControlInACellSitsThereAndSelectsItsNode()
		{
			SampleTree tree = Ui.Tree();
			TreeListView view = Ui.View<TreeListView>(tree);
			TreeListNode a1 = Ui.Node(tree, "A1");
			CheckBox check = new CheckBox();
			// SubItems[0] is column 1, which spans x 100 to 200.
			a1.SubItems[0].ItemControl = check;
			Ui.Node(tree, "A").Expand();
			using (Form form = Ui.Show(view, 400, 300))
			{
				Drawn(view);
				Point row = Ui.At(view, a1);
				// Drawing the row places the control on the view, inside column 1 and across the
				// row.
				Assert.Same(view, check.Parent);
				Assert.InRange(check.Left, 100, 200);
				Assert.InRange(row.Y, check.Top, check.Bottom);

				// A mouse down on the control is passed up through the sub item and selects A1.
				Ui.Call(check, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
				Assert.Equal(new[] { "A1" }, Selected(view));

				Ui.Node(tree, "A").Collapse();
				Drawn(view);
				// Once A1's row is no longer drawn, the control is taken off the view.
				Assert.Null(check.Parent);
			}
		}

		[Fact]
		public void NodeWithASubItemForEveryColumnDrawsTheOnesWithAColumn()
		{
			SampleTree tree = Ui.Tree();
			// D has three sub items but the view has only two columns after Name, so the third has
			// no column.
			TreeListNode d = tree.Add(tree.Root, "D", "one", "two", "three");
			TreeListView view = Ui.View<TreeListView>(tree);
			using (Form form = Ui.Show(view, 400, 300))
			{
				Assert.Equal(new[] { "A", "B", "C", "D" }, Drawn(view));
				Bitmap shot = Ui.Paint(view);
				Point row = Ui.At(view, d);
				// The second sub item is drawn in the last column, starting near x = 200.
				Assert.True(Ui.Inked(shot, new Rectangle(204, row.Y - 6, 90, 12), view.BackColor), "sub item in the last column");
				// Nothing is drawn past the last column, where the third sub item would go.
				Assert.False(Ui.Inked(shot, new Rectangle(304, row.Y - 9, 90, 18), view.BackColor));
				Ui.Click(view, row);
				Assert.Equal(new[] { "D" }, Selected(view));
			}
		}

		[Fact]
		public void ScrolledTreeDrawsFromTheTopVisibleRowAndUpEntersTheExpandedSibling()
		{
			SampleTree tree = Ui.Tree();
			TreeListView view = Ui.View<TreeListView>(tree);
			view.ExpandAll();
			using (Form form = Ui.Show(view, 400, 20 + 18 * 6))
			{
				// Scrolling by three rows makes A1b, the fourth row in full order, the first row
				// drawn.
				Ui.Get<VScrollBar>(view, "vScrollBar").Value = 3 * 18;
				Assert.Equal(new[] { "A1b", "A2", "B", "B1", "B1a", "B1b" }, Drawn(view));

				view.SelectedNode = Ui.Node(tree, "A2");
				// Up from A2 goes to A1b, the last visible descendant of the expanded sibling A1,
				// rather than to A1 itself.
				Ui.Key(view, Keys.Up);
				Assert.Equal(new[] { "A1b" }, Selected(view));
			}
		}
	}
}
