using System;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;

namespace drasaTro.Tests
{
    /// <summary>Makes small input files in a fresh temp folder.</summary>
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "drasaTroTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A PDF of <paramref name="pages"/> 600x800 pt pages (1250x1667 px at 150 dpi). Page i has a
        /// 100 pt square at (20,20) pt in grey 40*i mod 256, so pages up to 32 can be told apart.
        /// </summary>
        public static string MakePdf(int pages)
        {
            string path = Path.Combine(NewFolder(), "in.pdf");
            using (var doc = new PdfSharp.Pdf.PdfDocument())
            {
                for (int i = 0; i < pages; i++)
                {
                    var page = doc.AddPage();
                    page.Width = XUnit.FromPoint(600);
                    page.Height = XUnit.FromPoint(800);
                    using (var g = XGraphics.FromPdfPage(page))
                        g.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 40 * i % 256, 40 * i % 256, 40 * i % 256)), 20, 20, 100, 100);
                }
                doc.Save(path);
            }
            return path;
        }

        /// <summary>The grey of the square drawn on a page of <see cref="MakePdf"/>.</summary>
        public static int SquareGrey(string pageFile)
        {
            using (var bmp = new Bitmap(pageFile))
                return bmp.GetPixel(100, 100).R;
        }

        public static int SquareGrey(Bitmap page) => page.GetPixel(100, 100).R;

        /// <summary>A PNG of one colour.</summary>
        public static string MakePng(int width, int height, Color color)
        {
            string path = Path.Combine(NewFolder(), "img.png");
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(color);
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }
    }
}
