using System;
using System.Windows.Forms;

namespace FenraNo
{
	#region Delegates

	// Custom event handlers
	public delegate void HeaderMenuEventHandler(object sender, System.Windows.Forms.MouseEventArgs e);
	/// <summary>
	/// Menu events carry mouse arguments so the handler knows where the click happened.
	/// </summary>
	public delegate void ContextMenuEventHandler(object sender, System.Windows.Forms.MouseEventArgs e);
	public delegate void ItemMenuEventHandler(object sender, System.Windows.Forms.MouseEventArgs e);
	public delegate void ItemsChangedEventHandler(object sender, ItemsChangedEventArgs e);
	#endregion

	#region EventArgs

	/// <summary>
	/// Reports the position of the item that was added to a collection.
	/// </summary>
	public class ItemsChangedEventArgs : EventArgs
	{
		protected int indexChanged;

		public ItemsChangedEventArgs(int indexChanged)
		{
			this.indexChanged = indexChanged;
		}

		public int IndexChanged
		{
			get
			{
				return this.indexChanged;
			}
		}
	}
	#endregion
}
