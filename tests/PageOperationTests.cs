/*
 * Runs page commands through the same menus and dialogs a user clicks, then checks the page files
 * each command leaves. Each test page's square has its own grey (TestFiles.SquareGrey), so a list
 * such as {40, 0, 80} shows which page went where. Windows that a command opens are answered by
 * steps queued with Editor.Answer just before the command. Undo is checked against the greys or
 * pixels from before the command.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PdfSharp.Pdf.IO;
using Xunit;

namespace drasaTro.Tests
{
    /// <summary>The thumbnail right-click menu, the Page and Edit menus, Tools ▸ Page numbering and Tools ▸ Divide.</summary>
    public class PageOperationTests
    {
        /// <summary>
        /// Instance non-public members, used to reach the dialogs' private handlers and fields by
        /// reflection.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>Clicks the item named <paramref name="name"/> of page <paramref name="page"/>'s right-click menu.</summary>
        private static void PageMenu(Editor ed, int page, string name)
        {
            var menu = (ContextMenuStrip)ed.Call("BuildUnifiedPageContextMenu", page);
            ToolStripItem item = Editor.Find(menu.Items, name);
            Assert.True(item != null, name + " is missing");
            // PerformClick does nothing on a disabled item, so checking Enabled first makes such a
            // case fail here rather than later.
            Assert.True(item.Enabled, name + " is disabled");
            item.PerformClick();
            // Pump lets the messages the click queued run before the caller checks the result.
            Editor.Pump();
        }

        private static int[] Greys(Editor ed) => ed.Pages.Select(TestFiles.SquareGrey).ToArray();

        /// <summary>How many pixels of the page file differ from <paramref name="before"/>.</summary>
        private static int Changed(Bitmap before, string pageFile)
        {
            using (var now = new Bitmap(pageFile))
            {
                int n = 0;
                // Every second pixel is compared in each direction, a quarter of them in all; any
                // changed area of at least 2 × 2 pixels still contains a sampled pixel.
                for (int y = 0; y < before.Height; y += 2)
                    for (int x = 0; x < before.Width; x += 2)
                        if (before.GetPixel(x, y) != now.GetPixel(x, y)) n++;
                return n;
            }
        }

        private static int PageCount(string pdf)
        {
            // Import mode is enough to count the pages.
            using (var doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                return doc.PageCount;
        }

        [Fact]
        public void RotateAndDeskewChangeThePageTheMenuNames()
        {
            using (var ed = Editor.WithPdf(3))
            {
                // A clockwise quarter turn swaps the sides: 1250 × 1667 becomes 1667 × 1250.
                PageMenu(ed, 1, "miPageRotateCW");
                using (var bmp = new Bitmap(ed.Pages[1]))
                    Assert.Equal(new Size(1667, 1250), bmp.Size);

                // Turned 180°, the square in the top left corner moves to the bottom right.
                PageMenu(ed, 0, "miPageRotate180");
                // Page 0 is the shown page, so its in-memory bitmap shows the turn. (100,100) is
                // now the former bottom-right corner, which is white, and the square covers
                // (1150,1567), that is 1250 − 100 and 1667 − 100.
                Assert.Equal(Color.White.ToArgb(), ed.Page.GetPixel(100, 100).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), ed.Page.GetPixel(1250 - 100, 1667 - 100).ToArgb());

                // After the 180° turn, a counterclockwise quarter turn leaves page 0 landscape.
                PageMenu(ed, 0, "miPageRotateCCW");
                Assert.Equal(new Size(1667, 1250), ed.Page.Size);

                PageMenu(ed, 2, "miPageDeskewRight");
                using (var bmp = new Bitmap(ed.Pages[2]))
                    Assert.NotEqual(TestFiles.SquareGrey(ed.Pages[0]), bmp.GetPixel(250, 45).R);
            }
        }

        [Fact]
        public void PagesMoveUpDownAndToAChosenPlaceWithUndo()
        {
            using (var ed = Editor.WithPdf(3))
            {
                // Moving page 0 down swaps it with page 1, so {0,40,80} becomes {40,0,80}; moving
                // the last page up then gives {40,80,0}.
                PageMenu(ed, 0, "miPageMoveDown");
                Assert.Equal(new[] { 40, 0, 80 }, Greys(ed));
                PageMenu(ed, 2, "miPageMoveUp");
                Assert.Equal(new[] { 40, 80, 0 }, Greys(ed));

                // Move to: pick page 1's tile in the dialog, then "before".
                Editor.Answer(f =>
                {
                    var dlg = (MovePageDialog)f;
                    // The tile with OriginalIndex 0 stands for the first page (grey 40); moving
                    // page 2 (grey 0) before it gives {0,40,80}.
                    object tile = Descend(dlg).First(c => c.GetType().Name == "TilePanel" && (int)c.GetType().GetProperty("OriginalIndex").GetValue(c) == 0);
                    typeof(MovePageDialog).GetMethod("Tile_Clicked", Private).Invoke(dlg, new[] { tile });
                    typeof(MovePageDialog).GetMethod("btnMoveBefore_Click", Private).Invoke(dlg, new object[] { null, EventArgs.Empty });
                });
                PageMenu(ed, 2, "miPageMovePages");
                Assert.Equal(new[] { 0, 40, 80 }, Greys(ed));

                // One undo reverts only the last move, back to {40,80,0}.
                ed.Call("PerformUndo");
                Assert.Equal(new[] { 40, 80, 0 }, Greys(ed));
            }
        }

        /// <summary>
        /// Every control under c, depth first, each one before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Descend(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descend(x)));

        [Fact]
        public void DuplicateCopyCutAndPastePages()
        {
            using (var ed = Editor.WithPdf(3))
            {
                // The copy goes right after page 1: {0,40,80} becomes {0,40,40,80}.
                PageMenu(ed, 1, "miPageDuplicate");
                Assert.Equal(new[] { 0, 40, 40, 80 }, Greys(ed));

                PageMenu(ed, 3, "miPageCopy");
                // Paste puts the copied last page (80) before the clicked page 0, giving
                // {80,0,40,40,80}.
                PageMenu(ed, 0, "miPagePaste");
                Assert.Equal(new[] { 80, 0, 40, 40, 80 }, Greys(ed));

                // Cut removes page 2, a 40, leaving {80,0,40,80}; pasting it at page 0 then gives
                // {40,80,0,40,80}.
                PageMenu(ed, 2, "miPageCut");
                Assert.Equal(new[] { 80, 0, 40, 80 }, Greys(ed));
                PageMenu(ed, 0, "miPagePaste");
                Assert.Equal(new[] { 40, 80, 0, 40, 80 }, Greys(ed));
            }
        }

        [Fact]
        public void SelectedPagesAreDeletedFromTheEditMenuAndMarkedPagesLeftOutOnSave()
        {
            using (var ed = Editor.WithPdf(4))
            {
                var lb = ed.Control<ThumbnailListBox>("lbImages");
                // Select All ticks every page and Deselect All clears them; the two toggles then
                // tick pages 0 and 2.
                PageMenu(ed, 0, "miPageSelectAll");
                Assert.Equal(new[] { 0, 1, 2, 3 }, lb.GetCheckedPageIndices());
                PageMenu(ed, 0, "miPageDeselectAll");
                Assert.Empty(lb.GetCheckedPageIndices());
                PageMenu(ed, 0, "miPageSelectToggle");
                PageMenu(ed, 2, "miPageSelectToggle");

                // Opening the Edit menu sets its items' enabled state, so its handler runs before
                // Enabled is read.
                ed.Call("MiEdit_DropDownOpening", null, EventArgs.Empty);
                var deleteSelected = ed.Control<ToolStripMenuItem>("miEditDeleteSelPages");
                Assert.True(deleteSelected.Enabled);
                deleteSelected.PerformClick();
                // Deleting the ticked pages 0 and 2 (greys 0 and 80) leaves {40,120}, and one undo
                // brings all four back.
                Assert.Equal(new[] { 40, 120 }, Greys(ed));
                ed.Call("PerformUndo");
                Assert.Equal(new[] { 0, 40, 80, 120 }, Greys(ed));

                // A page marked for deletion stays in the editor but is left out when the PDF is
                // rebuilt: four pages give three, and after unmarking they give four again.
                PageMenu(ed, 1, "miPageMarkDelete");
                string output = Path.Combine(TestFiles.NewFolder(), "out.pdf");
                ed.Call("RebuildPdfFromTempFolder", output);
                Assert.Equal(3, PageCount(output));
                PageMenu(ed, 1, "miPageUnmarkDelete");
                ed.Call("RebuildPdfFromTempFolder", output);
                Assert.Equal(4, PageCount(output));

                // Deleting the current page acts at once, without any ticks: four pages become
                // three.
                PageMenu(ed, 3, "miPageDeleteCurPage");
                Assert.Equal(3, ed.Pages.Length);
            }
        }

        [Fact]
        public void TheEditMenuFollowsTheDocumentsState()
        {
            using (var ed = new Editor())
            {
                // A fresh window has no document and no history, so these items are disabled.
                ed.Call("MiEdit_DropDownOpening", null, EventArgs.Empty);
                Assert.False(ed.Control<ToolStripMenuItem>("miEditSelectAll").Enabled);
                Assert.False(ed.Control<ToolStripMenuItem>("miEditDeleteSelPages").Enabled);
                Assert.False(ed.Control<ToolStripMenuItem>("miEditUndo").Enabled);

                ed.Call("LoadFileFromPath", TestFiles.MakePdf(2), false);
                ed.Call("MiEdit_DropDownOpening", null, EventArgs.Empty);
                Assert.True(ed.Control<ToolStripMenuItem>("miEditSelectAll").Enabled);
                // No page is ticked yet, so there is nothing to delete.
                Assert.False(ed.Control<ToolStripMenuItem>("miEditDeleteSelPages").Enabled);
                ed.Control<ToolStripMenuItem>("miEditSelectAll").PerformClick();
                Assert.Equal(new[] { 0, 1 }, ed.Control<ThumbnailListBox>("lbImages").GetCheckedPageIndices());
            }
        }

        [Fact]
        public void PagesFromAnotherPdfImagesOrABlankPageAreInsertedWithUndo()
        {
            using (var ed = Editor.WithPdf(2))
            {
                // Page 1 is made current. The inserted two-page PDF goes before it, so {0,40}
                // becomes {0,0,40,40}; inserting it after page 1 would have given {0,40,0,40}.
                ed.Call("LbImages_NavigateTo", 1);
                Editor.Answer(Editor.File(TestFiles.MakePdf(2)));
                // The Page menu's opening handler runs first, as it would when the user opens the
                // menu.
                ed.Call("MiPage_DropDownOpening", ed.Control<ToolStripMenuItem>("miPage"), EventArgs.Empty);
                Editor.Find(ed.Control<ToolStripMenuItem>("miPage").DropDownItems, "miPageInsertPdf").PerformClick();
                Editor.Pump();
                Assert.Equal(new[] { 0, 0, 40, 40 }, Greys(ed));

                // With false, the blank page goes to the end: it is page 4 of 5 even though page 1
                // is current.
                ed.Call("InsertOrAppendBlankPage", false);
                Assert.Equal(5, ed.Pages.Length);
                using (var blank = new Bitmap(ed.Pages[4]))
                    Assert.Equal(Color.White.ToArgb(), blank.GetPixel(100, 100).ToArgb());

                Editor.Answer(Editor.File(TestFiles.MakePng(300, 200, Color.Blue)));
                // The image page is likewise added at the end, as page 5 of 6.
                ed.Call("InsertOrAppendFromImages", false);
                Assert.Equal(6, ed.Pages.Length);
                using (var image = new Bitmap(ed.Pages[5]))
                    Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(10, 10).ToArgb());

                // The image page turns grey.
                PageMenu(ed, 5, "miPageConvertGrayscale");
                using (var grey = new Bitmap(ed.Pages[5]))
                {
                    Color c = grey.GetPixel(10, 10);
                    Assert.True(c.R == c.G && c.G == c.B);
                }

                // Four undos reverse, last first, the greyscale change, the image page, the blank
                // page and the PDF insert, which leaves {0,40}.
                ed.Call("PerformUndo");
                ed.Call("PerformUndo");
                ed.Call("PerformUndo");
                ed.Call("PerformUndo");
                Assert.Equal(new[] { 0, 40 }, Greys(ed));
            }
        }

        [Fact]
        public void ExtractAndSplitWritePdfsOfTheirPages()
        {
            using (var ed = Editor.WithPdf(3))
            {
                string folder = TestFiles.NewFolder();
                string extracted = Path.Combine(folder, "extract.pdf");
                // The first window is dismissed, the save dialog gets the path, and the window
                // after saving is dismissed; only page 1 goes into the file.
                Editor.Answer(Editor.Dismiss, Editor.File(extracted), Editor.Dismiss);
                PageMenu(ed, 1, "miPageExtractPages");
                Assert.Equal(1, PageCount(extracted));

                Editor.Answer(Editor.Dismiss, Editor.File(Path.Combine(folder, "doc_part1.pdf")), Editor.Dismiss);
                // Splitting at page 1 under the name doc_part1.pdf writes one page to that file
                // and the other two to doc_part2.pdf.
                PageMenu(ed, 1, "miPageSplitPdf");
                Assert.Equal(1, PageCount(Path.Combine(folder, "doc_part1.pdf")));
                Assert.Equal(2, PageCount(Path.Combine(folder, "doc_part2.pdf")));
            }
        }

        [Fact]
        public void DivideSplitsThePageAlongTwoBoxesAndABoxMovedPastTheEdgeKeepsItsRightEdge()
        {
            using (var ed = Editor.WithPdf(1))
            {
                // At 100%, display and page pixels coincide.
                ed.Call("ApplyMainZoomActual", (Point?)null);
                // Entering divide mode asks for a file and writes the current page there as a
                // one-page PDF.
                string a5 = Path.Combine(TestFiles.NewFolder(), "A5-in.pdf");
                Editor.Answer(Editor.File(a5));
                ed.Call("ToggleDivideMode");
                Assert.Equal(1, PageCount(a5));

                // Box 1 is drawn from (60,60) to (260,460), which is 200 × 400; box 2 runs from
                // (600,60) to (900,460), which is 300 × 400.
                ed.Call("DrawOrApplyDivideRect", 1);
                ed.Drag(new Point(60, 60), new Point(260, 460));
                ed.Call("DrawOrApplyDivideRect", 2);
                ed.Drag(new Point(600, 60), new Point(900, 460));
                // Box 1 is moved left as far as it goes: half of it past the page's edge.
                ed.Drag(new Point(160, 200), new Point(-200, 200));
                // The drag asked for a move of 360 px to the left, but box 1 stops at x =
                // −100..100. Its on-page part, 0..100, makes the first page 100 × 400, and box 2
                // makes the second page 300 × 400.
                ed.Call("DivideCurrentPageIntoTwo");

                Assert.Equal(2, ed.Pages.Length);
                Assert.Equal(new Size(100, 400), ed.Page.Size);
                using (var rightHalf = new Bitmap(ed.Pages[1]))
                    Assert.Equal(new Size(300, 400), rightHalf.Size);
            }
        }

        [Fact]
        public void RegistrationGatedFeaturesStopWhenTheGateSaysNo()
        {
            using (var ed = Editor.WithPdf(3))
            {
                // The flag is static, so the finally block restores it; left false, it would also
                // make the gated features of later tests stop.
                FeatureGate.DummyTreatAsRegistered = false;
                try
                {
                    string extracted = Path.Combine(TestFiles.NewFolder(), "extract.pdf");
                    // Each feature shows the registration notice only; had one gone on, its next
                    // window would be counted too.
                    int dialogs = 0;
                    Action<Form> count = f => { dialogs++; f.Close(); };
                    // Four answers are queued so that any window past the notices would be
                    // counted. Unused answers stay queued until Dispose disposes their timers.
                    Editor.Answer(count, count, count, count);
                    PageMenu(ed, 1, "miPageExtractPages");
                    ed.Call("OpenPageNumberingDialog");
                    Editor.Pump();
                    Assert.Equal(2, dialogs);
                    Assert.False(File.Exists(extracted));
                    // An empty undo stack shows that neither feature changed a page.
                    Assert.Empty(ed.Get<System.Collections.IList>("_undoStack"));
                }
                finally
                {
                    FeatureGate.DummyTreatAsRegistered = true;
                }
            }
        }

        [Fact]
        public void PageNumbersAreStampedOnEveryPageKeptInTheStoreAndUndone()
        {
            using (var ed = Editor.WithPdf(2))
            {
                // Each page file is loaded into a bitmap, keyed by its path, so its pixels can be
                // compared after numbering and again after undo.
                var before = ed.Pages.ToDictionary(p => p, p => new Bitmap(p));
                // Dismiss passes the gate's notice, and OK is then invoked with the dialog's
                // starting settings.
                Editor.Answer(Editor.Dismiss, f =>
                {
                    var dlg = (PageNumberingForm)f;
                    typeof(PageNumberingForm).GetMethod("btnOK_Click", Private).Invoke(dlg, new object[] { null, EventArgs.Empty });
                });
                ed.Call("OpenPageNumberingDialog");

                Assert.All(before.Keys, p => Assert.True(Changed(before[p], p) > 0, "no number on " + p));
                // The chosen location is saved as "1" in the settings store.
                Assert.Equal("1", vxFormUtil.ReadOneItemFromRegistry("pageNumLocation"));

                ed.Call("PerformUndo");
                // Undo puts every page file back pixel for pixel.
                Assert.All(before.Keys, p => Assert.Equal(0, Changed(before[p], p)));

                // Top left with the prefix "Page": the whole label lies inside the page's margin,
                // so the leftmost columns stay as they were.
                Editor.Answer(Editor.Dismiss, f =>
                {
                    var dlg = (PageNumberingForm)f;
                    ((RadioButton)typeof(PageNumberingForm).GetField("rbTopLeft", Private).GetValue(dlg)).Checked = true;
                    ((RadioButton)typeof(PageNumberingForm).GetField("rbPrefixPage", Private).GetValue(dlg)).Checked = true;
                    typeof(PageNumberingForm).GetMethod("btnOK_Click", Private).Invoke(dlg, new object[] { null, EventArgs.Empty });
                });
                ed.Call("OpenPageNumberingDialog");
                Assert.True(Changed(before[ed.Pages[0]], ed.Pages[0]) > 0);
                // The first eight columns of every row are compared in full.
                using (var now = new Bitmap(ed.Pages[0]))
                    for (int y = 0; y < now.Height; y++)
                        for (int x = 0; x < 8; x++)
                            Assert.Equal(before[ed.Pages[0]].GetPixel(x, y), now.GetPixel(x, y));
            }
        }
    }
}
