using System;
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

        /// <summary>A PDF of <paramref name="pages"/> 200x300 pt pages, page i filled with a grey of its own.</summary>
        public static string MakePdf(int pages)
        {
            string path = Path.Combine(NewFolder(), "in.pdf");
            using (var doc = new PdfSharp.Pdf.PdfDocument())
            {
                for (int i = 0; i < pages; i++)
                {
                    var page = doc.AddPage();
                    page.Width = XUnit.FromPoint(200);
                    page.Height = XUnit.FromPoint(300);
                    using (var g = XGraphics.FromPdfPage(page))
                        g.DrawRectangle(new XSolidBrush(XColor.FromArgb(255, 40 * i, 40 * i, 40 * i)), 20, 20, 100, 100);
                }
                doc.Save(path);
            }
            return path;
        }
    }
}
