/*
 * Describes one column of a list view: its text, width, scale style and alignment. It starts at 90
 * pixels wide, with Slide scaling and left alignment. The collection stores these headers and
 * raises ItemsChanged with the new index after each insert. IndexOf gives a column's position, or
 * -1 when the header is absent.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace FenraNo
{
	/// <summary>
	/// A column of a ContainerListView.
	/// </summary>
	public class ToggleColumnHeader
	{
		protected string text = "";
		protected int width = 90;
		protected ColumnScaleStyle scaleStyle = ColumnScaleStyle.Slide;
		protected HorizontalAlignment textAlign = HorizontalAlignment.Left;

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
		/// A Spring column's width is set by the view to share the room left over.
		/// </summary>
		public int Width
		{
			get
			{
				return this.width;
			}
			set
			{
				this.width = value;
			}
		}

		public ColumnScaleStyle ScaleStyle
		{
			get
			{
				return this.scaleStyle;
			}
			set
			{
				this.scaleStyle = value;
			}
		}

		public HorizontalAlignment TextAlign
		{
			get
			{
				return this.textAlign;
			}
			set
			{
				this.textAlign = value;
			}
		}
	}

	public class ToggleColumnHeaderCollection : CollectionBase
	{
		// Prototypes
		public ItemsChangedEventHandler ItemsChanged;

		public ToggleColumnHeader this[int index]
		{
			get
			{
				return List[index] as ToggleColumnHeader;
			}
		}

		public int Add(ToggleColumnHeader header)
		{
			return List.Add(header);
		}

		/// <summary>
		/// Lets a view subclass map a header back to its column number, as in a subclass that
		/// refuses sorting on one column.
		/// </summary>
		public int IndexOf(ToggleColumnHeader header)
		{
			return List.IndexOf(header);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			// Raised after the base insert completes, so a handler already sees the header at the
			// index it is given.
			if (this.ItemsChanged != null)
				this.ItemsChanged(this, new ItemsChangedEventArgs(index));
		}
	}
}
