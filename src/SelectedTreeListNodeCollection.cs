using System;
using System.Collections;

namespace FenraNo
{
	public class SelectedTreeListNodeCollection : CollectionBase
	{
		public SelectedTreeListNodeCollection() : base()
		{
			
		}

		public FenraNo.TreeListNode this[int index] 
		{
			get 
			{ 
				// Entries that are not TreeListNode come back as null.
				return List[index] as TreeListNode;
			}
			set 
			{ 
				List[index] = value;
			}
		}

		public int IndexOf(TreeListNode item) 
		{
			return List.IndexOf(item);
		}

		public int Add(TreeListNode item) 
		{		
			// The node's Index is overwritten with its position in this collection. Remove and
			// ClearAll do not renumber it.
			item.Index = List.Add(item);
			return item.Index;
		}

		public void AddRange(TreeListNode[] items) 
		{
			// The lock on SyncRoot covers the whole batch, so other code locking SyncRoot sees
			// none of it in progress.
			System.Threading.Monitor.Enter(List.SyncRoot);
			try 
			{				
				// If an item throws, the loop stops at that item and the exception reaches the
				// caller. Items before it stay in the list with their Index set.
				for (int i=0; i < items.Length; ++i) 
				{
					items[i].Index = List.Add(items[i]);
				}							
			}
			catch (Exception) 
			{
				throw;
			}
			finally 
			{
				System.Threading.Monitor.Exit(List.SyncRoot);
			}	
		}

		public void Remove(TreeListNode item) 
		{
			List.Remove(item);
		}

		public void ClearAll() 
		{
			List.Clear();
		}
	}
}
