using System.Drawing;
using Xunit;

namespace drasaTro.Tests
{
    public class PdfRenderingTests
    {
        [Fact]
        public void LoadsAndRendersAPageAtTheRequestedDpi()
        {
            string pdf = TestFiles.MakePdf(2);
            using (var doc = PdfiumViewer.PdfDocument.Load(pdf))
            {
                Assert.Equal(2, doc.PageCount);
                using (var img = (Bitmap)doc.Render(1, 144, 144, PdfiumViewer.PdfRenderFlags.CorrectFromDpi))
                {
                    Assert.Equal(new Size(400, 600), img.Size);
                    Assert.Equal(144f, img.HorizontalResolution);
                }
            }
        }
    }
}
