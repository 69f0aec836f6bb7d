/*
 * Opens the example form and checks that the collapsed tree draws its three folder rows and the
 * list holds 30 items. A header click on the list's Name column sorts by text, so index 2 becomes
 * "Item 10".
 */
using System.Linq;
using System.Windows.Forms;
using FenraNo.Example;
using Xunit;

namespace FenraNo.Tests
{
	public class ExampleTests
	{
		[Fact]
		public void ExampleShowsATreeAndAListThatSortOnAHeaderClick()
		{
			using (MainForm form = new MainForm())
			{
				form.Show();
				Application.DoEvents();
				FilterTreeListView tree = form.Controls.OfType<FilterTreeListView>().Single();
				FilterListView list = form.Controls.OfType<FilterListView>().Single();
				Ui.Paint(tree);
				Assert.Equal(3, Ui.Get<System.Collections.Specialized.ListDictionary>(tree, "nodeRowRects").Count);
				Assert.Equal(30u, list.ItemCount);

				Ui.Click(list, 50, 5);
				Assert.Equal("Item 10", list.QueryContainerListViewItem(2).Text);
			}
		}
	}
}
