using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace FenraNo
{
	public delegate void ColumnHeaderSortEventHandler(object sender, ColumnClickEventArgs e);

	public class FilterListView : FenraNo.ContainerListView
	{
		// Events
		public System.EventHandler columnChangedEvent;
		/// <summary>
		/// Public delegate field. While it is null, sorting is off both from header clicks and from
		/// the menu.
		/// </summary>
		public System.Windows.Forms.ColumnClickEventHandler ColumnSortEventHandler;

		// Member fields
		protected System.Windows.Forms.ContextMenu headerMenu;
		protected ToggleColumnHeader columnWithFocus;
		protected System.Windows.Forms.MenuItem menuColumns;
		protected System.Collections.ArrayList hiddenHeaders;
		protected System.Collections.Hashtable customFilters;
		protected System.Windows.Forms.MenuItem customFilterMenuItem;
		protected System.Windows.Forms.MenuItem sortMenuItem;
		protected System.EventHandler menuItemCustomFilterHandler;
		protected System.EventHandler menuItemSortHandler;

		public FilterListView() : base() {
			customFilters = new Hashtable();
			menuItemCustomFilterHandler = new EventHandler(this.LocalFilterFunc);
			menuItemSortHandler = new EventHandler(this.LocalColumnSortFunc);
			headerMenu = new ContextMenu();
			customFilterMenuItem = headerMenu.MenuItems.Add("Custom Filter...", menuItemCustomFilterHandler);
			sortMenuItem = headerMenu.MenuItems.Add("Sort", menuItemSortHandler);

			this.HeaderMenuEvent += new HeaderMenuEventHandler(this.OnHeaderMenuEvent);
			this.ColumnClick += new ColumnClickEventHandler(this.OnHeaderClick);
		}
		
		/// <summary>
		/// Add a column to the ListView and insert a custom filter
		/// handler to display a customized filter function.
		/// </summary>
		/// <param name="newHeader">The column to add to the ListView.</param>
		/// <param name="customFilterHandler">The function to call when the custom 
		/// filter menu item is selected.</param>
		public void AddColumnHeader(ToggleColumnHeader newHeader, EventHandler customFilterHandler) {
			// If there is no custom filter collection instantiate one
			if (customFilters == null) {
				// The constructor creates it, so this only matters if the field is set to null.
				customFilters = new Hashtable();
			}
			
			// Attach the customFilterHandler to the ListView for this column
			customFilters.Add(newHeader, customFilterHandler);			
			
			// Add the column
			this.Columns.Add(newHeader);			
		}

		/// <summary>
		/// Handle right button down event over ListView's Header.
		/// Show the popup menu for the Column.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnHeaderMenuEvent(object sender, MouseEventArgs e) {
			int startX = 0;
			int x, i;

			// Find the column header whose menu is shown			
			for(i=0; i < this.Columns.Count; i++)
			{
				// Hit test over cumulative widths. Adding the scroll offset turns the click's
				// client X into content X. With widths 100 and 80, scroll 50 and e.X 70, the
				// content X is 120, which falls in column 1 (100..180).
				x = Columns[i].Width;
				// Both bounds are strict, so a click exactly on a column edge matches no column.
				if (this.hScrollBar.Value + e.X > startX && this.hScrollBar.Value + e.X < (startX + x))
					break;
				startX += x;
			}
			
			// If i reaches Count, the click was past the last column or on an edge. No menu is
			// shown and columnWithFocus keeps its old value.
			if (i < this.Columns.Count)
			{
				columnWithFocus = Columns[i];

				// Update the enabled state of the custom filter
				// function of this column
				if (customFilters[columnWithFocus] == null) 
					this.headerMenu.MenuItems[customFilterMenuItem.Index].Enabled = false;
				else 
					this.headerMenu.MenuItems[customFilterMenuItem.Index].Enabled = true;


				// Update the enabled state of the sort
				// function of this column

				// If no one is listening for sort events OR
				// this column does not allow sorting
				if (ColumnSortEventHandler == null || !this.EnableColumnSorting(columnWithFocus)) 
					this.headerMenu.MenuItems[sortMenuItem.Index].Enabled = false;
				else 
					this.headerMenu.MenuItems[sortMenuItem.Index].Enabled = true;
				
				// Popup the column header context menu
				Point p = new Point(e.X, 10);
				// The menu opens at the click's X but at a fixed Y of 10 within the control.
				headerMenu.Show(this, p);
			}
		}

		/// <summary>
		/// Catch left clicks on the column headers and handle
		/// the sorting.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnHeaderClick(object sender, ColumnClickEventArgs e) {
			// Obtain the column that was left clicked
			columnWithFocus = Columns[e.Column];

			// Sort only if someone is listening for sort events AND
			// this column allows sorting
			if (ColumnSortEventHandler != null && this.EnableColumnSorting(columnWithFocus))
				LocalColumnSortFunc(sender, EventArgs.Empty);			
		}

		/// <summary>
		/// Local function, handler for the menu item selection
		/// for the filter function for the selected column header
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event arguements.</param>
		protected void LocalFilterFunc(object sender, EventArgs e) {
			// Launch the current custom filter function
			if (customFilters[columnWithFocus] != null)
				((EventHandler)customFilters[columnWithFocus])(sender, EventArgs.Empty);
		}

		/// <summary>
		/// Local function, handler for the menu item or
		/// header selection of the column sort function
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event arguements.</param>
		protected void LocalColumnSortFunc(object sender, EventArgs e) {
			// IndexOf gives -1 if columnWithFocus is not in Columns, and that -1 is passed to the
			// listeners.
			if (ColumnSortEventHandler != null) 
				ColumnSortEventHandler(sender, new ColumnClickEventArgs(Columns.IndexOf(columnWithFocus)));				
		}

		/// <summary>
		/// Return whether a column allows sorting.  Subclasses can override
		/// this method to return false for columns that shouldn't be sortable.
		/// </summary>
		/// <param name="column">The column to check.</param>
		/// <returns>Returns flag denoting whether the column can be sorted.</returns>
		protected virtual bool EnableColumnSorting(ToggleColumnHeader column) {
			// This one check gates both the header click and the sort menu item, including its
			// enabled state.
			return true;
		}

	}
}
