/*
 * Keeps a node's child list as a CollectionBase with a read-only typed indexer and an owner node.
 * MouseDown and NodesChanged are public delegate fields that the protected On methods invoke only
 * when set.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace FenraNo
{
	public class TreeListNodeCollection : CollectionBase
	{
		// Prototypes
		public MouseEventHandler MouseDown;
		public EventHandler NodesChanged;

		protected TreeListNode owner;
		/// <summary>
		/// Stored and returned as given; nothing here keeps it in step with the list.
		/// </summary>
		protected int totalCount;

		public TreeListNodeCollection(TreeListNode owner)
		{
			this.owner = owner;
		}

		public TreeListNode Owner
		{
			get { return owner; }
			set { owner = value; }
		}

		public int TotalCount
		{
			get { return totalCount; }
			set { totalCount = value; }
		}

		public TreeListNode this[int index] 
		{
			get 
			{ 
				return List[index] as TreeListNode;
			}
		}

		public int IndexOf(TreeListNode item) 
		{
			return List.IndexOf(item);
		}

		protected void OnMouseDown(object sender, MouseEventArgs e) 
		{
			if (MouseDown != null) 
				MouseDown(sender, e);
		}

		protected void OnNodesChanged(object sender, EventArgs e) 
		{
			// Ripple this event up so TreeListView sees it
			if (NodesChanged != null)
				NodesChanged(sender, e);
		}

		protected void OnNodesChanged() 
		{
			// Sends this collection as the sender.
			OnNodesChanged(this, new EventArgs());			
		}
	}
}
