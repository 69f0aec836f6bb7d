/*
 * Builds a demo window with a filter tree view over a SampleTree and a filter list view over 30
 * generated items, and supplies each view's data, Size filter and column sort. The tree gets its
 * rows through the query delegates that SampleTree.Attach installs. Its filter only flips
 * largeOnly, and FilterNodeColumns reads that flag while each row is drawn to grey the small
 * entries. The list is served by index from shownItems. Its filter swaps that reference between
 * the full list and a filtered copy, and its sort orders both lists with one comparison. Both
 * views report the selected row in the status label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FenraNo.Example
{
	/// <summary>
	/// A window with a filter tree view over a small tree and a filter list, doing the caller's
	/// part for both: the data, a custom filter on the Size column and a sort by any column.
	/// </summary>
	public class MainForm : Form
	{
		protected FilterTreeListView treeView = new FilterTreeListView();
		protected FilterListView listView = new FilterListView();
		protected Label status = new Label();
		protected SampleTree tree = new SampleTree();
		protected List<ContainerListViewItem> items = new List<ContainerListViewItem>();
		/// <summary>
		/// Either the same instance as items, meaning no filter, or a separate filtered copy;
		/// OnListFilter and the sort handler tell the two apart by reference.
		/// </summary>
		protected List<ContainerListViewItem> shownItems;
		/// <summary>
		/// Read at draw time by the tree's FilterNodeColumns hook, so toggling it only needs a
		/// repaint.
		/// </summary>
		protected bool largeOnly;

		public MainForm()
		{
			this.Text = "FenraNo example";
			this.ClientSize = new Size(520, 480);

			ImageList icons = new ImageList();
			icons.Images.Add(IconBitmap(Color.Goldenrod));
			icons.Images.Add(IconBitmap(Color.SteelBlue));

			string[] folders = { "Documents", "Music", "Pictures" };
			// Each folder gets three files, and the second file also gets a backup child. File j
			// of folder i has size j*7+i*5: documents3.dat is 21 (large), music2.dat is 19
			// (small).
			for (int i = 0; i < folders.Length; i++)
			{
				TreeListNode folder = this.tree.Add(this.tree.Root, folders[i], "Folder", "");
				if (i == 0)
					folder.SubItems[1].ItemControl = new CheckBox();
				for (int j = 1; j <= 3; j++)
				{
					TreeListNode file = this.tree.Add(folder, folders[i].ToLower() + j + ".dat", "File", (j * 7 + i * 5).ToString());
					file.ImageIndex = 1;
					if (j == 2)
						this.tree.Add(file, "part" + j + ".bak", "Backup", (j * 3).ToString()).ImageIndex = 1;
				}
			}

			this.treeView.Dock = DockStyle.Fill;
			this.treeView.SmallImageList = icons;
			this.treeView.MultiSelect = true;
			this.treeView.EnsureVisible = true;
			AddColumns(this.treeView.AddColumnHeader, new EventHandler(this.OnTreeFilter));
			this.tree.Attach(this.treeView);
			// With the filter on, any row whose Size is under 20 or not a number is greyed; that
			// includes every folder, since a folder's size is empty.
			this.treeView.FilterNodeColumns = node => node.ForeColor = 
				(this.largeOnly && !IsLarge(SampleTree.CellText(node, 2))) ? SystemColors.GrayText : SystemColors.WindowText;
			// Sorting reorders SampleTree's child lists in place, and the view's queries rebuild
			// the rows on each call, so a repaint is enough to show the new order.
			this.treeView.ColumnSortEventHandler = (sender, e) => { this.tree.Sort(e.Column); this.treeView.Invalidate(); };
			this.treeView.SelectedItemChanged = (sender, e) => ShowStatus("Tree row " + this.treeView.SelectedIndex + " selected");

			for (int i = 0; i < 30; i++)
			{
				ContainerListViewItem item = new ContainerListViewItem("Item " + i);
				item.SubItems.Add(new ContainerListViewSubItem((i % 2 == 0) ? "Even" : "Odd"));
				// Size is (i*37)%50, for example 0 for item 0, 37 for item 1 and 24 for item 2.
				item.SubItems.Add(new ContainerListViewSubItem(((i * 37) % 50).ToString()));
				this.items.Add(item);
			}
			this.shownItems = this.items;
			this.listView.Dock = DockStyle.Bottom;
			this.listView.Height = 200;
			this.listView.EnsureVisible = true;
			AddColumns(this.listView.AddColumnHeader, new EventHandler(this.OnListFilter));
			// The index is cast to int and used directly, so ItemCount must stay equal to
			// shownItems.Count.
			this.listView.QueryContainerListViewItem = index => this.shownItems[(int)index];
			this.listView.ItemCount = (uint)this.items.Count;
			this.listView.ColumnSortEventHandler = (sender, e) => 
			{
				// Ordinal text compare, so "Item 10" sorts before "Item 2" and sizes compare as
				// strings rather than numbers.
				Comparison<ContainerListViewItem> order = (a, b) => string.Compare(CellText(a, e.Column), CellText(b, e.Column), StringComparison.Ordinal);
				this.items.Sort(order);
				// When a filter is on, the shown list is a separate copy and would keep its old
				// order unless it is sorted with the same comparison.
				if (this.shownItems != this.items)
					this.shownItems.Sort(order);
				this.listView.Invalidate();
			};
			this.listView.SelectedIndexChanged = (sender, e) => ShowStatus("List row " + this.listView.SelectedIndex + " selected");

			// The Fill control is added first, so that the two Bottom controls added after it take
			// the lower edge and the tree fills what remains.
			this.status.Dock = DockStyle.Bottom;
			this.Controls.Add(this.treeView);
			this.Controls.Add(this.listView);
			this.Controls.Add(this.status);
		}

		/// <summary>
		/// Takes the view's AddColumnHeader so one column set serves both views; only the Size
		/// column is given a filter handler, and the others pass null.
		/// </summary>
		protected static void AddColumns(Action<ToggleColumnHeader, EventHandler> add, EventHandler sizeFilter)
		{
			add(new ToggleColumnHeader { Text = "Name", Width = 200 }, null);
			add(new ToggleColumnHeader { Text = "Type", Width = 100, TextAlign = HorizontalAlignment.Center }, null);
			// Width is left unset because a Spring column's width is assigned by the view.
			add(new ToggleColumnHeader { Text = "Size", ScaleStyle = ColumnScaleStyle.Spring, TextAlign = HorizontalAlignment.Right }, sizeFilter);
		}

		/// <summary>
		/// The Size filter on the tree greys the small entries, or stops greying them.
		/// </summary>
		protected void OnTreeFilter(object sender, EventArgs e)
		{
			this.largeOnly = !this.largeOnly;
			// No data changes here; the greying is applied by FilterNodeColumns on the next paint.
			this.treeView.Invalidate();
		}

		/// <summary>
		/// The Size filter on the list shows only the large items, or all of them again.
		/// </summary>
		protected void OnListFilter(object sender, EventArgs e)
		{
			// FindAll keeps the current order of items; sizes 37 and 24 stay, while 0 and 11 are
			// dropped.
			this.shownItems = (this.shownItems == this.items) ? this.items.FindAll(item => IsLarge(CellText(item, 2))) : this.items;
			// Reset so the view only asks for indexes inside the newly chosen list.
			this.listView.ItemCount = (uint)this.shownItems.Count;
		}

		protected static bool IsLarge(string size)
		{
			int value;
			// Text that does not parse, such as a folder's empty size, counts as small; exactly 20
			// counts as large.
			return int.TryParse(size, out value) && value >= 20;
		}

		protected static string CellText(ContainerListViewItem item, int column)
		{
			// Column 0 is the item's own text and column n is SubItems[n-1], so column must be no
			// more than the number of sub items.
			return (column == 0) ? item.Text : item.SubItems[column - 1].Text;
		}

		protected void ShowStatus(string text)
		{
			this.status.Text = text;
		}

		protected static Bitmap IconBitmap(Color color)
		{
			// Icon 0 (goldenrod) is used for folders and icon 1 (blue) for files and backups,
			// matching the ImageIndex values set above.
			Bitmap bitmap = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.FillRectangle(new SolidBrush(color), 2, 3, 12, 10);
			return bitmap;
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
