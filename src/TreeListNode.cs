using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace FenraNo
{
	public class TreeListNode : ParentChildList
	{
		// Prototypes
		public MouseEventHandler MouseDown;
		public GetParentNodeDelegate GetParentNode;
		public GetFirstChildDelegate GetFirstChild;
		public GetLastChildDelegate GetLastChild;
		public GetNextChildDelegate GetNextChild;
		public GetPrevChildDelegate GetPrevChild;
		public GetNextSiblingDelegate GetNextSibling;
		public GetPrevSiblingDelegate GetPrevSibling;
		public GetChildNodeAtDelegate GetChildNodeAt;
		public SetIsExpandedDelegate SetIsExpanded;
		public SetIsSelectedDelegate SetIsSelected;
		public SetIsFocusedDelegate SetIsFocused;
		public GetRowNumberDelegate GetRowNumber;
		public GetNodeIndexDelegate GetNodeIndex;
		public GetChildNodeCountDelegate GetChildNodeCount;
		public GetVisibleNodeCountDelegate GetVisibleNodeCount;

		// Members
		protected int imageIndex = 0;
		protected int stateImageIndex = 0;
		protected int index = 0;
		protected bool isRoot = false;
		protected bool selected = false;
		protected bool focused = false;
		protected bool styleAll = false;
		protected bool hovered = false;
		protected bool expanded = false;
		protected bool visible = true;
		protected System.Drawing.Color backColor;
		protected System.Drawing.Color foreColor;
		protected System.Drawing.Font font;
		protected FenraNo.ContainerListViewSubItemCollection subItems = null;
		protected object tag = null;
		protected string text = "";
		protected FenraNo.TreeListNode currChild;
		protected string fullPath = "";

		public TreeListNode()
		{
			this.foreColor = SystemColors.WindowText;
			this.backColor = SystemColors.Window;
			this.subItems = new FenraNo.ContainerListViewSubItemCollection();
			this.subItems.ItemsChanged += new ItemsChangedEventHandler(this.OnSubItemsChanged);
		}

		// Get/Sets
		public bool IsExpanded 
		{ 
			get 
			{
				return this.expanded;
			} 
			set 
			{ 
				this.expanded = value;

				// Delegate expansion to the containing TreeListView
				if (this.SetIsExpanded != null)
					this.SetIsExpanded(this, value);
			}
		}

		public bool Focused
		{
			get
			{
				return this.focused;
			}
			set
			{
				this.focused = value;

				// Delegate to the containing TreeListView
				if (this.SetIsFocused != null)
					this.SetIsFocused(this, value);
			}
		}

		public bool Selected
		{
			get
			{
				return this.selected;
			}
			set
			{
				this.selected = value;

				// Delegate to the containing TreeListView
				if (this.SetIsSelected != null)
					this.SetIsSelected(this, value);
			}
		}

		public bool IsVisible
		{
			get
			{
				return this.visible;
			}
			set
			{
				this.visible = value;
			}
		}
		
		public int DescendentsCount
		{
			get
			{
				if (this.GetChildNodeCount != null)
					return this.GetChildNodeCount(this);
				else
					return 0;
			}
		}

		public string FullPath
		{
			get
			{
				Stack stack = new Stack();
				this.GetStackToVirtualParent(stack);
				// The root on top of the stack takes no part in the path; the ancestors below it
				// and this node are joined by '\'.
				stack.Pop();
				string[] texts = new string[stack.Count];
				for (int i = 0; i < texts.Length; i++)
					texts[i] = ((TreeListNode)stack.Pop()).Text;
				this.fullPath = String.Join("\\", texts);
				return this.fullPath;
			}
		}

		public System.Drawing.Color BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				backColor = value;
			}
		}

		public System.Drawing.Font Font
		{
			get
			{
				return font;
			}
			set
			{
				font = value;
			}
		}

		public System.Drawing.Color ForeColor
		{
			get
			{
				return foreColor;
			}
			set
			{
				foreColor = value;
			}
		}

		public int ImageIndex
		{
			get
			{
				return imageIndex;
			}
			set
			{
				imageIndex = value;
			}
		}
		public int Index
		{
			get
			{
				return this.index;
			}
			set
			{
				this.index = value;
			}
		}

		public FenraNo.ContainerListViewSubItemCollection SubItems
		{
			get
			{
				return this.subItems;
			}
		}

		public int StateImageIndex
		{
			get
			{
				return this.stateImageIndex;
			}
			set
			{
				this.stateImageIndex = value;
			}
		}

		public object Tag
		{
			get
			{
				return this.tag;
			}
			set
			{
				this.tag = value;
			}
		}

		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}

		public bool UseItemStyleForSubItems
		{
			get
			{
				return this.styleAll;
			}
			set
			{
				this.styleAll = value;
			}
		}

		public bool Hovered
		{
			get
			{
				return this.hovered;
			}
			set
			{
				this.hovered = value;
			}
		}

		public bool IsRoot
		{
			get
			{
				return this.isRoot;
			}
			set
			{
				this.isRoot = value;
			}
		}

		public int ChildrenCount
		{
			get
			{
				if (this.GetChildNodeCount != null)
					return this.GetChildNodeCount(this);
				else
					return 0;
			}
		}

		public int VisibleNodeCount
		{
			get
			{
				if (this.GetVisibleNodeCount != null)
					return this.GetVisibleNodeCount(this);
				else
					return 0;
			}
		}

		/// <summary>
		/// SetIsExpanded
		/// </summary>
		public void Collapse()
		{
			// Goes through the property, so the containing view is notified as well.
			IsExpanded = false;
		}

		/// <summary>
		/// CollapseAll
		/// </summary>
		public void CollapseAll()
		{
			// Each node walks its own children with its own currChild cursor. The recursive
			// n.CollapseAll() therefore moves n's cursor, not this node's.
			TreeListNode n = this.FirstChild() as TreeListNode;
			if(n != null) 
			{
				do 
				{
					n.CollapseAll();
					n = this.NextChild() as TreeListNode;
				} while(n != null);
			}
			// Children are collapsed before this node. ExpandAll uses the opposite order.
			this.Collapse();
		}

		/// <summary>
		/// SetIsExpanded
		/// </summary>
		public void Expand()
		{
			this.IsExpanded = true;
		}

		public void ExpandAll()
		{
			// This node is expanded before its descendants.
			this.Expand();
			TreeListNode n = this.FirstChild() as TreeListNode;
			if(n != null) 
			{
				do 
				{
					n.ExpandAll();
					n = this.NextChild() as TreeListNode;
				} while(n != null);
			}
		}

		public void Toggle()
		{
			// Reads the field directly, without going through the getter.
			if ( this.expanded )
				this.Collapse();
			else
				this.Expand();
		}

		public bool IsNodeAt(int row, int prior)
		{
			// Row is relative to prior. Rows beyond prior plus VisibleNodeCount lie outside this
			// node.
			return (row - prior) <= this.VisibleNodeCount;
		}

		public bool IsNodeAt(int firstVisibleYPixel, int yOffset, int rowHeight)
		{
			// We need to know if this node is inside this particular nodes it's sub tree
			// First check to see if this nodes starting point is above our scroll window
			// Then check to see if this nodes last row is below our window
			return firstVisibleYPixel > yOffset && 
				(((this.VisibleNodeCount + 1) * rowHeight) + yOffset > firstVisibleYPixel);
		}

		public bool GetNodeAt(int row, int prior, ref TreeListNode node)
		{
			// Cleared up front, so every false return leaves node as null.
			node = null;

			// The root takes no row of its own. It skips the self check and leaves prior
			// unchanged, so its first child starts at row prior + 1.
			if (!this.isRoot) 
			{
				// We need to know if this node is inside this particular nodes it's sub tree
				int localRow = row - prior;

				// Check if the node is out of bounds
				if (!this.IsNodeAt(localRow, 0))
					return false;
				
				// See if the row is this one
				if (localRow == 1) {
					// Rows are 1-based past prior: with prior 3, row 4 is this node.
					node = this;
					return true;
				}				

				// Not us, so adjust the prior count to reflect our node
				prior += 1;
			}

			// The node is in one of my children
			uint i;
			// ChildrenCount is 0 when GetChildNodeCount is unset, so the loop does not run.
			uint n = (uint) this.ChildrenCount;
			if (this.GetChildNodeAt != null) 
			{
				for (i=0; i < n; ++i)
				{
					TreeListNode childNode = this.GetChildNodeAt(this, i);
					if (childNode != null) 
					{
						// The child receives the absolute row and the running prior. After a miss,
						// prior skips the child's visible rows so the next sibling starts after
						// them.
						if (childNode.GetNodeAt(row, prior, ref node))
							return true;
						else
						{
							// Not in this child, so keep track of the rows count
							prior = childNode.VisibleNodeCount + prior;
						}
					}
				}
			}

			// Doh!
			node = null;
			return false;
		}

		public bool GetNodeAt(int firstVisibleYPixel, int yOffset, int rowHeight, ref TreeListNode node) 
		{
			// Integer division turns pixels into whole rows: 85 px with 20 px rows gives row 4. A
			// rowHeight of 0 throws DivideByZeroException.
			return GetNodeAt(firstVisibleYPixel / rowHeight, yOffset / rowHeight, ref node);
		}

		public int Level()
		{
			Stack stack = new Stack();
			// The stack holds this node and every ancestor up to one whose ParentNode is null.
			this.GetStackToVirtualParent(stack);
			// Don't count the isParent node or me
			return stack.Count-2;
		}

		// ParentChildList Interface
		public int RowNumber(bool visibleOnly) 
		{
			if(this.GetRowNumber != null) 
			{
				return this.GetRowNumber(this, visibleOnly);
			}
			// -1 means no GetRowNumber delegate is attached.
			return -1;
		}

		public virtual ParentChildList ParentNode()	
		{
			if (this.GetParentNode != null) 
			{
				return this.GetParentNode(this);
			}
			return null;
		}
		public virtual ParentChildList PreviousSibling() 
		{
			if (this.GetPrevSibling != null) 
			{
				return this.GetPrevSibling(this);
			}
			return null;
		}
		public virtual ParentChildList NextSibling()		
		{
			if (this.GetNextSibling != null) 
			{
				return this.GetNextSibling(this);
			}
			return null;
		}
		public virtual ParentChildList FirstChild()	
		{
			if (this.GetFirstChild != null) 
			{	
				// The as cast makes a non-TreeListNode result null, which callers take as the end
				// of the children.
				currChild = this.GetFirstChild(this) as TreeListNode;
				return currChild;
			}
			return null;
		}
		public virtual ParentChildList LastChild()		
		{
			if (this.GetLastChild != null) 
			{
				currChild = this.GetLastChild(this) as TreeListNode;
				return currChild;
			}
			return null;
		}
		public virtual ParentChildList NextChild()		
		{
			if (this.GetNextChild != null) 
			{
				// Continues from the cursor set by the last FirstChild, LastChild, NextChild or
				// PreviousChild call on this node. An interleaved call on the same node moves it.
				currChild = this.GetNextChild(this, currChild) as TreeListNode;
				return currChild;
			}
			return null;
		}
		public virtual ParentChildList PreviousChild() 
		{
			if (this.GetPrevChild != null) 
			{
				currChild = this.GetPrevChild(this, currChild) as TreeListNode;
				return currChild;
			}
			return null;
		}

		/// <summary>
		/// Compare us to another node
		/// </summary>
		/// <param name="comparisonNode">The node to check against.</param>
		/// <returns>An integer that indicates whether 1, -1, or 0 of if this
		//		node are the same.</returns>
		public int CompareTo(TreeListNode comparisonNode)
		{
			// Same node?
			if (this == comparisonNode)
				return 0;

			// Return -1 if we're before otherwise return 1
			int nComparison = 1;
			// Only siblings under this node's parent are ordered, by GetNodeIndex. When IsAfter
			// cannot decide (no parent or no delegate), the result is -1 for any other node.
			if (!this.IsAfter(comparisonNode))
				nComparison = -nComparison;		

			return nComparison;			
		}

		/// <summary>
		/// Helper function used internally to get the current node, if any
		/// and all parents to the top of tree into a stack
		/// </summary>
		/// <param name="stack"></param>
		/// <param name="node"></param>
		protected void GetStackToVirtualParent(Stack stack, ParentChildList node) 
		{
			// ParentNode is called twice per level, so the GetParentNode delegate runs more than
			// once for each ancestor.
			stack.Push(node);
			if (node.ParentNode() != null) 
			{
				do 
				{
					node = node.ParentNode();
					stack.Push(node);
				} while (node.ParentNode() != null);
			}
		}

		/// <summary>
		/// Helper function used internally to start the recursion.
		/// </summary>
		/// <param name="stack"></param>
		public void GetStackToVirtualParent(Stack stack) 
		{
			// This node is pushed first, so it ends up at the bottom. The topmost ancestor is on
			// top.
			stack.Push(this);
			if (this.ParentNode() != null) 
			{
				GetStackToVirtualParent(stack, this.ParentNode());
			}
		}

		public System.Windows.Forms.ListViewItem GetListViewItem() 
		{
			// A fresh ListViewItem holds only the node's Text and each sub-item's Text. Colors,
			// images and Tag are not copied.
			System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(this.Text);

			if (this.subItems != null) 
			{
				for (int i=0; i < this.subItems.Count; ++i) 
				{
					FenraNo.ContainerListViewSubItem si = this.subItems[i];
					item.SubItems.Add(si.Text);
				}
			}
			return item;
		}

		/// <summary>
		/// Fires when the collection is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnSubItemsChanged(object sender, ItemsChangedEventArgs e) 
		{
			// Wire up the MouseDown
			FenraNo.ContainerListViewSubItem si = this.subItems[e.IndexChanged];
			// Each added sub-item's MouseDown is routed through this node.
			si.MouseDown += new MouseEventHandler(this.OnSubItemMouseDown);
		}

		/// <summary>
		/// Shim to fire our MouseDown from one of our children's MouseDowns
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnSubItemMouseDown(object sender, MouseEventArgs e) 
		{
			//Ripple this event up so TreeListView sees it
			if (this.MouseDown != null)
				this.MouseDown(this, e);
		}
		/// <summary>
		/// The child node's sender is passed through as-is, unlike sub-item clicks, which report
		/// this node.
		/// </summary>
		protected void OnSubNodeMouseDown(object sender, MouseEventArgs e) 
		{
			//Ripple this event up so TreeListView sees it
			if (this.MouseDown != null) 
				this.MouseDown(sender, e);
		}

		/// <summary>
		/// Compare us to another node
		/// </summary>
		/// <param name="node">The node to check against.</param>
		/// <returns>A flag denoting if this node is after the 
		//		passed node in the tree.</returns>
		protected bool IsAfter(TreeListNode node) 
		{
			TreeListNode parent = this.ParentNode() as TreeListNode;
			if (parent != null) 
			{
				if (this.GetNodeIndex != null) 
				{
					// Both indexes are looked up under this node's parent, so the passed node is
					// expected to share it.
					int nodeIndex = this.GetNodeIndex(parent, this);
					int compareIndex = this.GetNodeIndex(parent, node);
					return (nodeIndex > compareIndex);			
				}
			}
			// With no parent or no GetNodeIndex delegate, this reports false.
			return false;
		}

		/// <summary>
		/// Compare us to another node
		/// </summary>
		/// <param name="node">The node to check against.</param>
		/// <returns>A flag denoting if this node is before the 
		//		passed node in the tree.</returns>
		protected bool IsBefore(TreeListNode node) 
		{
			TreeListNode parent = this.ParentNode() as TreeListNode;
			if (parent != null) 
			{
				if (this.GetNodeIndex != null) 
				{
					int nodeIndex = this.GetNodeIndex(parent, this);
					int compareIndex = this.GetNodeIndex(parent, node);
					return (nodeIndex < compareIndex);			
				}
			}
			// Same fallback as IsAfter. Without a parent or delegate, both return false.
			return false;
		}
	}
}
