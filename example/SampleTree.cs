using System;
using System.Collections.Generic;

namespace FenraNo.Example
{
	/// <summary>
	/// The caller's part of a TreeListView: a small tree kept in lists of children and handed to
	/// the view through the delegates of each node. The root takes no row.
	/// </summary>
	public class SampleTree
	{
		protected TreeListNode root;
		protected Dictionary<TreeListNode, TreeListNode> parents = new Dictionary<TreeListNode, TreeListNode>();
		protected Dictionary<TreeListNode, List<TreeListNode>> children = new Dictionary<TreeListNode, List<TreeListNode>>();

		public SampleTree()
		{
			this.root = NewNode("");
			this.root.IsRoot = true;
		}

		public TreeListNode Root
		{
			get
			{
				return this.root;
			}
		}

		/// <summary>
		/// All nodes, in tree order.
		/// </summary>
		public uint Count
		{
			get
			{
				return (uint)Rows(false).Count;
			}
		}

		public TreeListNode Add(TreeListNode parent, string text, params string[] subItems)
		{
			TreeListNode node = NewNode(text);
			foreach (string subItem in subItems)
				node.SubItems.Add(new ContainerListViewSubItem(subItem));
			this.parents[node] = parent;
			this.children[parent].Add(node);
			return node;
		}

		/// <summary>
		/// Hands the tree to a view: its root and the queries by index and by row.
		/// </summary>
		public void Attach(TreeListView view)
		{
			view.RootNode = this.root;
			view.QueryTreeListNode = index => At(Rows(false), (int)index);
			view.QueryTreeListNodeAtRow = row => At(Rows(true), (int)row);
			view.ItemCount = this.Count;
		}

		/// <summary>
		/// Orders the children of every node by the text in a column.
		/// </summary>
		public void Sort(int column)
		{
			foreach (List<TreeListNode> list in this.children.Values)
				list.Sort((a, b) => string.Compare(CellText(a, column), CellText(b, column), StringComparison.Ordinal));
		}

		public static string CellText(TreeListNode node, int column)
		{
			if (column == 0)
				return node.Text;
			return (column <= node.SubItems.Count) ? node.SubItems[column - 1].Text : "";
		}

		/// <summary>
		/// The nodes in tree order; with visibleOnly, only those under expanded parents.
		/// </summary>
		public List<TreeListNode> Rows(bool visibleOnly)
		{
			List<TreeListNode> rows = new List<TreeListNode>();
			AddRows(this.root, visibleOnly, rows);
			return rows;
		}

		protected void AddRows(TreeListNode node, bool visibleOnly, List<TreeListNode> rows)
		{
			if (node.IsRoot == false)
				rows.Add(node);
			if (node.IsRoot || node.IsExpanded || visibleOnly == false)
			{
				foreach (TreeListNode child in this.children[node])
					AddRows(child, visibleOnly, rows);
			}
		}

		protected int VisibleCount(TreeListNode node)
		{
			int count = node.IsRoot ? 0 : 1;
			if (node.IsRoot || node.IsExpanded)
			{
				foreach (TreeListNode child in this.children[node])
					count += VisibleCount(child);
			}
			return count;
		}

		protected static TreeListNode At(List<TreeListNode> list, int index)
		{
			return (index >= 0 && index < list.Count) ? list[index] : null;
		}

		protected TreeListNode Sibling(TreeListNode node, int step)
		{
			TreeListNode parent;
			if (this.parents.TryGetValue(node, out parent) == false)
				return null;
			List<TreeListNode> list = this.children[parent];
			return At(list, list.IndexOf(node) + step);
		}

		protected TreeListNode NewNode(string text)
		{
			TreeListNode node = new TreeListNode();
			node.Text = text;
			this.children[node] = new List<TreeListNode>();
			node.GetParentNode = n => this.parents.ContainsKey(n) ? this.parents[n] : null;
			node.GetFirstChild = n => At(this.children[n], 0);
			node.GetLastChild = n => At(this.children[n], this.children[n].Count - 1);
			node.GetNextChild = (n, child) => At(this.children[n], this.children[n].IndexOf(child) + 1);
			node.GetPrevChild = (n, child) => At(this.children[n], this.children[n].IndexOf(child) - 1);
			node.GetNextSibling = n => Sibling(n, 1);
			node.GetPrevSibling = n => Sibling(n, -1);
			node.GetChildNodeAt = (n, index) => At(this.children[n], (int)index);
			node.GetChildNodeCount = n => this.children[n].Count;
			node.GetVisibleNodeCount = n => VisibleCount(n);
			node.GetRowNumber = (n, visibleOnly) => Rows(visibleOnly).IndexOf(n);
			node.GetNodeIndex = (parent, child) => this.children[parent].IndexOf(child);
			return node;
		}
	}
}
