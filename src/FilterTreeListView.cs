using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FenraNo
{
	#region Toggle Headers
	/// <summary>
	/// Super class that adds user built filters and context sensitive menus
	/// </summary>
	public class FilterTreeListView : TreeListView
	{
		#region privates and publics

		public EventHandler columnChangedEvent;
		public ColumnClickEventHandler ColumnSortEventHandler;
		
		protected ContextMenu headerMenu;
		protected ToggleColumnHeader columnWithFocus;
		protected MenuItem menuColumns = null;
		protected ArrayList hiddenHeaders;
		protected Hashtable customFilters;
		protected MenuItem customFilterMenuItem;
		protected MenuItem sortMenuItem;
		protected EventHandler menuItemCustomFilterHandler;
		protected EventHandler menuItemSortHandler;

		public FilterTreeListView() : base()
		{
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
		/// Adds a toggle header as a column and registers its filter handler
		/// </summary>
		/// <param name="newHeader"></param>
		public void AddColumnHeader(ToggleColumnHeader newHeader, EventHandler customFilterHandler)
		{
			// The constructor creates the table, so this only matters if the field is set to null.
			if (customFilters == null)
				customFilters = new Hashtable();
			// Hashtable.Add throws if the same header is registered twice; a null handler is
			// allowed and later disables the filter menu entry for that column.
			customFilters.Add(newHeader, customFilterHandler);

			// The column is added only after the handler is registered, so a duplicate header
			// throws before it reaches Columns.
			Columns.Add(newHeader);
		}
		#endregion


		#region Menu Methods

		/// <summary>
		/// OnHeaderMenuEvent does the following things: 1) figures out which
		/// column the mouse was over, 2) activates or inactivates the menu
		/// items depending on previously set parameters, and 3) display the
		/// menu at the mouse position.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnHeaderMenuEvent(object sender, MouseEventArgs e)
		{
			// figure out which column we right-clicked on
			int columnIndex;
			// Running left edge of the current column in scrolled coordinates; adding the
			// scrollbar value to e.X maps the click onto it.
			int x = 0;

			for(columnIndex = 0; columnIndex < Columns.Count; columnIndex++)
			{
				int columnWidth = Columns[columnIndex].Width;
				// Both bounds are strict, so a click exactly on a column boundary matches no
				// column here.
				if( hScrollBar.Value + e.X > x && hScrollBar.Value + e.X < columnWidth + x )
					break;
				x += columnWidth;
			}

			// this may not be true, if the header is taller than
			// the list and there's as much whitespace on the right
			// side of the headers as there are headers.
			if( columnIndex < Columns.Count )
			{
				// we've found the guy! :D
				columnWithFocus = Columns[columnIndex];

				// modify the menu items, if we need to
				// disable the menu item if the clicked column has
				// no filter function defined
				if (customFilters[columnWithFocus] == null)
					headerMenu.MenuItems[customFilterMenuItem.Index].Enabled = false;
				else
					headerMenu.MenuItems[customFilterMenuItem.Index].Enabled = true;

				// disable the sort menu item if no compare function is given
				if (ColumnSortEventHandler != null)
					headerMenu.MenuItems[sortMenuItem.Index].Enabled = true;
				else
					headerMenu.MenuItems[sortMenuItem.Index].Enabled = false;

				// show the menu
				Point menuPos = new Point(e.X, 10);
				this.headerMenu.Show(this, menuPos);
			}
		}

		#endregion

		#region Handlers

		/// <summary>
		/// Clicking a header both moves focus to that column and, when a sort handler exists,
		/// requests a sort for it.
		/// </summary>
		protected void OnHeaderClick(object sender, ColumnClickEventArgs e)
		{
			columnWithFocus = Columns[e.Column];
			if (ColumnSortEventHandler != null)
					LocalColumnSortFunc(sender, EventArgs.Empty);
		}
		#endregion

		#region LocalFilterFunc
		/// <summary>
		/// This function forwards the filter request to the handler
		/// registered for the column with focus.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void LocalFilterFunc(object sender, EventArgs e)
		{
			// Also covers a focused column that was never registered, since a Hashtable returns
			// null for a missing key.
			if (customFilters[columnWithFocus] != null)
				((EventHandler)customFilters[columnWithFocus])(sender, EventArgs.Empty);
		}
		#endregion

		#region LocalSortFunc
		/// <summary>
		/// This function forwards the sort request to the sort handler,
		/// passing the index of the column with focus.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void LocalColumnSortFunc(object sender, EventArgs e)
		{
			// IndexOf gives -1 if the focused column has since been removed from Columns.
			if (ColumnSortEventHandler != null)
				ColumnSortEventHandler(sender, new ColumnClickEventArgs(Columns.IndexOf(columnWithFocus)));
		}
		#endregion

		#region DTor
		public new void __dtor()
		{
			System.GC.SuppressFinalize(this); // make sure Finalize won't be called
			// With Finalize suppressed this call is the cleanup, so the managed resources go too.
			Dispose(true);
		}
		#endregion
}
	#endregion
}
