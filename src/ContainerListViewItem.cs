using System;
using System.Collections;
using System.Windows.Forms;

namespace FenraNo
{
	/// <summary>
	/// One row of a ContainerListView, handed to the view by QueryContainerListViewItem.
	/// </summary>
	public class ContainerListViewItem
	{
		protected string text = "";
		protected ContainerListViewSubItemCollection subItems = new ContainerListViewSubItemCollection();

		public ContainerListViewItem(string text)
		{
			this.text = text;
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

		public ContainerListViewSubItemCollection SubItems
		{
			get
			{
				return this.subItems;
			}
		}
	}

	/// <summary>
	/// The text of a row in one of the columns after the first, or a control placed in that cell.
	/// </summary>
	public class ContainerListViewSubItem
	{
		// Prototypes
		public MouseEventHandler MouseDown;

		protected string text = "";
		protected Control itemControl = null;

		public ContainerListViewSubItem(string text)
		{
			this.text = text;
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

		/// <summary>
		/// A click on the control is raised as this sub item's MouseDown.
		/// </summary>
		public Control ItemControl
		{
			get
			{
				return this.itemControl;
			}
			set
			{
				this.itemControl = value;
				if (value != null)
					value.MouseDown += new MouseEventHandler(this.OnItemControlMouseDown);
			}
		}

		protected void OnItemControlMouseDown(object sender, MouseEventArgs e)
		{
			// Ripple this event up so the owning node sees it
			if (this.MouseDown != null)
				this.MouseDown(this, e);
		}
	}

	public class ContainerListViewSubItemCollection : CollectionBase
	{
		// Prototypes
		public ItemsChangedEventHandler ItemsChanged;

		public ContainerListViewSubItem this[int index]
		{
			get
			{
				return List[index] as ContainerListViewSubItem;
			}
		}

		public int Add(ContainerListViewSubItem item)
		{
			return List.Add(item);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			if (this.ItemsChanged != null)
				this.ItemsChanged(this, new ItemsChangedEventArgs(index));
		}
	}
}
