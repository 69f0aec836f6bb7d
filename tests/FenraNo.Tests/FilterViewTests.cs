/*
 * Checks the header context menu of the filter views. Its filter item is enabled only for columns
 * added with a filter handler, and its sort item only when a ColumnSortEventHandler is set and the
 * view allows sorting on that column. A left header click sorts under the same conditions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FenraNo.Example;
using Xunit;

namespace FenraNo.Tests
{
	public class FilterViewTests
	{
		/// <summary>
		/// Refuses sorting on column 1 only.
		/// </summary>
		class NoSortOnSecondColumn : FilterListView
		{
			protected override bool EnableColumnSorting(ToggleColumnHeader column)
			{
				return this.Columns.IndexOf(column) != 1;
			}
		}

		/// <summary>
		/// Right-clicks the header at x and gives the enabled state of the filter and sort items,
		/// choosing the item at index choose, if any, while the menu is up.
		/// </summary>
		static string Menu(Control view, int x, int choose = -1)
		{
			string states = "no menu";
			// The callback runs while the menu is shown, so it can read the item states and pick
			// an item.
			Ui.RightClickHeader(view, x, menu =>
			{
				// The result reads as "filter sort", for example "False True".
				states = Ui.Get<MenuItem>(view, "customFilterMenuItem").Enabled + " " + Ui.Get<MenuItem>(view, "sortMenuItem").Enabled;
				if (choose >= 0)
					menu.MenuItems[choose].PerformClick();
			});
			return states;
		}

		static void AddColumns(Action<ToggleColumnHeader, EventHandler> add, List<string> calls)
		{
			add(new ToggleColumnHeader { Text = "Name", Width = 100 }, null);
			add(new ToggleColumnHeader { Text = "First", Width = 100 }, null);
			// Only the third column gets a filter handler.
			add(new ToggleColumnHeader { Text = "Second", Width = 100 }, (s, e) => calls.Add("filter"));
		}

		[Fact]
		public void TreeHeaderMenuFiltersAndSortsAndALeftClickSorts()
		{
			List<string> calls = new List<string>();
			FilterTreeListView view = new FilterTreeListView();
			AddColumns(view.AddColumnHeader, calls);
			view.ColumnSortEventHandler = (s, e) => calls.Add("sort " + e.Column);
			Ui.Tree().Attach(view);
			using (Form form = Ui.Show(view, 400, 200))
			{
				// Column 0 has no filter, so only sort is on; choosing item 1 sorts column 0.
				Assert.Equal("False True", Menu(view, 50, 1));
				// Column 2 at x = 250 has the filter; choosing item 0 runs it.
				Assert.Equal("True True", Menu(view, 250, 0));
				// A left click on column 1 sorts it, giving the third recorded call.
				Ui.Click(view, 150, 5);
				Assert.Equal(new[] { "sort 0", "filter", "sort 1" }, calls);

				// With no sort handler, the sort item is off and a header click records nothing
				// new.
				view.ColumnSortEventHandler = null;
				Assert.Equal("True False", Menu(view, 250));
				Ui.Click(view, 150, 5);
				Assert.Equal(3, calls.Count);
			}
		}

		[Fact]
		public void ColumnsAddedWithoutAddColumnHeaderHaveTheFilterItemOff()
		{
			FilterTreeListView tree = new FilterTreeListView();
			Ui.Tree().Attach(tree);
			foreach (ContainerListView view in new ContainerListView[] { tree, new FilterListView() })
			{
				// Columns.Add skips AddColumnHeader, so no filter handler is attached, and no sort
				// handler is set either.
				view.Columns.Add(new ToggleColumnHeader { Text = "Name", Width = 100 });
				using (Form form = Ui.Show(view, 400, 200))
					Assert.Equal("False False", Menu(view, 50));
			}
		}

		[Fact]
		public void ListHeaderMenuKeepsColumnsThatRefuseSortingUnsorted()
		{
			List<string> calls = new List<string>();
			FilterListView view = new NoSortOnSecondColumn();
			AddColumns(view.AddColumnHeader, calls);
			view.ColumnSortEventHandler = (s, e) => calls.Add("sort " + e.Column);
			view.QueryContainerListViewItem = index => new ContainerListViewItem("Item " + index);
			view.ItemCount = 5;
			using (Form form = Ui.Show(view, 400, 200))
			{
				// Column 1 is refused by the subclass, so both items are off and a left click on
				// it does not sort.
				Assert.Equal("False False", Menu(view, 150));
				Ui.Click(view, 150, 5);
				Assert.Empty(calls);

				Assert.Equal("False True", Menu(view, 50, 1));
				Assert.Equal("True True", Menu(view, 250, 0));
				// Column 2 is not refused, so a left click at x = 250 sorts it.
				Ui.Click(view, 250, 5);
				Assert.Equal(new[] { "sort 0", "filter", "sort 2" }, calls);
			}
		}
	}
}
