using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace FenraNo
{
	public partial class StringTools
	{
		/// <summary>
		/// Private constructor that prevents this class from being instantiated
		/// </summary>
		private StringTools()
		{
		}

		/// <summary>
		/// MeasureDisplayStringWidth measures a string with a font and returns the 
		/// width of the string displayed on a device
		/// </summary>
		/// <param name="graphics">The Graphics object</param>
		/// <param name="text">The text to measure</param>
		/// <param name="font">The font to use</param>
		/// <returns>Returns the width of the displayed string</returns>
		public static int MeasureDisplayStringWidth(Graphics graphics,
			string text,
			Font font)
		{
			// Width and height come back as floats in device units for this Graphics.
			SizeF sizeF = MeasureDisplayString(graphics,text,font);
			// The cast truncates rather than rounds, so 42.7 becomes 42.
			return (int) sizeF.Width;
		}

		/// <summary>
		/// MeasureDisplayString measures the pixels a string covers when it is drawn with a
		/// font, without the padding that Graphics.MeasureString adds
		/// </summary>
		/// <param name="graphics">The Graphics object</param>
		/// <param name="text">The text to measure</param>
		/// <param name="font">The font to use</param>
		/// <returns>Returns the size of the displayed string</returns>
		public static SizeF MeasureDisplayString(Graphics graphics,
			string text,
			Font font)
		{
			// An empty string covers no pixels, and yields no region to measure.
			if (text.Length == 0)
				return SizeF.Empty;
			StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
			format.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(0, text.Length) });
			Region[] regions = graphics.MeasureCharacterRanges(text, font,
				new RectangleF(0, 0, float.MaxValue / 2, float.MaxValue / 2), format);
			RectangleF bounds = regions[0].GetBounds(graphics);
			return new SizeF(bounds.Right, bounds.Bottom);
		}
	}
}
