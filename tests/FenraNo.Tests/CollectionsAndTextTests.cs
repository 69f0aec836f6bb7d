/*
 * Checks that the node collections report positions and lookups correctly, and that the measured
 * width of a string matches what is drawn.
 */
using System.Collections;
using System.Drawing;
using Xunit;

namespace FenraNo.Tests
{
	public class CollectionsAndTextTests
	{
		[Fact]
		public void CollectionsKeepNodesAndTheirPositions()
		{
			TreeListNode a = new TreeListNode(), b = new TreeListNode();
			SelectedTreeListNodeCollection selected = new SelectedTreeListNodeCollection();
			selected.Add(a);
			// Add returns the new position and also sets the node's Index, so b reports 1.
			Assert.Equal(1, selected.Add(b));
			Assert.Equal(1, b.Index);
			Assert.Same(b, selected[1]);
			selected.Remove(a);
			// After a is removed, b moves up to position 0.
			Assert.Equal(0, selected.IndexOf(b));

			// Built with no owner; nodes are added through the plain IList interface.
			TreeListNodeCollection nodes = new TreeListNodeCollection(null);
			((IList)nodes).Add(a);
			((IList)nodes).Add(b);
			Assert.Same(b, nodes[1]);
			Assert.Equal(1, nodes.IndexOf(b));
			Assert.Equal(-1, nodes.IndexOf(new TreeListNode()));
		}

		[Fact]
		public void MeasuredWidthIsTheDrawnWidth()
		{
			using (Bitmap bitmap = new Bitmap(300, 40))
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Font font = new Font(FontFamily.GenericSansSerif, 12))
			{
				g.Clear(Color.White);
				g.DrawString("Wide words", font, Brushes.Black, 0, 0);
				int right = 0;
				for (int x = 0; x < bitmap.Width; x++)
					for (int y = 0; y < bitmap.Height; y++)
						if (bitmap.GetPixel(x, y).R < 128)
							right = x + 1;

				// The measured width must fall within 2 pixels of the right edge of the rightmost
				// dark pixel; an empty string measures 0.
				Assert.InRange(StringTools.MeasureDisplayStringWidth(g, "Wide words", font), right - 2, right + 2);
				Assert.Equal(0, StringTools.MeasureDisplayStringWidth(g, "", font));
			}
		}
	}
}
