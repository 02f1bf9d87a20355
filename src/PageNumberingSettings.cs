using System;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;

namespace drasaTro
{
	/// <summary>
	/// Shared start-at / prefix / location / offsets / font state for page numbering.
	/// </summary>
	public sealed class PageNumberingSettings
	{
		/// <summary>
		/// Positions are computed from the number's size, and left placements also leave room for
		/// the prefix. The prefix is then drawn to its left, so centered placements center the
		/// number rather than the whole label.
		/// </summary>
		public PageNumberLocation Location = PageNumberLocation.BottomCenter;
		public int StartAtPage = 1;
		public PageNumberPrefix Prefix = PageNumberPrefix.None;
		/// <summary>Appends " / total" to the page number.</summary>
		public bool ShowTotal = false;
		public int SkipBeforePage = 0;
		public int OffsetX = 0;
		public int OffsetY = 0;
		/// <summary>Font size in points (default 12).</summary>
		public int FontSize = 12;
		/// <summary>Text color. Default Black.</summary>
		public Color FontColor = Color.Black;
		/// <summary>Prefix + page number + optional " / total".</summary>
		public static string FormatPageNumberText(PageNumberingSettings s, int displayedPage, int displayedTotal)
		{
			// InvariantCulture keeps the digits the same whatever the user's locale. With Prefix
			// Page and ShowTotal, page 3 of 10 gives "Page 3 / 10".
			string numberCore = displayedPage.ToString(CultureInfo.InvariantCulture);
			string suffix = s.ShowTotal ? " / " + displayedTotal.ToString(CultureInfo.InvariantCulture) : "";
			string fullNumber = numberCore + suffix;
			if (s.Prefix == PageNumberPrefix.Page)
			{
				return "Page " + fullNumber;
			}

			if (s.Prefix == PageNumberPrefix.Trang)
			{
				return "Trang " + fullNumber;
			}

			return fullNumber;
		}

		public static string FormatNumberPart(PageNumberingSettings s, int displayedPage, int displayedTotal)
		{
			string numberCore = displayedPage.ToString(CultureInfo.InvariantCulture);
			string suffix = s.ShowTotal ? " / " + displayedTotal.ToString(CultureInfo.InvariantCulture) : "";
			return numberCore + suffix;
		}

		public static string FormatPrefix(PageNumberingSettings s)
		{
			if (s.Prefix == PageNumberPrefix.Page)
			{
				return "Page ";
			}

			if (s.Prefix == PageNumberPrefix.Trang)
			{
				return "Trang ";
			}

			return "";
		}

		/// <summary>Draws on the thumbnail at preview scale (points → page pixels).</summary>
		public static void DrawOnPage(Graphics g, Size pageSize, PageNumberingSettings s, int displayedPage, int displayedTotal)
		{
			// A page number below 1 draws nothing, and so does a null Graphics or null settings.
			if (g == null || s == null || displayedPage < 1)
			{
				return;
			}

			g.TextRenderingHint = TextRenderingHint.AntiAlias;
			string prefixText = FormatPrefix(s);
			string numberPart = FormatNumberPart(s, displayedPage, displayedTotal);

			// Render at the user's size in POINTS, converted to thumbnail pixels via the current drawing
			// surface's DPI.
			float dpiX = g.DpiX > 1f ? g.DpiX : 96f; // fallback so an unusual Graphics still lands at a sensible size
			// At 96 DPI, 12 pt gives 12 * 96 / 72 = 16 px. A 3 pt setting would give 4 px and is
			// raised to 6.
			float fontSizePreview = Math.Max(6f, s.FontSize * dpiX / 72f);
			// Floor at 6px so an unusually tiny FontSize stays legible on a thumbnail instead of vanishing.
			using (Font drawFont = new Font("Segoe UI", fontSizePreview, FontStyle.Regular, GraphicsUnit.Pixel))
			using (SolidBrush drawBrush = new SolidBrush(s.FontColor.A == 0 ? Color.Black : s.FontColor))
			{
				SizeF numberTextSize = g.MeasureString(numberPart, drawFont);
				SizeF prefixTextSize = string.IsNullOrEmpty(prefixText) ? SizeF.Empty : g.MeasureString(prefixText, drawFont);
				// 8 pt of inset, which is about 10.7 px at 96 DPI. Offsets are added in pixels
				// after it.
				float margin = 8f * dpiX / 72f; // inset for corner/edge placements
				float drawX;
				float drawY;
				switch (s.Location)
				{
					case PageNumberLocation.TopLeft:
						drawX = margin + prefixTextSize.Width + s.OffsetX;
						drawY = margin + s.OffsetY;
						break;
					case PageNumberLocation.TopCenter:
						drawX = (pageSize.Width - numberTextSize.Width) / 2f + s.OffsetX;
						drawY = margin + s.OffsetY;
						break;
					case PageNumberLocation.TopRight:
						drawX = pageSize.Width - margin - numberTextSize.Width + s.OffsetX;
						drawY = margin + s.OffsetY;
						break;
					case PageNumberLocation.BottomLeft:
						drawX = margin + prefixTextSize.Width + s.OffsetX;
						drawY = pageSize.Height - margin - numberTextSize.Height + s.OffsetY;
						break;
					case PageNumberLocation.BottomRight:
						drawX = pageSize.Width - margin - numberTextSize.Width + s.OffsetX;
						drawY = pageSize.Height - margin - numberTextSize.Height + s.OffsetY;
						break;
					// BottomCenter and any unlisted Location end up here.
					default:
						drawX = (pageSize.Width - numberTextSize.Width) / 2f + s.OffsetX;
						drawY = pageSize.Height - margin - numberTextSize.Height + s.OffsetY;
						break;
				}

				// The prefix sits immediately to the left of the number.
				if (!string.IsNullOrEmpty(prefixText))
				{
					// The prefix's right edge touches the number's left edge, so in left
					// placements the prefix starts at the margin.
					g.DrawString(prefixText, drawFont, drawBrush, drawX - prefixTextSize.Width, drawY);
				}

				g.DrawString(numberPart, drawFont, drawBrush, drawX, drawY);
			}
		}

	} // end class PageNumberingSettings

	/// <summary>Where the page number is drawn. The values are the ones stored under pageNumLocation.</summary>
	public enum PageNumberLocation
	{
		BottomRight = 0,
		BottomCenter = 1,
		BottomLeft = 2,
		TopRight = 3,
		TopCenter = 4,
		TopLeft = 5
	}

	/// <summary>Label drawn before the page number.</summary>
	public enum PageNumberPrefix
	{
		None = 0,
		Page,
		Trang
	}
} // end namespace drasaTro
