using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FenraNo
{
	#region Enums

	/// <summary>
	/// How columns resize when the view width changes.
	/// </summary>
	public enum ColumnScaleStyle
	{
		Slide,
		Spring
	}

	/// <summary>
	/// Selection behaviour: one item, a contiguous range, or individually chosen items.
	/// </summary>
	public enum MultiSelectMode
	{
		Single,
		Range,
		Selective
	}
	#endregion

	#region Delegates

	// Query up to listview
	public delegate uint QueryContainerListViewItemIndexDelegate(ContainerListViewItem item);
	/// <summary>
	/// Counterpart of the index query above: maps an index back to its item.
	/// </summary>
	public delegate ContainerListViewItem QueryContainerListViewItemDelegate(uint index);

	// Set up to listview
	public delegate void SetListViewItemFocusedDelegate(int index, bool focused);
	public delegate void SetListViewItemSelectedDelegate(int index, bool selected);

	// Query up to TreeListView
	public delegate TreeListNode QueryTreeListNodeDelegate(uint index);
	/// <summary>
	/// Looks up by display row rather than by node index.
	/// </summary>
	public delegate TreeListNode QueryTreeListNodeAtRowDelegate(uint row);

	// Set up to TreeListView
	public delegate void SetIsExpandedDelegate(TreeListNode node, bool expanded);
	public delegate void SetIsFocusedDelegate(TreeListNode node, bool focused);
	public delegate void SetIsSelectedDelegate(TreeListNode node, bool selected);
	/// <summary>
	/// Clears selection across the whole tree in one call.
	/// </summary>
	public delegate void UnselectAllNodesDelegate();

	// Query up to ContainerListView
	public delegate int GetVisibleNodeCountDelegate(TreeListNode node);

	/// <summary>
	/// Applies column filters to a single item or node.
	/// </summary>
	public delegate void FilterItemColumnsDelegate(ContainerListViewItem item);
	public delegate void FilterNodeColumnsDelegate(TreeListNode item);

	//Query up to QueryTreeView
	public delegate ParentChildList GetFirstChildDelegate(TreeListNode node);
	public delegate ParentChildList GetLastChildDelegate(TreeListNode node);
	public delegate ParentChildList GetParentNodeDelegate(TreeListNode node);
	public delegate ParentChildList GetNextChildDelegate(TreeListNode node,
		TreeListNode curChild);
	public delegate ParentChildList GetPrevChildDelegate(TreeListNode node,		
		TreeListNode curChild);
	public delegate ParentChildList GetNextSiblingDelegate(TreeListNode node);
	public delegate ParentChildList GetPrevSiblingDelegate(TreeListNode node);
	public delegate TreeListNode GetChildNodeAtDelegate(TreeListNode node,
		uint index);
	public delegate int GetChildNodeCountDelegate(TreeListNode node);
	public delegate int GetRowNumberDelegate(TreeListNode node,
		bool visibleOnly);
	public delegate int GetNodeIndexDelegate(TreeListNode parent,
		TreeListNode child);
	#endregion

    #region interfaces

    /// <summary>
    /// Navigation contract for the tree; each step returns another ParentChildList so moves can be
    /// chained.
    /// </summary>
    public interface ParentChildList
    {
        ParentChildList ParentNode();
        ParentChildList PreviousSibling();
        ParentChildList NextSibling();
        ParentChildList FirstChild();
        ParentChildList NextChild();
        ParentChildList PreviousChild();
        ParentChildList LastChild();
 

    }

    #endregion


}
