/*
 * Checks the editor's main path end to end through the Editor harness, which opens MainForm and
 * calls its private members by reflection. One test looks at the fresh window. Another opens a
 * three-page PDF, rotates a page, saves over the source file and starts a new document. A third
 * checks that a cancelled save stops a merge. The last checks that a file that is not a PDF, or
 * one with too many pages, leaves no document open.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PdfSharp.Pdf.IO;
using Xunit;

namespace drasaTro.Tests
{
    /// <summary>Start, open and save: the path every use of the editor runs through.</summary>
    public class AppTests
    {
        [Fact]
        public void StartsWithTitleVersionAndIcon()
        {
            using (var ed = new Editor())
            {
                Assert.Equal("drasaTro v1.0.0.0", ed.Form.Text);
                Assert.NotNull(ed.Form.Icon);
                // No page bitmap exists until a file is opened.
                Assert.Null(ed.Page);
            }
        }

        [Fact]
        public void OpensAPdfAsPagesRenderedAt150DpiSavesAPageChangeBackAndNewStartsOneBlankPage()
        {
            using (var ed = Editor.WithPdf(3))
            {
                Assert.Equal(3, ed.Pages.Length);
                Assert.Equal(0, ed.PageIndex);
                // At 150 dpi, 1250 × 1667 px is a page of about 600 × 800 points: 600·150/72 =
                // 1250, and 800·150/72 ≈ 1666.7, which rounds to 1667.
                Assert.Equal(new Size(1250, 1667), ed.Page.Size);
                // The three greys tell the pages apart, so their order shows the page order.
                Assert.Equal(new[] { 0, 40, 80 }, ed.Pages.Select(TestFiles.SquareGrey).ToArray());
                // A page list wider than 231 px, as at 150% scaling, keeps its rows at the 255 px a
                // list box row can be.
                ed.Control<Panel>("imageListPanel").Width = 300;
                // Pump lets the resize reach the list's layout before ItemHeight is read.
                Editor.Pump();
                Assert.Equal(255, ed.Control<ThumbnailListBox>("lbImages").ItemHeight);

                Editor.Find(((ContextMenuStrip)ed.Call("BuildUnifiedPageContextMenu", 1)).Items, "miPageRotateCW").PerformClick();
                var save = ed.Control<ToolStripMenuItem>("miFileSave");
                Assert.True(save.Enabled);
                save.PerformClick();
                Assert.False(save.Enabled);
                // The save writes back to the file the document was opened from, so reopening that
                // file shows page 1 turned landscape.
                using (var saved = PdfReader.Open(ed.Get<string>("_pdfSourcePath"), PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(3, saved.PageCount);
                    Assert.True(saved.Pages[1].Width > saved.Pages[1].Height);
                }

                ed.Call("FileNewDocument");
                Assert.Single(ed.Pages);
                Assert.Equal(0, ed.PageIndex);
            }
        }

        [Fact]
        public void MergeKeepsTheDocumentWhenItsSaveIsCancelled()
        {
            using (var ed = new Editor())
            {
                ed.Call("FileNewDocument");
                ed.Call("MarkDocumentDirty");
                // Yes to Merge, Yes to saving, then the untitled page's Save As is cancelled.
                Form next = null;
                Editor.Answer(f => f.DialogResult = DialogResult.Yes, f => f.DialogResult = DialogResult.Yes, Editor.Dismiss,
                    f => { next = f; f.Close(); });
                ed.Control<ToolStripMenuItem>("miFileMergePdfs").PerformClick();
                // No fourth window opened, so the merge stopped once Save As was cancelled, and
                // the page stays open and unsaved.
                Assert.Null(next);
                Assert.NotNull(ed.Page);
                Assert.True(ed.Get<bool>("_documentDirty"));
            }
        }

        [Fact]
        public void AFileThatIsNotAPdfOpenedOverADocumentIsReportedAfterOneSavePromptAndClosesIt()
        {
            string bad = Path.Combine(TestFiles.NewFolder(), "bad.pdf");
            File.WriteAllText(bad, "not a pdf");
            using (var ed = Editor.WithPdf(2))
            {
                ed.Call("MarkDocumentDirty");
                string caption = null;
                // With unsaved changes, opening a file asks to save first. No skips the save, the
                // file dialog gets the bad path, and the error box's caption is kept.
                Editor.Answer(f => f.DialogResult = DialogResult.No, Editor.File(bad), f => { caption = f.Text; f.Close(); });
                ed.Call("OpenFileBrowseDialog");
                Assert.Equal("Error", caption);
                Assert.Null(ed.Page);
                Assert.Null(ed.Pages);

                ed.Call("LoadFileFromPath", TestFiles.MakePdf(2), false);
                string title = ed.Form.Text;
                Editor.Answer(f => { caption = f.Text; f.Close(); });
                // A PDF one page over MAX_PAGES is refused in a message box captioned like the
                // main window, and afterwards no document is loaded, as with the bad file.
                ed.Call("LoadFileFromPath", TestFiles.MakePdf(MainForm.MAX_PAGES + 1), false);
                Assert.Equal(title, caption);
                Assert.Null(ed.Page);
                Assert.Null(ed.Pages);
            }
        }
    }
}
