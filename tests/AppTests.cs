using System.Drawing;
using System.IO;
using System.Linq;
using PdfSharp.Pdf.IO;
using Xunit;

namespace drasaTro.Tests
{
    /// <summary>Start, open and save: the path every job runs through.</summary>
    public class AppTests
    {
        [Fact]
        public void StartsWithTitleVersionAndIcon()
        {
            using (var ed = new Editor())
            {
                Assert.Equal("drasaTro v1.0.0.0", ed.Form.Text);
                Assert.NotNull(ed.Form.Icon);
                Assert.Null(ed.Page);
            }
        }

        [Fact]
        public void OpensAPdfAsPagesRenderedAt150DpiAndSavesThemBack()
        {
            using (var ed = Editor.WithPdf(3))
            {
                Assert.Equal(3, ed.Pages.Length);
                Assert.Equal(0, ed.PageIndex);
                Assert.Equal(new Size(1250, 1667), ed.Page.Size);
                Assert.Equal(new[] { 0, 40, 80 }, ed.Pages.Select(TestFiles.SquareGrey).ToArray());

                string output = Path.Combine(TestFiles.NewFolder(), "out.pdf");
                ed.Call("RebuildPdfFromTempFolder", output);
                using (var saved = PdfReader.Open(output, PdfDocumentOpenMode.Import))
                    Assert.Equal(3, saved.PageCount);
            }
        }

        [Fact]
        public void AFileThatIsNotAPdfIsReportedAndNothingOpens()
        {
            string bad = Path.Combine(TestFiles.NewFolder(), "bad.pdf");
            File.WriteAllText(bad, "not a pdf");
            using (var ed = new Editor())
            {
                string caption = null;
                Editor.Answer(f => { caption = f.Text; f.Close(); });
                ed.Call("LoadFileFromPath", bad, false);
                Assert.Equal("Error", caption);
                Assert.Null(ed.Page);
            }
        }
    }
}
