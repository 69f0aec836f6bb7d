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
	}
}
