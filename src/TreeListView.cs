/*
 * Shows a tree of nodes as rows of a multi-column list: each visible node under the root is drawn
 * with indent, dotted connector lines, a plus/minus box, an icon, its text and its sub items.
 * Every paint records the rectangle of each drawn row and each plus/minus box in two dictionaries,
 * and mouse clicks are hit-tested against those, so hit-testing always reflects the last paint.
 * Selection lives in the nodes' Selected and Focused flags, in currNode (the node that keys and
 * clicks act on), in firstSelectedNode (the anchor of a range) and in the base selectedIndices
 * list. Up and down walk the visible nodes through GetPriorNode and GetNextNode, left and right
 * collapse or expand, and F5 switches between expanding and collapsing everything. Optional
 * delegates let the host map indices or rows to nodes, clear the selection itself, or adjust a
 * node's columns just before it is drawn.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;

namespace FenraNo
{
	public class TreeListView : ContainerListView
	{
		/// <summary>
		/// Maps each plus/minus box drawn in the last paint to its node. RenderRows clears it,
		/// RenderPlus fills it and NodePlusClicked reads it.
		/// </summary>
		protected ListDictionary	pmRects;
		/// <summary>
		/// Maps the text rectangle of each row drawn in the last paint to its node. RenderNodeRows
		/// fills it, and NodeInNodeRow and NodeAtYPos search it; a second node with an equal
		/// rectangle is not added.
		/// </summary>
		protected ListDictionary	nodeRowRects;

		protected Bitmap			minusBitmap;
		protected Bitmap			plusBitmap;
		/// <summary>
		/// The node that arrow keys move and clicks land on; MakeSelectedVisible scrolls to it, and
		/// a Range selection runs from firstSelectedNode to it.
		/// </summary>
		protected TreeListNode		currNode;
		/// <summary>
		/// Anchor of a range selection. It moves on every selection in Single mode, but in the
		/// other modes it is only set while it is still null.
		/// </summary>
		protected TreeListNode		firstSelectedNode;
		/// <summary>
		/// Root set through RootNode; its children are the top-level rows. Selection, counting and
		/// expand/collapse all start from it, and null means there is nothing to show.
		/// </summary>
		protected TreeListNode		virtualParent;

		protected System.ComponentModel.Container
									components = null;
		/// <summary>
		/// Raised through OnSelectedItemChanged after each selection change made by code, keys or
		/// mouse.
		/// </summary>
		public EventHandler			SelectedItemChanged;
		/// <summary>
		/// The SelectedIndex setter uses this to turn an index into a node; without it, setting
		/// SelectedIndex only clears the selection.
		/// </summary>
		public QueryTreeListNodeDelegate
									QueryTreeListNode;
		/// <summary>
		/// Same role for the SelectedRow setter, which passes a row number.
		/// </summary>
		public QueryTreeListNodeAtRowDelegate
									QueryTreeListNodeAtRow;
		protected QueryTreeListNodeDelegate
									treeListNodeQueryHandler;
		/// <summary>
		/// Called on each node just before it is drawn in RenderRows.
		/// </summary>
		public FilterNodeColumnsDelegate
									FilterNodeColumns;
		/// <summary>
		/// When set, replaces the recursive UnselectNodes(virtualParent) that clears the old
		/// selection before each new one.
		/// </summary>
		public UnselectAllNodesDelegate
									UnselectAllNodes;

		/// <summary>
		/// Pixels per tree level; a node's left offset is indent * level, so level 2 at the default
		/// 16 starts 32 pixels in.
		/// </summary>
		protected int				indent;
		protected int				vSize;
		protected int				hSize;
		/// <summary>
		/// Number of rows actually drawn by the last RenderRows, counted after the off-screen
		/// checks in RenderNodeRows.
		/// </summary>
		protected int				rendCount;
		/// <summary>
		/// Value stored through ItemCount; OnLeftRightKeys acts only while it is above zero.
		/// </summary>
		protected uint				totalNodeCount;

		protected bool				showLines;
		protected bool				showRootLines;
		protected bool				showPlusMinus;
		/// <summary>
		/// When true, the plus/minus box is drawn even for nodes with no children.
		/// </summary>
		protected bool				alwaysShowPM;
		/// <summary>
		/// When true, a double click on a row body does not toggle the node in Single or Selective
		/// mode.
		/// </summary>
		protected bool				mouseActivate;
		/// <summary>
		/// Decides what F5 does next: true expands everything, false collapses everything. It
		/// starts false, so the first F5 collapses.
		/// </summary>
		protected bool				allCollapsed;
		protected bool				visualStyle;

		/// <summary>
		/// Lines, root lines and plus/minus boxes start on and the indent is 16; every other flag
		/// starts false.
		/// </summary>
		public TreeListView() : base()
		{
			pmRects			= new ListDictionary();
			nodeRowRects	= new ListDictionary();
			indent			= 16;
			showLines		= true;
			showRootLines	= true;
			showPlusMinus	= true;
		}

		public void CollapseAll()
		{
			// Without a root nothing happens, and allCollapsed keeps its value. The scroll bars
			// are recomputed because the number of visible rows shrinks.
			if (virtualParent != null)
			{
				virtualParent.CollapseAll();
				allCollapsed	= true;
				AdjustScrollBars();
				this.Invalidate();
			}
		}

		public void ExpandAll()
		{
			if (virtualParent != null)
			{
				// Expanding can add many visible rows, so the scroll range is recomputed before
				// repainting.
				virtualParent.ExpandAll();
				allCollapsed	= false;
				AdjustScrollBars();
				this.Invalidate();
			}
		}

		/// <summary>
		/// Only expanded children are descended, so selected nodes under a collapsed parent are not
		/// returned. A null node, as before a root is set, gives an empty collection.
		/// FirstChild/NextChild keep a cursor on each node, and the recursion uses the child's own
		/// cursor.
		/// </summary>
		public SelectedTreeListNodeCollection GetSelectedNodes( TreeListNode node )
		{
			SelectedTreeListNodeCollection		nodes	= 
				new SelectedTreeListNodeCollection();

			if (node == null || node.ChildrenCount == 0)
				return nodes;
			TreeListNode	child	=
				node.FirstChild() as TreeListNode;
			if (child != null)
			{
				// Order is depth-first with each parent before its own selected descendants:
				// selected A with an expanded selected child A1, then selected B, gives A, A1, B.
				do
				{
					if (child.Selected)
						nodes.Add(child);
					if (child.IsExpanded)
					{
						SelectedTreeListNodeCollection		childNodes	=
							GetSelectedNodes(child);
						for (int i = 0; i < childNodes.Count; i++)
						{
							nodes.Add(childNodes[i]);
						}
					}
					child		= node.NextChild() as TreeListNode;
				} while (child != null);
			}
			return nodes;
		}

		public SelectedTreeListNodeCollection SelectedNodes
		{
			get
			{
				// A new collection is built from the root on every get, so it reflects the current
				// flags and expansion.
				return GetSelectedNodes(virtualParent);
			}
		}

		public override int SelectedIndex
		{
			set
			{
				// The old selection is cleared before the delegate check, so with no
				// QueryTreeListNode the setter clears the selection and raises no events.
				if (this.UnselectAllNodes != null)
				{
					this.UnselectAllNodes();
				}
				else
				{
					UnselectNodes(virtualParent);
				}

				if (this.QueryTreeListNode != null)
				{
					// The cast to uint turns -1 into 4294967295, which is what a click on empty
					// space passes through this setter.
					currNode		= this.QueryTreeListNode((uint)value);
					if (currNode != null)
					{
						firstSelectedNode		= currNode;
						firstSelectedNode.Selected	= true;
						firstSelectedNode.Focused	= true;
					}
					// The index is stored as given even when the delegate found no node.
					selectedIndices.Clear();
					selectedIndices.Add(value);

					MakeSelectedVisible();

					OnSelectedItemChanged();
					OnSelectedIndexChanged();
					this.Invalidate();
				}
			}
		}

		public virtual TreeListNode SelectedNode
		{
			set
			{
				// Any old selection is cleared first, so setting null leaves nothing selected.
				if (this.UnselectAllNodes != null)
				{
					this.UnselectAllNodes();
				}
				else
				{
					UnselectNodes(virtualParent);
				}

				currNode		= value;
				if (currNode != null)
				{
					firstSelectedNode		= currNode;
					firstSelectedNode.Selected	= true;
					firstSelectedNode.Focused	= true;
				}
				selectedIndices.Clear();
				// RowNumber(false) gives the row stored in selectedIndices; a null node stores -1.
				int			index	= (value != null) ? value.RowNumber(false) : -1;
				selectedIndices.Add(index);

				MakeSelectedVisible();

				OnSelectedItemChanged();
				OnSelectedIndexChanged();
				this.Invalidate();
			}
		}

		public override int SelectedRow
		{
			set
			{
				if (this.UnselectAllNodes != null)
				{
					this.UnselectAllNodes();
				}
				else
				{
					UnselectNodes(virtualParent);
				}

				if (this.QueryTreeListNodeAtRow != null)
				{
					// The row is mapped to a node by the host delegate; nothing after the clear
					// happens when that delegate is missing.
					currNode		= this.QueryTreeListNodeAtRow((uint)value);
					if (currNode != null)
					{
						firstSelectedNode		= currNode;
						firstSelectedNode.Selected	= true;
						firstSelectedNode.Focused	= true;
					}
					selectedIndices.Clear();
					// Unlike the other setters, this stores the node's own Index rather than the
					// row that was set.
					int		index	= (currNode != null) ? currNode.Index : -1;
					selectedIndices.Add(index);

					MakeSelectedVisible();

					OnSelectedItemChanged();
					OnSelectedIndexChanged();
					this.Invalidate();
				}
			}
		}
		public int					VisibleNodeCount
		{
			get
			{
				// Gives 0 when there is no root or the root has no GetVisibleNodeCount delegate,
				// which also makes RowCount 0.
				if (virtualParent == null)
					return 0;
				if (virtualParent.GetVisibleNodeCount != null)
					return virtualParent.GetVisibleNodeCount(virtualParent);
				return 0;
			}
		}

		/// <summary>
		/// The rows are the visible nodes under the root.
		/// </summary>
		protected override int		RowCount
		{
			get
			{
				return this.VisibleNodeCount;
			}
		}

		public TreeListNode			RootNode
		{
			// Only swaps the root; scroll bars and painting are not updated here.
			set
			{
				virtualParent		= value;
			}
			get
			{
				return virtualParent;
			}
		}

		public bool					UseVisualStyle
		{
			set
			{
				visualStyle			= value;
			}
			get
			{
				return visualStyle;
			}
		}

		public bool					MouseActivate
		{
			set
			{
				mouseActivate		= value;
			}
			get
			{
				return mouseActivate;
			}
		}

		public bool					AlwaysShowPlusMinus
		{
			set
			{
				alwaysShowPM		= value;
			}
			get
			{
				return alwaysShowPM;
			}
		}

		public int					Indent
		{
			set
			{
				indent		= value;
			}
			get
			{
				return indent;
			}
		}

		/// <summary>
		/// Only stored here; RowCount comes from the visible node count, not from this value.
		/// </summary>
		public override uint		ItemCount
		{
			set
			{
				totalNodeCount		= value;
				// Scroll bars and painting are only updated while the control is visible.
				if (visible)
				{
					AdjustScrollBars();
					this.Invalidate();
				}
			}
			get
			{
				return totalNodeCount;
			}
		} // ItemCount.

		public bool					ShowLines
		{
			set
			{
				showLines		= value;
			}
			get
			{
				return showLines;
			}
		}

		public bool					ShowRootLines
		{
			set
			{
				showRootLines		= value;
			}
			get
			{
				return showRootLines;
			}
		}

		public bool					ShowPlusMinus
		{
			set
			{
				showPlusMinus		= value;
			}
			get
			{
				return showPlusMinus;
			}
		} // ShowPlusMinus.

		public void GetCurrentNode(ref TreeListNode curNode)
		{
			curNode		= this.currNode;
		}

		/// <summary>
		/// Hooked on each drawn node in RenderRows. It clears the flags of the clicked node and its
		/// descendants only, marks the node, and toggles it on a double click; currNode, the anchor
		/// and selectedIndices stay as they were, and no selection events are raised.
		/// </summary>
		protected override void OnSubControlMouseDown(object sender, MouseEventArgs e)
		{
			TreeListNode	node		= sender as TreeListNode;

			this.UnselectNodes(node);
			node.Focused	= true;
			node.Selected	= true;
			if (e.Clicks >= 2)
			{
				node.Toggle();
			}

			this.Invalidate(this.ClientRectangle);
		}

		protected virtual void OnNodesChanged(object sender, EventArgs e)
		{
			// A change in the node tree changes the number of rows, so the scroll range is
			// recomputed.
			AdjustScrollBars();
		}

		protected void OnSelectedItemChanged()
		{
			if (SelectedItemChanged != null)
				SelectedItemChanged(this, new EventArgs());
		}

		protected void OnSelectedIndexChanged()
		{
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, new EventArgs());
		}

		/// <summary>
		/// Scrolls so currNode is on screen, and only when ensureVisible is on and currNode is
		/// selected. A row of -1 from RowNumber(true) means the node is hidden under a collapsed
		/// ancestor, so its ancestors are expanded first.
		/// </summary>
		protected void MakeSelectedVisible()
		{
			int			scrollAmount	= 0;
			if (currNode != null && this.ensureVisible && currNode.Selected == true)
			{
				int	rowNum		= currNode.RowNumber(true);
				if (rowNum == -1)
				{
					// make parents visible
					TreeListNode	node	= currNode;

					ArrayList	parents		= new ArrayList();
					if (node.Level() > 0)
					{
						do
						{
							// Each parent is inserted at the front, so the list runs from the
							// outermost ancestor inward: a level 2 node gives its level 0
							// ancestor, then its level 1 parent, and they are expanded in that
							// order.
							node			= node.ParentNode() as TreeListNode;
							parents.Insert(0, node);
						} while (node.Level() > 0);
					}

					for (int i = 0; i < parents.Count; i++)
					{
						(parents[i] as TreeListNode).Expand();
					}
					AdjustScrollBars();
					rowNum		= currNode.RowNumber(true);
				}
				try
				{
					// Three rows are kept as a bottom margin. With topVis 10 and a bottom index of
					// 30, bottomVis is 27: row 5 scrolls to 4, row 28 scrolls to 28 + (10 - 27) +
					// 1 = 12, and row 15 needs no scroll and returns.
					int topVis	= GetTopVisibleIndex();
					scrollAmount			= topVis;
					int	bottomVis	= GetBottomVisibleIndex() - 3;
					if (rowNum <= topVis)
					{
						scrollAmount		= rowNum - 1;
					}
					else if (rowNum >= bottomVis)
					{
						scrollAmount		= rowNum + (topVis - bottomVis) + 1;
					}
					else
					{
						return;
					}
					// The scroll bar works in pixels, so the row count is multiplied by rowHeight.
					vScrollBar.Value	= rowHeight * scrollAmount;
				}
				catch (System.ArgumentException)
				{
					// Setting ScrollBar.Value outside Minimum..Maximum throws
					// ArgumentOutOfRangeException, an ArgumentException, so the value is clamped
					// to whichever end was passed.
					if ( rowHeight * scrollAmount >
							vScrollBar.Maximum)
					{
						vScrollBar.Value = vScrollBar.Maximum;
					}
					else if ( rowHeight * scrollAmount <
							vScrollBar.Minimum)
					{
						vScrollBar.Value = vScrollBar.Minimum;
					}
				}			
			}
		} // MakeSelectedVisible.

		protected override void OnKeyDown(KeyEventArgs e)
		{
			OnCheckShiftState(e);

			// Left and right are handled here; every other key goes to the base class.
			if (	e.KeyCode != Keys.Left &&
					e.KeyCode != Keys.Right)
			{
				base.OnKeyDown(e);
			}
			else // left/right
			{
				OnLeftRightKeys(e);
			}
		} // OnKeyDown.

		protected void OnLeftRightKeys(KeyEventArgs e)
		{
			// Acts only with items, a current node and children under it; otherwise e.Handled
			// stays false. Left on a collapsed node does nothing and does not move to the parent.
			if (this.ItemCount > 0 && currNode != null && currNode.ChildrenCount > 0)
			{
				switch (e.KeyCode)
				{
				case Keys.Left:		
					if (currNode.IsExpanded)
					{
						currNode.Collapse();
						AdjustScrollBars();
					}
					break;
				case Keys.Right:	
					if (currNode.IsExpanded == false)
					{
						currNode.Expand();
						AdjustScrollBars();
					}
					break;
				}

				this.Invalidate();
				e.Handled		= true;
			}
		} // OnLeftRightKeys.

		/// <summary>
		/// Moves currNode one visible row. At either end currNode stays and is reselected; with no
		/// current node, Down lands on the first row and Up does nothing.
		/// </summary>
		protected override void OnUpDownKeys(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			case Keys.Up:
			{
				GetPriorNode(ref currNode);
				break;
			}
			case Keys.Down:
				GetNextNode(ref currNode);
				break;
			}

			if (currNode != null)
			{
				if (this.UnselectAllNodes != null)
				{
					this.UnselectAllNodes();
				}
				else
				{
					UnselectNodes(virtualParent);
				}
				currNode.Selected	= true;
				currNode.Focused	= true;

				if (currNode.GetRowNumber != null)
				{
					selectedIndices.Clear();
					int			index				= currNode.GetRowNumber(currNode, false);
					selectedIndices.Add(index);
				} // selectedIndex.

				// In Single mode, or when there is no anchor yet, the anchor moves to the new
				// node; in Range and Selective modes an existing anchor stays put.
				if (multiSelectMode == MultiSelectMode.Single || firstSelectedNode == null)
				{
					if (firstSelectedNode != null)
					{
						firstSelectedNode.Selected	= false;
						firstSelectedNode.Focused	= false;
					}
					firstSelectedNode			= currNode;
					firstSelectedNode.Selected	= true;
					firstSelectedNode.Focused	= true;
				}
				// Range mode then reselects every row from the anchor to currNode, undoing the
				// single selection made above.
				if (multiSelectMode == MultiSelectMode.Range)
				{
					ShowSelectedItems();
				}

				MakeSelectedVisible();

				OnSelectedItemChanged();
				OnSelectedIndexChanged();
				this.Invalidate();
				e.Handled		= true;
			} // currNode != null.
		} // OnUpDownKeys.

		/// <summary>
		/// Reselects the run of visible rows from firstSelectedNode to currNode, both included.
		/// When the two differ, the anchor must already be set; both callers set it when it is null
		/// before calling.
		/// </summary>
		protected void ShowSelectedItems()
		{
			int	relativePos;
			if (currNode != null)
			{
				if (this.UnselectAllNodes != null)
				{
					this.UnselectAllNodes();
				}
				else
				{
					UnselectNodes(virtualParent);
				}
				if (firstSelectedNode == currNode)
				{
					currNode.Selected	= true;
				}
				else
				{
					// -1 means the anchor lies below currNode, so the walk goes up from the
					// anchor; otherwise it goes down. An anchor at row 7 with currNode at row 4
					// selects 7, 6, 5 and 4.
					relativePos			= FirstNodeRelativeToCurrentNode();

					TreeListNode		node	= firstSelectedNode;
					node.Selected				= true;
					if (node != currNode)
					{
						do
						{
							if (relativePos == -1)
							{
								// The walk also stops at the first or last row, so a currNode that
								// cannot be reached leaves the run ending at that row.
								if (GetPriorNode(ref node) == false)
									break;
							}
							else
							{
								if (GetNextNode(ref node) == false)
									break;
							}
							node.Selected		= true;
						} while (node != currNode);
					}
				}
				MakeSelectedVisible();
			}
		} // ShowSelectedItems.

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// A new height changes how many rows fit, so the scroll range is recomputed.
			AdjustScrollBars();
			this.Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Column headers get the click before the row body.
			base.OnMouseDown (e);
			OnMouseDownColumns(e);
			OnMouseDownBody(e);
		}

		/// <summary>
		/// The tree selects its rows through OnMouseDownBody.
		/// </summary>
		protected override void OnMouseDownRows(MouseEventArgs e)
		{
		}

		/// <summary>
		/// A plus/minus box is tested before the row itself, so a click on a box only toggles and
		/// never changes Selected flags. It still sets selectedIndices to that node's row and
		/// raises the selection events.
		/// </summary>
		protected void OnMouseDownBody(MouseEventArgs e)
		{
			if (MouseInRect(e, rowsRect))
			{
				int	index							= 0;
				TreeListNode node					= NodePlusClicked(e);
				if (node != null) // plus/minus clicked.
				{
					node.Toggle();
					AdjustScrollBars();
				}
				else
				{
					node							= NodeInNodeRow(e);
					if (node == null)
					{
						// A click in the rows area that hits no row text clears the whole
						// selection through SelectedIndex.
						selectedIndices.Clear();
						this.SelectedIndex			= -1;
						return;
					}
					switch (multiSelectMode)
					{
					case MultiSelectMode.Single:
					{
						// Single mode clears everything here; the clicked node becomes Selected
						// and Focused further down, when it becomes the anchor.
						if (this.UnselectAllNodes != null)
						{
							this.UnselectAllNodes();
						}
						else
						{
							UnselectNodes(virtualParent);
						}
						if (e.Clicks == 2 && mouseActivate == false)
						{
							node.Toggle();
							AdjustScrollBars();
						}
						currNode					= node;
						break;
					}
					case MultiSelectMode.Range:
					{
						if (this.UnselectAllNodes != null)
						{
							this.UnselectAllNodes();
						}
						else
						{
							UnselectNodes(virtualParent);
						}
						// Range mode marks nothing here. ShowSelectedItems below selects the run
						// from the anchor, which is this node when no anchor exists.
						currNode					= node;
						break;
					}
					case MultiSelectMode.Selective:
					{
						// Selective mode flips only the clicked node and keeps the others;
						// currNode moves only when a node gets selected.
						if (node.Selected == true)
						{
							node.Focused			= false;
							node.Selected			= false;
						}
						else
						{
							node.Focused			= true;
							node.Selected			= true;
							currNode				= node;
						}
						if (e.Clicks == 2 && mouseActivate == false)
						{
							node.Toggle();
							AdjustScrollBars();
						}
						this.Invalidate();
						break;
					}
					}
				}

				// selectedIndices holds just the clicked node's row, even when Selective mode
				// leaves several nodes selected.
				if (node.GetRowNumber != null)
				{
					selectedIndices.Clear();
					index						= node.GetRowNumber(node, false);
					selectedIndices.Add(index);
				} // selectedIndex.

				// In Single mode this is the step that actually selects the clicked node; in the
				// other modes it runs only once, while there is no anchor.
				if (multiSelectMode == MultiSelectMode.Single || firstSelectedNode == null)
				{
					if (currNode != null)
					{
						firstSelectedNode					= currNode;
						firstSelectedNode.Selected			= true;
						firstSelectedNode.Focused			= true;
					}
				}
				if (multiSelectMode == MultiSelectMode.Range)
				{
					ShowSelectedItems();
				}

				OnSelectedItemChanged();
				OnSelectedIndexChanged();
				this.Invalidate();
			}
			else
			{
				// A click outside the rows area records -1 but leaves every node's flags as they
				// were.
				selectedIndices.Clear();
				selectedIndices.Add(-1);
			}
		} // OnMouseDownBody.

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			// F5 counts only when the base class left the key unhandled.
			if (e.Handled == false)
			{
				if (e.KeyCode == Keys.F5)
				{
					if (allCollapsed)
					{
						ExpandAll();
					}
					else
					{
						CollapseAll();
					}
				}
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		// *** helper methods ***
		protected void AutoSetColWidth(TreeListNode node, ref int mWid, ref int tWid, int i)
		{
			// Widens mWid to the widest text in column i over the whole subtree, collapsed nodes
			// included: column 0 uses the node text and column i uses sub item i - 1, each plus 5
			// pixels. Texts 40 and 62 wide give 67; tWid is only a scratch value.
			TreeListNode		child	=
				node.FirstChild() as TreeListNode;
			if (child != null)
			{
				do
				{
					if (i > 0)
					{
						tWid		=
							(child.SubItems[i-1] == null ? 0 : GetStringWidth(child.SubItems[i-1].Text));
					} // number subItem.
					else
					{
						tWid		= GetStringWidth(child.Text);
					} // has text.

					tWid		+= 5;
							
					if (tWid > mWid)
						mWid	= tWid;

					if (child.ChildrenCount > 0)
					{
						AutoSetColWidth(child, ref mWid, ref tWid, i);
					}
					child		= node.NextChild() as TreeListNode;
				} while (child != null);
			}
		} // AutoSetColWidth.

		protected void UnfocusNodes(TreeListNode node)
		{
			if (node != null)
			{
				// Clears Focused on the node and on every descendant, whether expanded or not.
				node.Focused	= false;
				TreeListNode	child
					= node.FirstChild() as TreeListNode;
				if (child != null)
				{
					do
					{
						UnfocusNodes(child);
						child		= node.NextChild() as TreeListNode;
					} while (child != null);
				}
			}
		} // UnfocusNodes.

		protected void UnselectNodes(TreeListNode node)
		{
			if (node != null)
			{
				// Clears both flags on the node and every descendant, hidden ones included, which
				// GetSelectedNodes would not visit.
				node.Focused	= false;
				node.Selected	= false;
				TreeListNode	child
					= node.FirstChild() as TreeListNode;
				if (child != null)
				{
					do
					{
						UnselectNodes(child);
						child		= node.NextChild() as TreeListNode;
					} while (child != null);
				}
			}
		} // UnselectNodes.

		/// <summary>
		/// Moves node to the visible node above it. With no node, or at the top, node stays and
		/// false comes back.
		/// </summary>
		protected bool GetPriorNode(ref TreeListNode node)
		{
			if (node == null)
			{
				return false;
			}
			TreeListNode	prior	= node.PreviousSibling() as TreeListNode;
			if (prior != null)
			{
				// The row above is the deepest last descendant of the previous sibling: if A is
				// expanded with last child A2, itself expanded with last child A2b, the row above
				// A's next sibling is A2b.
				while (prior.IsExpanded && prior.ChildrenCount > 0)
				{
					prior		= prior.LastChild() as TreeListNode;
				}
			}
			else
			{
				prior			= node.ParentNode() as TreeListNode;
				// The root itself is never a row, so moving up from the first top-level node
				// fails.
				if (prior == null || prior.IsRoot)
				{
					return false;
				}
			}
			node		= prior;
			return true;
		} // GetPriorNode.

		/// <summary>
		/// Moves node to the visible node below it; with no node, to the first row. At the bottom
		/// node stays and false comes back.
		/// </summary>
		protected bool GetNextNode(ref TreeListNode node)
		{
			TreeListNode	next;
			if (node == null)
			{
				// A null node gives the first top-level row, which is how Down starts when nothing
				// is current.
				next			= (virtualParent != null) ? virtualParent.FirstChild() as TreeListNode : null;
			}
			else if (node.IsExpanded && node.ChildrenCount > 0)
			{
				next			= node.FirstChild() as TreeListNode;
			}
			else
			{
				next			= null;
				// Climbs until some ancestor has a next sibling: after A2b, the last child of A2,
				// which is the last child of A, comes A's next sibling. The climb stops at the
				// root, so the last row has no next.
				for (TreeListNode n = node; next == null && n != null && n.IsRoot == false; 
					n = n.ParentNode() as TreeListNode)
				{
					next		= n.NextSibling() as TreeListNode;
				}
			}
			if (next == null)
			{
				return false;
			}
			node		= next;
			return true;
		} // GetNextNode.

		protected TreeListNode NodeInNodeRow(MouseEventArgs e)
		{
			// Keys and values of a ListDictionary enumerate in the same insertion order, so the
			// two enumerators stay paired.
			IEnumerator		rectBounds	= nodeRowRects.Keys.GetEnumerator();
			IEnumerator		nodes		= nodeRowRects.Values.GetEnumerator();
			if (rectBounds.MoveNext())
			{
				do
				{
					if (nodes.MoveNext() == false)
						break;
					Rectangle	r		= (Rectangle)rectBounds.Current;
					// Edges count as inside. Rows are added top-down and one row's bottom equals
					// the next row's top, so a point on that border hits the upper row. The
					// rectangle starts after the icon, so clicks in the indent or on the icon hit
					// nothing.
					if (	r.Left <= e.X &&
							(r.Left + r.Width) >= e.X &&
							r.Top <= e.Y &&
							(r.Top + r.Height) >= e.Y)
					{
						return nodes.Current as TreeListNode;
					}
				} while (rectBounds.MoveNext());
			}
			return null;
		} // NodeInNodeRow.

		protected TreeListNode NodeAtYPos(int yPos)
		{
			IEnumerator		rectBounds	= nodeRowRects.Keys.GetEnumerator();
			IEnumerator		nodes		= nodeRowRects.Values.GetEnumerator();
			if (rectBounds.MoveNext())
			{
				do
				{
					if (nodes.MoveNext() == false)
						break;
					Rectangle	r		= (Rectangle)rectBounds.Current;
					// Matches on Y only, using the same inclusive edges and pairing as
					// NodeInNodeRow.
					if (	r.Top <= yPos && 
							(r.Top + r.Height) >= yPos)
					{
						return nodes.Current as TreeListNode;
					}
				} while (rectBounds.MoveNext());
			}
			return null;
		}

		protected TreeListNode NodePlusClicked(MouseEventArgs e)
		{
			IEnumerator		rectBounds	= pmRects.Keys.GetEnumerator();
			IEnumerator		nodes		= pmRects.Values.GetEnumerator();
			if (rectBounds.MoveNext())
			{
				do
				{
					if (nodes.MoveNext() == false)
						break;
					Rectangle	r		= (Rectangle)rectBounds.Current;
					// RenderPlus stores 8 by 8 boxes, and with inclusive edges a 9 by 9 pixel area
					// hits.
					if (	r.Left <= e.X &&
						(r.Left + r.Width) >= e.X &&
						r.Top <= e.Y &&
						(r.Top + r.Height) >= e.Y)
					{
						return nodes.Current as TreeListNode;
					}
				} while (rectBounds.MoveNext());
			}
			return null;
		}

		/// <summary>
		/// Draws the visible nodes in display order, from the one at the top visible row down.
		/// Controls of sub items whose rows are no longer drawn are taken out of the view.
		/// </summary>
		protected override void RenderRows(Graphics g, Rectangle r)
		{
			// Both maps are cleared so hit-testing only sees what this paint draws.
			pmRects.Clear();
			nodeRowRects.Clear();
			rendCount		= 0;
			// Controls to keep: both scroll bars and the sub item controls of each node drawn;
			// every other child control is removed at the end.
			ArrayList		placed	= new ArrayList();
			placed.Add(hScrollBar);
			placed.Add(vScrollBar);

			TreeListNode	node	= null;
			int				top		= GetTopVisibleIndex();
			// Without a root or without columns, node stays null, nothing is drawn and every sub
			// item control is removed.
			if (virtualParent != null && columns.Count > 0)
			{
				virtualParent.GetNodeAt(top + 1, 0, ref node);
			}
			int				totalRend	= 0;
			// Draws at most bottom minus top plus one nodes, one per row slot.
			while (node != null && totalRend <= GetBottomVisibleIndex() - top)
			{
				// Removing an equal delegate before adding it keeps exactly one subscription per
				// node across repaints.
				node.MouseDown		-= new MouseEventHandler(this.OnSubControlMouseDown);
				node.MouseDown		+= new MouseEventHandler(this.OnSubControlMouseDown);
				if (this.FilterNodeColumns != null)
				{
					this.FilterNodeColumns(node);
				}
				RenderNodeRows(node, g, r, ref totalRend);
				for (int i = 0; i < node.SubItems.Count; i++)
				{
					placed.Add(node.SubItems[i].ItemControl);
				}
				// totalRend is the row slot of the next node, counted from the top of the rows
				// area.
				totalRend++;
				if (GetNextNode(ref node) == false)
				{
					break;
				}
			}

			// Walks backwards so RemoveAt does not shift indices that are still to be checked.
			for (int i = this.Controls.Count - 1; i >= 0; i--)
			{
				if (placed.Contains(this.Controls[i]) == false)
				{
					this.Controls.RemoveAt(i);
				}
			}
		} // RenderRows.

		/// <summary>
		/// Draws one node in row slot totalRend and records its hit rectangles. It reads
		/// columns[0], so at least one column must exist, which RenderRows checks.
		/// </summary>
		protected void RenderNodeRows(TreeListNode node, Graphics g, Rectangle r, 
			ref int totalRend)
		{
			if (node != null)
			{
				Pen			linePen;

				int			iconBuf;
				int			expandBuf;
				int			leftBuf;
				int			headerBuf;
				int			xOffset;
				int			priorSiblingRows;
				int			level;

				// **** for lines on root ****
				priorSiblingRows		= 0;
				int	parentChildCount	= 0;
				int	siblingIndex	= -1;
				// Sibling and parent data are gathered before the visibility check because the
				// root and child lines need them. priorSiblingRows is the number of visible nodes
				// under the previous sibling.
				if (showRootLines)
				{
					TreeListNode	parent
						= node.ParentNode() as TreeListNode;
					TreeListNode	sibling
						= node.PreviousSibling() as TreeListNode;
					if (parent != null)
					{
						parentChildCount		= parent.ChildrenCount;
						if (parent.GetNodeIndex != null)
						{
							siblingIndex	= parent.GetNodeIndex(parent, node);
						}
					}
					if (sibling != null && sibling.GetVisibleNodeCount != null)
					{
						priorSiblingRows		= sibling.GetVisibleNodeCount(sibling);
					}
				} // show root lines.

				level			= node.Level();
				// The sibling data above is gathered even for nodes that then return here.
				if (node.IsVisible == false)
					return;

				expandBuf		= 2;
				if (showRootLines)
				{
					expandBuf	= 10;
				}

				// expandBuf is still 2 or 10 here, so expandBuf / 4 is 0 or 2. With rowHeight 18,
				// height 100 and root lines, slot 5 starts 92 pixels down and is drawn, while slot
				// 6 starts at 110 and is skipped.
				if (rowHeight * (totalRend + 1) + (expandBuf / 4 + r.Top) < r.Top + 2)
				{
					return;
				}

				if (rowHeight * totalRend + (expandBuf / 4 + r.Top) >= r.Top + r.Height)
				{
					return;
				}
				rendCount++;

				headerBuf		= headerBuffer;

				// Created only after the early returns and disposed once the lines are drawn.
				linePen			= new Pen(SystemBrushes.ControlDark, 1);
				linePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;

				if (showRootLines || showPlusMinus)
				{
					// xOffset is the text's offset from the left. With root lines and plus/minus
					// on, expandBuf is 20. At indent 16, level 2 and an icon, 20 + 18 + 32 gives
					// 70, and the text starts at r.Left + 70 - scroll + 4.
					expandBuf			= expandBuf + 10;
				}

				leftBuf			= indent * level;
				iconBuf			= GetIconBufferForRowRender(node, g, r, ref totalRend, 
									leftBuf, expandBuf, headerBuf);

				xOffset			= expandBuf + (iconBuf + leftBuf);

				// The row rectangle starts after the icon and runs to the right end of all
				// columns; it is both the selection fill area and the hit area for clicks.
				Rectangle			nodeRect	= new Rectangle(r.Left + (xOffset - hScrollBar.Value) + 4, 
											headerBuf + r.Top + rowHeight * totalRend + 2, 
											-4 - iconBuf - leftBuf - expandBuf + allColsWidth, 
											rowHeight);

				object				rectHashKey	= nodeRect;
				// An equal rectangle already in the map keeps its first node.
				if (nodeRowRects.Contains(rectHashKey) == false)
				{
					nodeRowRects.Add(rectHashKey, node);
				}

				int						firstColWidth;
				if (this.columns[0].ScaleStyle == ColumnScaleStyle.Spring)
				{
					firstColWidth		= springWidth;
				}
				else
				{
					firstColWidth		= columns[0].Width;
				}

				RenderPerItemBackground(node, g, r, ref totalRend, iconBuf, leftBuf, expandBuf, 
					headerBuf, firstColWidth);
				RenderItemSelectionAndFocus(node, g, nodeRect);

				if (showRootLines)
				{
					RenderRootLines(node, g, linePen, r, expandBuf, headerBuf, level, 
						siblingIndex, parentChildCount, priorSiblingRows, ref totalRend);
					RenderChildLines(node, g, linePen, r, leftBuf, expandBuf, headerBuf, level, 
						siblingIndex, parentChildCount, priorSiblingRows, ref totalRend);
				} // show root lines.
				linePen.Dispose();

				RenderPlusAndMinusLines(node, g, r, expandBuf, leftBuf, iconBuf, headerBuf, 
					ref totalRend);

				// Text is drawn only while the first column's right edge is still right of r.Left
				// after horizontal scrolling.
				if (firstColWidth - hScrollBar.Value + r.Left > r.Left)
				{
					string		nodeText	= 
						TruncatedString(node.Text, columns[0].Width, xOffset + 6, g);
					// Selected text uses the highlight colour when the control has focus or full
					// highlight is on, matching the fill chosen by RenderItemSelectionAndFocus.
					if (node.Selected && (isFocused || fullHighlightOnHideSelection))
					{
						g.DrawString(nodeText, this.Font, SystemBrushes.HighlightText, 
							r.Left + (xOffset - hScrollBar.Value) + 4, 
							expandBuf / 4 + (rowHeight * totalRend + headerBuf + r.Top));
					}
					else
					{
						using (Brush foreBrush = new SolidBrush(node.ForeColor))
						{
							g.DrawString(nodeText, this.Font, foreBrush, 
								r.Left + (xOffset - hScrollBar.Value) + 4, 
								expandBuf / 4 + (rowHeight * totalRend + headerBuf + r.Top));
						}
					}
				}

				RenderSubItems(node, g, r, headerBuf, ref totalRend);
			} // has node.
		} // RenderNodeRows.

		/// <summary>
		/// Draws the node's icon and returns its width plus a 2 pixel gap, 18, or 0 when no icon is
		/// drawn. Selected or focused nodes use stateImageList when one is set and get 0 if their
		/// index is out of its range, with no fallback to smallImageList.
		/// </summary>
		protected int GetIconBufferForRowRender(TreeListNode node, Graphics g, Rectangle r, 
			ref int totalRend, int lb, int eb, int hb)
		{
			if (node.Selected || node.Focused)
			{
				if (stateImageList != null)
				{
					if (node.ImageIndex >= 0 && stateImageList.Images != null && 
						node.ImageIndex < stateImageList.Images.Count)
					{
						// With root lines the icon sits after both indent and expand area; without
						// them only the indent is skipped.
						if (showRootLines)
						{
							stateImageList.Draw(g, r.Left + (lb + eb - hScrollBar.Value) + 4, 
								r.Top + hb + (rowHeight * totalRend + eb / 4) - 2, 
								16, 16, node.ImageIndex);
						}
						else
						{
							stateImageList.Draw(g, r.Left + (lb - hScrollBar.Value) + 4, 
								r.Top + hb + (rowHeight * totalRend + eb / 4) - 2, 
								16, 16, node.ImageIndex);
						}
						return 18;
					}
					return 0;
				}
			}

			if (smallImageList != null && node.ImageIndex >= 0 && 
				smallImageList.Images != null && 
				node.ImageIndex < smallImageList.Images.Count)
			{
				if (showRootLines)
				{
					smallImageList.Draw(g, r.Left + (lb + eb - hScrollBar.Value) + 4, 
						r.Top + hb + (rowHeight * totalRend + eb / 4) - 2, 
						16, 16, node.ImageIndex);
				}
				else
				{
					smallImageList.Draw(g, r.Left + (lb - hScrollBar.Value) + 4, 
						r.Top + hb + (rowHeight * totalRend + eb / 4) - 2, 
						16, 16, node.ImageIndex);
				}
				return 18;
			}
			return 0;
		} // GetIconBufferForRowRender.

		protected void RenderPerItemBackground(TreeListNode node, Graphics g, Rectangle r, 
			ref int totalRend, int ib, int lb, int eb, int hb, int colWidth)
		{
			// Paints only when the node's colour differs from the control's: across all columns
			// when sub items share the item style, otherwise only within the first column.
			if (	node.BackColor != this.BackColor)
			{
				Brush		backBrush	= new SolidBrush(node.BackColor);
				if (node.UseItemStyleForSubItems)
				{
					g.FillRectangle(backBrush, 
						r.Left + (ib + lb + eb - hScrollBar.Value) + 4, 
						hb + r.Top + rowHeight * totalRend + 2, 
						-4 - ib - lb - eb + allColsWidth, rowHeight);
				}
				else
				{
					g.FillRectangle(backBrush, 
						r.Left + (ib + lb + eb - hScrollBar.Value) + 4, 
						hb + r.Top + rowHeight * totalRend + 2, 
						colWidth - ib - lb - eb - 4, rowHeight);
				}
				backBrush.Dispose();
			}
		} // RenderPerItemBackground.

		protected void RenderItemSelectionAndFocus(TreeListNode node, Graphics g, Rectangle r)
		{
			// Fills: rowSelectColor while the control has focus; the Control colour when unfocused
			// and the selection is not hidden; only a focus rectangle when hidden without full
			// highlight; rowSelectColor again when hidden with full highlight.
			if (node.Selected && isFocused)
			{
				using (Brush selectBrush = new SolidBrush(this.rowSelectColor))
				{
					g.FillRectangle(selectBrush, r);
				}
			}
			else if (node.Selected && isFocused == false && hideSelection == false)
			{
				g.FillRectangle(SystemBrushes.Control, r);
			}
			else if (	node.Selected && isFocused == false && 
				hideSelection == true && this.fullHighlightOnHideSelection == false)
			{
				System.Windows.Forms.ControlPaint.DrawFocusRectangle(g, r);
			}
			else if (	node.Selected && isFocused == false && 
				hideSelection == true && this.fullHighlightOnHideSelection == true)
			{
				using (Brush selectBrush = new SolidBrush(this.rowSelectColor))
				{
					g.FillRectangle(selectBrush, r);
				}
			}

			if (node.Focused)
			{
				// A focused node also gets a focus rectangle when the control has focus in
				// multi-select, or whenever the node is not selected.
				if (	(isFocused && multiSelect) ||
						node.Selected == false)
				{
					System.Windows.Forms.ControlPaint.DrawFocusRectangle(g, r);
				}
			}
		} // RenderItemSelectionAndFocus.

		/// <summary>
		/// Connector lines for top-level nodes only. index is the node's place among its siblings,
		/// count is the sibling count, and childCount is the number of visible rows under the
		/// previous sibling.
		/// </summary>
		protected void RenderRootLines(TreeListNode node, Graphics g, Pen linePen, Rectangle r, 
			int eb, int hb, int level, int index, int count, int childCount, ref int totalRend)
		{
			bool		hasNextSibling	= (node.NextSibling() != null);
			if (eb - hScrollBar.Value + r.Left > r.Left && showRootLines && level == 0)
			{
				int		fixMarg;
				// The first sibling gets a horizontal stub at half the expand width, plus a line
				// down when more siblings follow.
				if (index == 0)
				{
					fixMarg			= eb / 2;
					g.DrawLine(linePen, fixMarg - hScrollBar.Value + r.Left, 
						r.Top + fixMarg + hb, 
						eb - hScrollBar.Value + r.Left, 
						r.Top + fixMarg + hb);
					if (hasNextSibling)
					{
						g.DrawLine(linePen, 
							fixMarg - hScrollBar.Value + r.Left, 
							r.Top + fixMarg + hb, fixMarg - hScrollBar.Value + r.Left, 
							r.Top + eb + hb);
					}
				}
				else if (index == count - 1)
				{
					fixMarg			= eb / 2;
					g.DrawLine(linePen, fixMarg - hScrollBar.Value + r.Left,
						rowHeight * totalRend + (fixMarg + r.Top) + hb, eb - hScrollBar.Value + r.Left,
						rowHeight * totalRend + (fixMarg + r.Top) + hb);
					g.DrawLine(linePen, fixMarg - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (hb + r.Top), 
						fixMarg - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (fixMarg + r.Top) + hb);
				} // last child.
				else
				{
					fixMarg			= eb / 2;
					g.DrawLine(linePen, 
						fixMarg - hScrollBar.Value + r.Left,
						rowHeight * totalRend - fixMarg + (eb + r.Top) + hb, 
						eb - hScrollBar.Value + r.Left,
						rowHeight * totalRend - fixMarg + (eb + r.Top) + hb);
					if (hasNextSibling)
					{
						g.DrawLine(linePen, fixMarg - hScrollBar.Value + r.Left, 
							rowHeight * (totalRend - 1) + (eb + r.Top) + hb, 
							fixMarg - hScrollBar.Value + r.Left,
							rowHeight * totalRend + (eb + r.Top) + hb);
					}
				} // middle children.

				// A line back up over the previous sibling's visible rows joins the two siblings:
				// with childCount 3 and totalRend 8 it runs from the top of slot 5 to the top of
				// slot 8.
				if (childCount > 0)
				{
					g.DrawLine(linePen, 
						fixMarg - hScrollBar.Value + r.Left,
						rowHeight * (totalRend - childCount) + (hb + r.Top),
						fixMarg - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (hb + r.Top));
				}
			} // root path.
		} // RenderRootLines.

		/// <summary>
		/// Same lines for nodes below the top level, moved right by the indent and drawn only when
		/// showLines is on as well.
		/// </summary>
		protected void RenderChildLines(TreeListNode node, Graphics g, Pen linePen, Rectangle r, 
			int lb, int eb, int hb, int level, int index, int count, int childCount, ref int totalRend)
		{
			if (eb + lb - hScrollBar.Value + r.Left > r.Left && showLines && level > 0)
			{
				int		fixMarg;
				int		placement;
				if (index == count - 1)
				{
					fixMarg				= eb / 2;
					placement			= lb + fixMarg;
					g.DrawLine(linePen, 
						placement - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (fixMarg + r.Top) + hb, 
						eb + lb - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (fixMarg + r.Top) + hb);
					g.DrawLine(linePen, placement - hScrollBar.Value + r.Left,
						rowHeight * totalRend + (hb + r.Top), 
						placement - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (fixMarg + r.Top) + hb);
				} // last child.
				else
				{
					fixMarg				= eb / 2;
					placement			= lb + fixMarg;
					g.DrawLine(linePen, placement - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (fixMarg + r.Top) + hb, 
						eb + lb - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (fixMarg + r.Top) + hb);
					g.DrawLine(linePen, placement - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (hb + r.Top), 
						placement - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (eb + r.Top) + hb);
				} // middle children.

				if (childCount > 0)
				{
					g.DrawLine(linePen, placement - hScrollBar.Value + r.Left,
						rowHeight * (totalRend - childCount) + (hb + r.Top),
						placement - hScrollBar.Value + r.Left, 
						rowHeight * totalRend + (hb + r.Top));
				}
			} // child path.
		} // RenderChildLines.

		protected void RenderPlusAndMinusLines(TreeListNode node, Graphics g, Rectangle r, 
			int eb, int lb, int ib, int hb, ref int totalRend)
		{
			// The box is centred on the indent plus half the expand width: at indent 16, level 1
			// and expandBuf 20 that is 26, so with root lines the 8 pixel box starts at r.Left +
			// 22 - scroll.
			int			fixPlusPoz			= lb + eb / 2;
			if (r.Left + (fixPlusPoz - hScrollBar.Value) + 5 > r.Left && showPlusMinus)
			{
				if (node.ChildrenCount > 0 || this.alwaysShowPM)
				{
					if (showRootLines)
					{
						RenderPlus(g, r.Left + (fixPlusPoz - hScrollBar.Value) - 4, 
							r.Top + hb + (rowHeight * totalRend + rowHeight / 2) - 4, 8, 8, 
							node);
					}
					else
					{
						// Without root lines the box is pushed right by the icon width instead of
						// being centred.
						RenderPlus(g, r.Left + (fixPlusPoz + ib - hScrollBar.Value) - 2,
							r.Top + hb + (rowHeight * totalRend + rowHeight / 2) - 4, 8, 8, node);
					}
				} // has children.
			} // show plusMinus.
		} // RenderPlusAndMinusLines.

		/// <summary>
		/// Draws a plus box for a collapsed node or a minus box for an expanded one, and records
		/// the box for NodePlusClicked.
		/// </summary>
		protected void RenderPlus(Graphics g, int x, int y, int w, int h, TreeListNode node)
		{
			g.FillRectangle(SystemBrushes.Window, x, y, w, h);
			g.DrawRectangle(SystemPens.ControlDark, x, y, w, h);
			// The horizontal bar is always drawn; the vertical bar is added only for a collapsed
			// node, which turns the minus into a plus.
			g.DrawLine(SystemPens.WindowText, x + 2, y + h / 2, x + w - 2, y + h / 2);
			if (node.IsExpanded == false)
			{
				g.DrawLine(SystemPens.WindowText, x + w / 2, y + 2, x + w / 2, y + h - 2);
			}

			// The box is stored by value; an equal box already present keeps its first node.
			object			rectKey		= new Rectangle(x, y, w, h);
			if (pmRects.Contains(rectKey) == false)
			{
				pmRects.Add(rectKey, node);
			}
		} // RenderPlus.

		protected void RenderSubItems(TreeListNode node, Graphics g, Rectangle r, int hb, 
			ref int totalRend)
		{
			// Sums the widths of the columns passed so far, so it is the left edge of the column
			// being drawn: with widths 100 and 80, sub item 0 starts at 100 and sub item 1 at 180.
			int		tempWidth	= 0;
			if (columns.Count > 0)
			{
				if (node.SubItems.Count > 0)
				{
					// Sub item i is drawn in column i + 1, so the loop stops at the last column.
					for (int i = 0; i < this.columns.Count - 1; i++)
					{
						int					colWidth;
						if (columns[i].ScaleStyle == ColumnScaleStyle.Spring)
						{
							colWidth		= springWidth;
						}
						else
						{
							colWidth		= columns[i].Width;
						}
						int					nextColWidth;
						if (columns[i + 1].ScaleStyle == ColumnScaleStyle.Spring)
						{
							nextColWidth	= springWidth;
						}
						else
						{
							nextColWidth	= columns[i + 1].Width;
						}

						tempWidth			= colWidth + tempWidth;
						string		printString	;		
						Brush		b;
						// A sub item with a control gets that control placed and sized inside the
						// cell, and no text is drawn.
						if (node.SubItems[i].ItemControl != null)
						{
							node.SubItems[i].ItemControl.Location		= 
								new Point(r.Left + (tempWidth - hScrollBar.Value) + 4, 
								hb + r.Top + rowHeight * totalRend + 4);
							node.SubItems[i].ItemControl.ClientSize		= new Size(nextColWidth - 6,
								rowHeight - 4);
							// Setting Parent adds the control to this.Controls; RenderRows keeps
							// it only while its node is drawn.
							node.SubItems[i].ItemControl.Parent			= this;
						}
						else
						{
							printString					= 
								TruncatedString(node.SubItems[i].Text, nextColWidth, 9, g);
							if (node.UseItemStyleForSubItems)
							{
								b				= 
									new SolidBrush(node.ForeColor);
							}
							else
							{
								b				= SystemBrushes.WindowText;
							}
							// The drawn width of the truncated text is needed to place right and
							// centred text.
							int		truncatedWidth	= 
								StringTools.MeasureDisplayStringWidth(g, printString, this.Font);

							// Alignment comes from the column the sub item is drawn in, i + 1; any
							// alignment other than Left or Right is centred.
							if (columns[i + 1].TextAlign == HorizontalAlignment.Left)
							{
								if (node.Selected && (isFocused || fullHighlightOnHideSelection))
								{
									g.DrawString(printString, this.Font, SystemBrushes.HighlightText,
										tempWidth - hScrollBar.Value + 6, 
										hb + r.Top + rowHeight * totalRend + 4);
								}
								else
								{
									g.DrawString(printString, this.Font, b,
										tempWidth - hScrollBar.Value + 6, 
										hb + r.Top + rowHeight * totalRend + 4);
								}
							}
							else if (columns[i + 1].TextAlign == HorizontalAlignment.Right)
							{
								if (node.Selected && (isFocused || fullHighlightOnHideSelection))
								{
									g.DrawString(printString, this.Font, 
										SystemBrushes.HighlightText, 
										nextColWidth - truncatedWidth + tempWidth - 
										hScrollBar.Value - 4, 
										hb + r.Top + rowHeight * totalRend + 4);
								}
								else
								{
									g.DrawString(printString, this.Font, b, 
										nextColWidth - truncatedWidth + tempWidth - 
										hScrollBar.Value - 4, 
										hb + r.Top + rowHeight * totalRend + 4);
								}
							}
							else
							{
								if (node.Selected && (isFocused || fullHighlightOnHideSelection))
								{
									g.DrawString(printString, this.Font, 
										SystemBrushes.HighlightText, 
										nextColWidth / 2 - truncatedWidth / 2 + tempWidth -
										hScrollBar.Value, 
										hb + r.Top + rowHeight * totalRend + 4);
								}
								else
								{
									g.DrawString(printString, this.Font, b, 
										nextColWidth /2 - truncatedWidth / 2 + tempWidth -
										hScrollBar.Value, 
										hb + r.Top + rowHeight * totalRend + 4);
								}
							}
							// Only the brush made for this sub item is disposed, not the system one.
							if (node.UseItemStyleForSubItems)
							{
								b.Dispose();
							}
						}
						// Stops after the node's last sub item, even when more columns follow.
						if (i + 1 >= node.SubItems.Count)
						{
							break;
						}
					} // for remaining subitems.
				} // subitems.
			} // have columns beyond 0.
		} // RenderSubItems.

		/// <summary>
		/// Returns -1 when ShowSelectedItems must walk up from the anchor to currNode, and 1 when
		/// it must walk down. Both nodes fill a stack with GetStackToVirtualParent, and tops that
		/// are the same object are popped until they differ or a stack is down to one entry.
		/// </summary>
		protected int FirstNodeRelativeToCurrentNode()
		{
			Stack					firstPosStack	= new Stack();
			Stack					secondPosStack	= new Stack();
			firstSelectedNode.GetStackToVirtualParent(firstPosStack);
			currNode.GetStackToVirtualParent(secondPosStack);
			if (firstPosStack.Count > 1)
			{
				// Peek returns object, so == here compares references.
				while (	secondPosStack.Count > 1 &&
						firstPosStack.Peek() == secondPosStack.Peek())
				{
					firstPosStack.Pop();
					secondPosStack.Pop();
					if (firstPosStack.Count <= 1)
						break;
				}
			}
			// The negated CompareTo of the two remaining tops decides; only when that gives 0 do
			// the stack sizes decide.
			int			comparison			=
				((TreeListNode)firstPosStack.Peek()).CompareTo((TreeListNode)secondPosStack.Peek());
			if (comparison != 0)
			{
				return -comparison;
			}
			int			retValue			= -1;
			// A first stack no larger than the second gives 1, so the walk goes down; otherwise it
			// stays -1.
			if (firstPosStack.Count <= secondPosStack.Count)
				retValue				= -retValue;
			return retValue;
		} // FirstNodeRelativeToCurrentNode.
	} // TreeListView.
} // FenraNo.
