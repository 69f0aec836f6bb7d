/*
 * Checks a plain ContainerListView of 40 on-demand items: what it draws, how clicks and keys
 * select rows, and how the view scrolls to follow the selection. The layout assumed is a 20-pixel
 * header, 18-pixel rows and three 100-pixel columns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace FenraNo.Tests
{
	public class ContainerListViewTests
	{
		/// <summary>
		/// Every delegate the view calls is recorded in calls, and items are created fresh from
		/// their index on each query.
		/// </summary>
		static ContainerListView List(int count, List<string> calls)
		{
			ContainerListView view = new ContainerListView();
			foreach (string text in new string[] { "Name", "Type", "Size" })
				view.Columns.Add(new ToggleColumnHeader { Text = text, Width = 100 });
			view.QueryContainerListViewItem = index =>
			{
				ContainerListViewItem item = new ContainerListViewItem("Item " + index);
				item.SubItems.Add(new ContainerListViewSubItem("type " + index));
				item.SubItems.Add(new ContainerListViewSubItem("size " + index));
				return item;
			};
			view.FilterItemColumns = item => calls.Add("filter " + item.Text);
			view.SelectedIndexChanged = (s, e) => calls.Add("changed " + view.SelectedIndex);
			view.SetListViewItemSelected = (index, selected) => calls.Add("selected " + index + " " + selected);
			view.ColumnClick = (s, e) => calls.Add("column " + e.Column);
			view.HeaderMenuEvent = (s, e) => calls.Add("menu " + e.X);
			view.ItemCount = (uint)count;
			return view;
		}

		[Fact]
		public void ListDrawsRowsAndSelectsByClickAndKeys()
		{
			List<string> calls = new List<string>();
			ContainerListView view = List(40, calls);
			using (Form form = Ui.Show(view, 320, 200))
			{
				calls.Clear();
				Bitmap shot = Ui.Paint(view);
				// 180 pixels under the header hold rows 0 to 9, the last in part.
				Assert.Equal(10, calls.Count);
				Assert.Equal("filter Item 0", calls[0]);
				Assert.Equal("filter Item 9", calls[9]);
				Assert.True(Ui.Inked(shot, new Rectangle(110, 4, 80, 12), SystemColors.Control), "header text");
				Assert.True(Ui.Inked(shot, new Rectangle(104, 20, 90, 18), view.BackColor), "sub item text in column 1");
				Assert.True(Ui.Get<VScrollBar>(view, "vScrollBar").Visible);

				calls.Clear();
				// y = 20 + 2*18 + 5 lands inside row 2, five pixels below that row's top.
				Ui.Click(view, 50, 20 + 2 * 18 + 5);
				Assert.Equal(new[] { "selected 2 True", "changed 2" }, calls);
				// The selected row is drawn in the highlight colour across the later columns as
				// well.
				Assert.Equal(Color.FromKnownColor(KnownColor.Highlight).ToArgb(), Ui.Paint(view).GetPixel(250, 20 + 2 * 18 + 1).ToArgb());

				calls.Clear();
				Ui.Key(view, Keys.Down);
				// Moving down clears the old row before selecting the new one, then raises the
				// change once.
				Assert.Equal(new[] { "selected 2 False", "selected 3 True", "changed 3" }, calls);

				calls.Clear();
				// x = 150 falls in column 1 (100 to 200); a right click reports the header menu
				// with its x instead of a column click.
				Ui.Click(view, 150, 8);
				Ui.Click(view, 150, 8, MouseButtons.Right);
				Assert.Equal(new[] { "column 1", "menu 150" }, calls);
			}
		}

		[Fact]
		public void UpAndDownScrollTheSelectedRowIntoView()
		{
			ContainerListView view = List(40, new List<string>());
			view.EnsureVisible = true;
			using (Form form = Ui.Show(view, 320, 200))
			{
				VScrollBar bar = Ui.Get<VScrollBar>(view, "vScrollBar");
				view.SelectedIndex = 9;
				Assert.Equal(0, bar.Value);
				// Ten whole rows show, so row 13 is the last of rows 4 to 13.
				for (int i = 0; i < 4; i++)
					Ui.Key(view, Keys.Down);
				// Row 9 is the last whole row on screen, so four steps down to row 13 scroll by
				// four rows of 18.
				Assert.Equal(4 * 18, bar.Value);
				for (int i = 0; i < 10; i++)
					Ui.Key(view, Keys.Up);
				// Going up from row 13 to row 3 scrolls until row 3 is the top row.
				Assert.Equal(3 * 18, bar.Value);
			}
		}
	}
}
