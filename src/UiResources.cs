using System.Drawing;
using System.Drawing.Imaging;

namespace drasaTro
{
	/// <summary>Small UI-only helpers.</summary>
	internal static class UiResources
	{
		public static Image MakeTransparent24 => Properties.Resources.make_transparent_24;

		/// <summary>Renders a single glyph/symbol (e.g. word-wrap "¶") as a 16x16 Image,
		/// used as the icon of a ToolStrip button that has no image to steal.</summary>
		public static Bitmap BuildSymbolIcon(string symbol)
		{
			// The 32bpp ARGB format lets the cleared background stay transparent around the glyph.
			Bitmap bmp = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.Transparent);
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				Font font = null;
				// The first candidate whose Font constructor does not throw is used. An exception
				// moves on to the next name.
				foreach (string candidate in new string[] { "Segoe UI Symbol", "Segoe UI Emoji", "Arial Unicode MS", "Arial" })
				{
					try
					{
						font = new Font(candidate, 11f);
						break;
					}
					catch
					{
					}
				}
				if (font == null)
				{
					font = new Font(FontFamily.GenericSansSerif, 11f);
				}
				using (font)
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(64, 64, 64)))
				{
					using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
						g.DrawString(symbol, font, brush, new RectangleF(0, 0, 16, 16), sf);
				}
			}
			// The caller owns the returned Bitmap and must dispose it.
			return bmp;
		}

	} // end class UiResources
} // end namespace drasaTro
