/*
 * Works as a virtual, owner-drawn list that stores only a row count and asks the host for each
 * item as it paints. AdjustScrollBars turns the column widths, ItemCount and client size into
 * springWidth, allColsWidth, rowsRect and the scroll bar ranges, all in pixels. It runs again
 * whenever the columns, count, size or visibility change. Painting and hit-testing read the two
 * scroll bar values back to find the top row and the horizontal shift. Mouse and arrow-key input
 * go through the SelectedIndex setter, which tells the host through SetItemState and
 * SelectedIndexChanged and then repaints.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FenraNo
{
	#region Enums

	/// <summary>
	/// Slide columns keep the Width they are given, while AdjustScrollBars overwrites the Width of
	/// every Spring column with an equal share of the space left over.
	/// </summary>
	public enum ColumnScaleStyle
	{
		Slide,
		Spring
	}

	/// <summary>
	/// OnCheckShiftState sets this from the modifier keys held at key-up.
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
	/// RenderRows calls this with a row index for each row it draws; a null result leaves that row
	/// blank.
	/// </summary>
	public delegate ContainerListViewItem QueryContainerListViewItemDelegate(uint index);

	// Set up to listview
	public delegate void SetListViewItemFocusedDelegate(int index, bool focused);
	/// <summary>
	/// SetItemState calls this and the focused delegate above with the same index and the same
	/// flag.
	/// </summary>
	public delegate void SetListViewItemSelectedDelegate(int index, bool selected);

	// Query up to TreeListView
	public delegate TreeListNode QueryTreeListNodeDelegate(uint index);
	public delegate TreeListNode QueryTreeListNodeAtRowDelegate(uint row);

	// Set up to TreeListView
	public delegate void SetIsExpandedDelegate(TreeListNode node, bool expanded);
	public delegate void SetIsFocusedDelegate(TreeListNode node, bool focused);
	public delegate void SetIsSelectedDelegate(TreeListNode node, bool selected);
	public delegate void UnselectAllNodesDelegate();

	// Query up to ContainerListView
	public delegate int GetVisibleNodeCountDelegate(TreeListNode node);

	/// <summary>
	/// Called on each item just before its row is drawn.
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


	/// <summary>
	/// An owner-drawn, virtual multi-column list. It holds no items: each drawn row is asked for
	/// through QueryContainerListViewItem.
	/// </summary>
	public class ContainerListView : System.Windows.Forms.Control
	{
		#region privates and publics

		// Prototypes
		public EventHandler SelectedIndexChanged;
		public ColumnClickEventHandler ColumnClick;
		public HeaderMenuEventHandler HeaderMenuEvent;
		/// <summary>
		/// While this is null, RenderRows draws no rows at all, only the headers.
		/// </summary>
		public QueryContainerListViewItemDelegate QueryContainerListViewItem;
		public FilterItemColumnsDelegate FilterItemColumns;
		public SetListViewItemSelectedDelegate SetListViewItemSelected;
		public SetListViewItemFocusedDelegate SetListViewItemFocused;

		// Members
		protected HScrollBar hScrollBar;
		protected VScrollBar vScrollBar;
		protected ToggleColumnHeaderCollection columns;
		/// <summary>
		/// Holds boxed ints; the SelectedIndex setter here clears it before adding, so it keeps at
		/// most one entry.
		/// </summary>
		protected ArrayList selectedIndices = new ArrayList();
		protected MultiSelectMode multiSelectMode = MultiSelectMode.Single;
		protected ImageList smallImageList;
		protected ImageList stateImageList;
		protected Color rowSelectColor = SystemColors.Highlight;
		/// <summary>
		/// The row area below the header and beside the scroll bars, used to hit-test clicks and to
		/// count the rows that fit.
		/// </summary>
		protected Rectangle rowsRect;
		/// <summary>
		/// Also the vertical SmallChange, so the vertical scroll value divided by this gives the
		/// top row.
		/// </summary>
		protected int rowHeight = 18;
		/// <summary>
		/// Height of the header strip; the rows start at this y.
		/// </summary>
		protected int headerBuffer = 20;
		protected int allColsWidth;
		protected int springWidth;
		/// <summary>
		/// Header index noted on mouse down, or -1 when the press was not on a header.
		/// </summary>
		protected int pressedColumn = -1;
		protected uint itemCount;
		protected bool multiSelect;
		protected bool ensureVisible;
		protected bool isFocused;
		protected bool hideSelection;
		protected bool fullHighlightOnHideSelection;
		protected bool visible;

		/// <summary>
		/// The scroll bars start hidden and only appear once AdjustScrollBars finds content that
		/// overflows; both report to one handler.
		/// </summary>
		public ContainerListView()
		{
			// UserPaint with AllPaintingInWmPaint leaves all drawing to OnPaint, and ResizeRedraw
			// repaints the whole control on each resize.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | 
				ControlStyles.Selectable, true);
			this.BackColor = SystemColors.Window;

			this.columns = new ToggleColumnHeaderCollection();
			this.columns.ItemsChanged += new ItemsChangedEventHandler(this.OnColumnsChanged);

			this.hScrollBar = new HScrollBar();
			this.vScrollBar = new VScrollBar();
			this.hScrollBar.ValueChanged += new EventHandler(this.OnScrollBarValueChanged);
			this.vScrollBar.ValueChanged += new EventHandler(this.OnScrollBarValueChanged);
			this.hScrollBar.Hide();
			this.vScrollBar.Hide();
			this.Controls.Add(this.hScrollBar);
			this.Controls.Add(this.vScrollBar);
		}
		#endregion

		#region Properties

		public ToggleColumnHeaderCollection Columns
		{
			get
			{
				return this.columns;
			}
		}

		public ImageList SmallImageList
		{
			get
			{
				return this.smallImageList;
			}
			set
			{
				this.smallImageList = value;
			}
		}

		public ImageList StateImageList
		{
			get
			{
				return this.stateImageList;
			}
			set
			{
				this.stateImageList = value;
			}
		}

		public bool HideSelection
		{
			get
			{
				return this.hideSelection;
			}
			set
			{
				this.hideSelection = value;
			}
		}

		public bool FullHighlightOnHideSelection
		{
			get
			{
				return this.fullHighlightOnHideSelection;
			}
			set
			{
				this.fullHighlightOnHideSelection = value;
			}
		}

		public Color RowSelectColor
		{
			get
			{
				return this.rowSelectColor;
			}
			set
			{
				this.rowSelectColor = value;
			}
		}

		/// <summary>
		/// With multi-select on, Shift picks a range and Ctrl picks single items.
		/// </summary>
		public bool MultiSelect
		{
			get
			{
				return this.multiSelect;
			}
			set
			{
				this.multiSelect = value;
			}
		}

		public bool EnsureVisible
		{
			get
			{
				return this.ensureVisible;
			}
			set
			{
				this.ensureVisible = value;
			}
		}

		/// <summary>
		/// The setter re-runs layout because the row count decides whether a vertical bar is
		/// needed.
		/// </summary>
		public virtual uint ItemCount
		{
			get
			{
				return this.itemCount;
			}
			set
			{
				this.itemCount = value;
				AdjustScrollBars();
				this.Invalidate();
			}
		}

		/// <summary>
		/// -1 when nothing is selected.
		/// </summary>
		public virtual int SelectedIndex
		{
			get
			{
				if (selectedIndices.Count > 0)
					return (int)selectedIndices[0];
				return -1;
			}
			// Clears the old row's state before setting the new one, e.g. going from 3 to 5 calls
			// SetItemState(3,false) then (5,true). Setting -1 only clears. The event fires even
			// when the value is unchanged.
			set
			{
				int oldIndex = this.SelectedIndex;
				selectedIndices.Clear();
				if (oldIndex >= 0)
					SetItemState(oldIndex, false);
				if (value >= 0)
				{
					selectedIndices.Add(value);
					SetItemState(value, true);
					if (this.ensureVisible)
						MakeRowVisible(value);
				}

				if (SelectedIndexChanged != null)
					SelectedIndexChanged(this, new EventArgs());
				this.Invalidate();
			}
		}

		/// <summary>
		/// In the list a row is its item's index.
		/// </summary>
		public virtual int SelectedRow
		{
			get
			{
				return this.SelectedIndex;
			}
			set
			{
				this.SelectedIndex = value;
			}
		}

		/// <summary>
		/// The number of rows the scroll range covers.
		/// </summary>
		protected virtual int RowCount
		{
			get
			{
				return (int)this.itemCount;
			}
		}
		#endregion

		#region Layout

		/// <summary>
		/// Shares the width left over by the Slide columns among the Spring columns, whose Width
		/// becomes springWidth, sets rowsRect, and shows each scroll bar only when the content
		/// overflows. Scroll values are in pixels.
		/// </summary>
		protected void AdjustScrollBars()
		{
			// Only Slide widths count as fixed; Spring columns are counted so they can share what
			// remains.
			int fixedWidth = 0;
			int springCount = 0;
			for (int i = 0; i < columns.Count; i++)
			{
				if (columns[i].ScaleStyle == ColumnScaleStyle.Spring)
					springCount++;
				else
					fixedWidth += columns[i].Width;
			}

			// Example: a 300x220 client leaves 200 px for rows; 15 rows of 18 px need 270, so the
			// vertical bar is needed and, at 17 px wide, leaves 283 px for columns.
			int width = this.ClientSize.Width;
			int height = Math.Max(0, this.ClientSize.Height - headerBuffer);
			int rowsHeight = this.RowCount * rowHeight;
			bool vNeeded = rowsHeight > height;
			if (vNeeded)
				width = Math.Max(0, width - vScrollBar.Width);
			// Continuing: one 100 px Slide column and two Spring columns give (283-100)/2 = 91
			// each and allColsWidth 282. The integer division drops the odd pixel. Slide columns
			// wider than the client give 0.
			springWidth = (springCount > 0) ? Math.Max(0, (width - fixedWidth) / springCount) : 0;
			allColsWidth = fixedWidth + springWidth * springCount;
			for (int i = 0; i < columns.Count; i++)
			{
				if (columns[i].ScaleStyle == ColumnScaleStyle.Spring)
					columns[i].Width = springWidth;
			}
			// A horizontal bar takes height from the rows, so a list that fitted before can now
			// need the vertical bar as well.
			bool hNeeded = allColsWidth > width;
			if (hNeeded)
			{
				height = Math.Max(0, height - hScrollBar.Height);
				if (vNeeded == false && rowsHeight > height)
				{
					vNeeded = true;
					width = Math.Max(0, width - vScrollBar.Width);
				}
			}

			rowsRect = new Rectangle(0, headerBuffer, width, height);
			// The vertical page is the whole rows that fit, e.g. 200/18 = 11 rows, or 198 px.
			SetScrollBar(vScrollBar, vNeeded, rowsHeight, height / rowHeight * rowHeight, rowHeight,
				new Rectangle(width, headerBuffer, vScrollBar.Width, height));
			SetScrollBar(hScrollBar, hNeeded, allColsWidth, width, rowHeight,
				new Rectangle(0, headerBuffer + height, width, hScrollBar.Height));
		}

		/// <summary>
		/// Maximum is size-1, so with LargeChange set to the page the furthest reachable value is
		/// size-page. A hidden bar is reset to 0 so it adds no offset to drawing or hit-tests.
		/// </summary>
		protected void SetScrollBar(ScrollBar bar, bool needed, int size, int page, int step, 
			Rectangle bounds)
		{
			if (needed)
			{
				bar.Maximum = size - 1;
				bar.LargeChange = Math.Max(1, page);
				bar.SmallChange = step;
				// Runs before the bar is shown so a shrinking range does not leave the view past
				// its end.
				ClampToLastPage(bar);
				bar.Bounds = bounds;
				bar.Show();
			}
			else
			{
				bar.Value = 0;
				bar.Maximum = 0;
				bar.Hide();
			}
		}

		/// <summary>
		/// The column under a client x, or -1.
		/// </summary>
		protected int GetColumnAt(int x)
		{
			// Starts at minus the horizontal offset so x is compared in client coordinates, e.g.
			// with offset 50 and widths 100, 80, x=60 falls in column 1.
			int left = -hScrollBar.Value;
			for (int i = 0; i < columns.Count; i++)
			{
				int width = columns[i].Width;
				if (x >= left && x < left + width)
					return i;
				left += width;
			}
			return -1;
		}

		/// <summary>
		/// Any remainder of a scroll value that is not a multiple of rowHeight is ignored; drawn
		/// rows stay aligned to the top of rowsRect.
		/// </summary>
		protected int GetTopVisibleIndex()
		{
			return vScrollBar.Value / rowHeight;
		}

		/// <summary>
		/// The last row that shows, even in part.
		/// </summary>
		protected int GetBottomVisibleIndex()
		{
			// Rounds the row area up: with height 200 and rowHeight 18, (200+17)/18 = 12, so rows
			// top to top+11 are drawn.
			return GetTopVisibleIndex() + (rowsRect.Height + rowHeight - 1) / rowHeight - 1;
		}

		/// <summary>
		/// Scrolls the least that brings the whole row into view.
		/// </summary>
		protected void MakeRowVisible(int row)
		{
			// With 11 full rows and top 0, row 20 sets the value to (20-11+1)*18 = 180, giving top
			// 10 and row 20 as the last full row.
			int fullRows = Math.Max(1, rowsRect.Height / rowHeight);
			if (row < GetTopVisibleIndex())
				vScrollBar.Value = row * rowHeight;
			else if (row >= GetTopVisibleIndex() + fullRows)
				vScrollBar.Value = (row - fullRows + 1) * rowHeight;
		}

		protected bool MouseInRect(MouseEventArgs e, Rectangle r)
		{
			return r.Contains(e.X, e.Y);
		}

		protected int GetStringWidth(string s)
		{
			// Makes and disposes a Graphics on each call.
			Graphics g = this.CreateGraphics();
			int width = StringTools.MeasureDisplayStringWidth(g, s, this.Font);
			g.Dispose();
			return width;
		}

		/// <summary>
		/// Shortens s with "..." until it fits in width less offset pixels.
		/// </summary>
		protected string TruncatedString(string s, int width, int offset, Graphics g)
		{
			// Drops one character at a time from the end and measures each try with "..." added,
			// so the cost grows with the string length. It returns an empty string when no prefix
			// of at least one character fits.
			int room = width - offset;
			if (StringTools.MeasureDisplayStringWidth(g, s, this.Font) <= room)
				return s;
			for (int i = s.Length - 1; i > 0; i--)
			{
				string shortened = s.Substring(0, i) + "...";
				if (StringTools.MeasureDisplayStringWidth(g, shortened, this.Font) <= room)
					return shortened;
			}
			return "";
		}
		#endregion

		#region Rendering

		/// <summary>
		/// Headers are drawn after the rows so they cover anything drawn under the header strip.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			RenderRows(e.Graphics, this.ClientRectangle);
			RenderColumnHeaders(e.Graphics, this.ClientRectangle);
		}

		/// <summary>
		/// Draws the visible rows: the item's text in the first column and its sub items' texts
		/// in the next ones.
		/// </summary>
		protected virtual void RenderRows(Graphics g, Rectangle r)
		{
			if (this.QueryContainerListViewItem == null)
				return;
			int top = GetTopVisibleIndex();
			for (int i = top; i <= GetBottomVisibleIndex() && i < this.ItemCount; i++)
			{
				ContainerListViewItem item = this.QueryContainerListViewItem((uint)i);
				if (item == null)
					continue;
				if (this.FilterItemColumns != null)
					this.FilterItemColumns(item);

				// Shifted left by the horizontal offset; the full allColsWidth is used so a
				// selected row is highlighted across all columns.
				Rectangle rowRect = new Rectangle(r.Left - hScrollBar.Value, 
					r.Top + headerBuffer + (i - top) * rowHeight, allColsWidth, rowHeight);
				Brush b = SystemBrushes.WindowText;
				if (selectedIndices.Contains(i))
				{
					using (Brush selectBrush = new SolidBrush(this.rowSelectColor))
						g.FillRectangle(selectBrush, rowRect);
					b = SystemBrushes.HighlightText;
				}
				// Column 0 shows item.Text and column c shows SubItems[c-1]; with 3 sub items and
				// 5 columns, columns 0 to 3 are drawn and column 4 stays empty.
				for (int c = 0; c < columns.Count && c <= item.SubItems.Count; c++)
				{
					rowRect.Width = columns[c].Width;
					RenderCellText(g, (c == 0) ? item.Text : item.SubItems[c - 1].Text, rowRect, 
						columns[c].TextAlign, b);
					rowRect.X += rowRect.Width;
				}
			}
		}

		protected void RenderColumnHeaders(Graphics g, Rectangle r)
		{
			// After the real headers, one plain button fills any width left to the right edge.
			Rectangle headerRect = new Rectangle(r.Left - hScrollBar.Value, r.Top, 0, headerBuffer);
			for (int i = 0; i < columns.Count; i++)
			{
				headerRect.Width = columns[i].Width;
				ControlPaint.DrawButton(g, headerRect, ButtonState.Normal);
				RenderCellText(g, columns[i].Text, headerRect, columns[i].TextAlign, 
					SystemBrushes.ControlText);
				headerRect.X += headerRect.Width;
			}
			if (headerRect.X < r.Right)
			{
				headerRect.Width = r.Right - headerRect.X;
				ControlPaint.DrawButton(g, headerRect, ButtonState.Normal);
			}
		}

		protected void RenderCellText(Graphics g, string text, Rectangle cell, 
			HorizontalAlignment align, Brush b)
		{
			// Left alignment is StringFormat's default. Rectangle is a struct, so the 4 px inset
			// on each side changes only this copy.
			StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
			format.LineAlignment = StringAlignment.Center;
			format.Trimming = StringTrimming.EllipsisCharacter;
			if (align == HorizontalAlignment.Right)
				format.Alignment = StringAlignment.Far;
			else if (align == HorizontalAlignment.Center)
				format.Alignment = StringAlignment.Center;
			cell.Inflate(-4, 0);
			g.DrawString(text, this.Font, b, cell, format);
			format.Dispose();
		}
		#endregion

		#region Mouse and keys

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Takes focus first so arrow keys reach this control. Both handlers run; a header
			// press lies above rowsRect, so only the header handler acts on it.
			base.OnMouseDown(e);
			this.Focus();
			OnMouseDownColumns(e);
			OnMouseDownRows(e);
		}

		/// <summary>
		/// Notes the header under a press; the click itself is raised when the button comes up
		/// over the same header, so calling this twice for one press is harmless.
		/// </summary>
		protected void OnMouseDownColumns(MouseEventArgs e)
		{
			pressedColumn = (e.Y < headerBuffer) ? GetColumnAt(e.X) : -1;
		}

		/// <summary>
		/// Selects the list row under a click.
		/// </summary>
		protected virtual void OnMouseDownRows(MouseEventArgs e)
		{
			if (MouseInRect(e, rowsRect))
			{
				// Example: a click at y=65 with rowsRect.Top 20 and top row 10 gives 10 + 45/18 =
				// 12.
				int row = GetTopVisibleIndex() + (e.Y - rowsRect.Top) / rowHeight;
				if (row < this.ItemCount)
					this.SelectedIndex = row;
			}
		}

		/// <summary>
		/// A left click on a header raises ColumnClick, a right click HeaderMenuEvent.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// A click counts only when press and release land on the same header; pressedColumn is
			// reset afterwards in every case.
			if (pressedColumn >= 0 && e.Y < headerBuffer && GetColumnAt(e.X) == pressedColumn)
			{
				if (e.Button == MouseButtons.Left && this.ColumnClick != null)
					this.ColumnClick(this, new ColumnClickEventArgs(pressedColumn));
				else if (e.Button == MouseButtons.Right && this.HeaderMenuEvent != null)
					this.HeaderMenuEvent(this, e);
			}
			pressedColumn = -1;
		}

		/// <summary>
		/// Called when a control placed in a cell is clicked.
		/// </summary>
		protected virtual void OnSubControlMouseDown(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Arrow keys would otherwise be taken for focus movement between controls; returning true
		/// sends them to OnKeyDown.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
			case Keys.Up:
			case Keys.Down:
			case Keys.Left:
			case Keys.Right:
				return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
				OnUpDownKeys(e);
		}

		/// <summary>
		/// The mode is set from the modifiers still held when a key is released.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			OnCheckShiftState(e);
		}

		/// <summary>
		/// Sets the selection mode from the modifier keys held: Shift gives Range, Ctrl gives
		/// Selective, neither gives Single. Without multi-select the mode stays Single.
		/// </summary>
		protected void OnCheckShiftState(KeyEventArgs e)
		{
			if (multiSelect)
			{
				if (e.Shift)
					multiSelectMode = MultiSelectMode.Range;
				else if (e.Control)
					multiSelectMode = MultiSelectMode.Selective;
				else
					multiSelectMode = MultiSelectMode.Single;
			}
		}

		/// <summary>
		/// With nothing selected (-1), Up does nothing and Down selects row 0. At either end the
		/// selection stays, yet the key is still marked handled.
		/// </summary>
		protected virtual void OnUpDownKeys(KeyEventArgs e)
		{
			int index = this.SelectedIndex;
			if (e.KeyCode == Keys.Up && index > 0)
				this.SelectedIndex = index - 1;
			else if (e.KeyCode == Keys.Down && index + 1 < this.ItemCount)
				this.SelectedIndex = index + 1;
			e.Handled = true;
		}
		#endregion

		#region Handlers

		/// <summary>
		/// Passes the same flag to both delegates, so a row loses or gains selection and focus
		/// together.
		/// </summary>
		protected void SetItemState(int index, bool state)
		{
			if (this.SetListViewItemSelected != null)
				this.SetListViewItemSelected(index, state);
			if (this.SetListViewItemFocused != null)
				this.SetListViewItemFocused(index, state);
		}

		protected void OnColumnsChanged(object sender, ItemsChangedEventArgs e)
		{
			AdjustScrollBars();
			this.Invalidate();
		}

		/// <summary>
		/// A value set past the last page, as when a row is scrolled to, is pulled back to it.
		/// </summary>
		protected void OnScrollBarValueChanged(object sender, EventArgs e)
		{
			// Setting Value inside this handler raises ValueChanged once more, and that call finds
			// the value already in range.
			ClampToLastPage((ScrollBar)sender);
			this.Invalidate();
		}

		protected void ClampToLastPage(ScrollBar bar)
		{
			// Example: Maximum 269 and LargeChange 198 give a last page of 72.
			int lastPage = Math.Max(0, bar.Maximum - bar.LargeChange + 1);
			if (bar.Value > lastPage)
				bar.Value = lastPage;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			AdjustScrollBars();
		}

		/// <summary>
		/// Layout is redone because the client size may have changed while the control was hidden.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			visible = this.Visible;
			AdjustScrollBars();
		}

		/// <summary>
		/// Records the focus change and repaints.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			isFocused = true;
			this.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			isFocused = false;
			this.Invalidate();
		}
		#endregion
	}

}
