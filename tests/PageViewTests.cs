/*
 * These tests check the editor's single-page view: fit versus 100% zoom, a scroll position held
 * while the view moves, keyboard commands, selection edits that reach into the margin, and the
 * zoom cursors. Each test opens a generated PDF through `Editor.WithPdf`. It then drives the form
 * by calling handlers and private members by name, and reads its fields back to assert on them.
 * `Editor.Pump` runs between steps so that queued window messages are handled before the next
 * assertion.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace drasaTro.Tests
{
    public class PageViewTests
    {
        /// <summary>
        /// In fit mode the picture box is expected to match this client size exactly, so several
        /// asserts compare against it.
        /// </summary>
        private static Size Client(Editor ed) => ed.Control<Panel>("mainImageScrollPanel").ClientSize;

        private static void Click(Editor ed, Point display)
        {
            // Down and up at the same point with no move between them, so the editor sees a click
            // rather than a drag.
            ed.Mouse("PbMain_SelectMouseDown", display);
            ed.Mouse("PbMain_SelectMouseUp", display);
            Editor.Pump();
        }

        [Fact]
        public void OpensFittedAndEachZoomCommandSwitchesTheView()
        {
            using (var ed = Editor.WithPdf(2))
            {
                var pb = ed.Control<PictureBox>("pbMain");
                Assert.False(ed.Get<bool>("_mainZoomActual"));
                Assert.Equal(Client(ed), pb.Size);

                // A click on the fitted page shows it at 100% with the clicked spot in view.
                Click(ed, new Point(pb.Width / 2, pb.Height - 5));
                Assert.True(ed.Get<bool>("_mainZoomActual"));
                Assert.Equal(ed.Page.Size, pb.Size);
                Point scroll = (Point)ed.Call("CaptureMainScroll");
                // The row 20 px above the page's bottom must lie between the top and bottom of the
                // visible band. This shows that the zoom scrolled toward the clicked spot near the
                // page's foot, not to the top.
                Assert.InRange(ed.Page.Height - 20, scroll.Y, scroll.Y + Client(ed).Height);

                // The window's resize keeps 100%.
                ed.Form.Size = new Size(1000, 800);
                Editor.Pump();
                Assert.True(ed.Get<bool>("_mainZoomActual"));
                Assert.Equal(ed.Page.Size, pb.Size);

                // A second click, and the toolbar button, go back to fit.
                Click(ed, new Point(10, 10));
                Assert.False(ed.Get<bool>("_mainZoomActual"));
                Assert.Equal(Client(ed), pb.Size);
                ed.Call("btnMainZoomToggle_Click", null, System.EventArgs.Empty);
                Assert.True(ed.Get<bool>("_mainZoomActual"));
                ed.Call("btnMainZoomToggle_Click", null, System.EventArgs.Empty);
                Assert.False(ed.Get<bool>("_mainZoomActual"));

                ed.Call("ApplyMainZoomToWidth");
                // Fit-to-width may leave room for a vertical scroll bar, so the width may be up to
                // one scroll-bar width under the client width.
                Assert.InRange(pb.Width, Client(ed).Width - SystemInformation.VerticalScrollBarWidth, Client(ed).Width);
                // The height must keep the page's aspect ratio within ±1 px of integer rounding.
                // For a 1250x1667 page shown 1000 wide, 1000*1667/1250 = 1333.
                Assert.InRange(pb.Height, pb.Width * ed.Page.Height / ed.Page.Width - 1, pb.Width * ed.Page.Height / ed.Page.Width + 1);
            }
        }

        [Fact]
        public void AHeldScrollPositionComesBackAfterTheViewMovesAndFollowsTheUser()
        {
            using (var ed = Editor.WithPdf(1))
            {
                ed.Call("ApplyMainZoomActual", (Point?)new Point(600, 800));
                var held = new Point(100, 300);
                ed.Call("RestoreMainScroll", held);
                // The hold is armed only after the view already sits at the held point, so the
                // held point is a real scroll position.
                ed.Call("ArmScrollHold", held);

                // Jumping to the origin stands for the view moving under the hold. After the sleep
                // and pump, any deferred restore has had time to run and bring the view back.
                ed.Call("RestoreMainScroll", new Point(0, 0));
                System.Threading.Thread.Sleep(150);
                Editor.Pump();
                Assert.Equal(held, ed.Call("CaptureMainScroll"));

                // A scroll by the user while the hold lasts becomes the held position.
                ed.Control<Panel>("mainImageScrollPanel").AutoScrollPosition = new Point(50, 500);
                // A position the user sets by hand while the hold is active replaces the held
                // point instead of being undone.
                ed.Call("AdoptUserMainScroll");
                Assert.Equal(new Point(50, 500), ed.Get<Point>("_heldMainScroll"));

                ed.Call("ReleaseScrollHold");
                Assert.False(ed.Get<bool>("_holdMainScroll"));
            }
        }

        [Fact]
        public void EscapeClearsTheSelectionAndArrowKeysStepThroughPages()
        {
            using (var ed = Editor.WithPdf(3))
            {
                ed.Set("selRect", new Rectangle(10, 10, 50, 50));
                ed.Call("ProcessCmdKey", new Message(), Keys.Escape);
                Assert.Equal(Rectangle.Empty, ed.Get<Rectangle>("selRect"));

                ed.Call("ProcessCmdKey", new Message(), Keys.Right);
                Assert.Equal(1, ed.PageIndex);
                // Page index 1 of the generated PDF has its square in grey 40*1 = 40, which shows
                // the right page was loaded.
                Assert.Equal(40, TestFiles.SquareGrey(ed.Page));
                ed.Call("ProcessCmdKey", new Message(), Keys.Left);
                Assert.Equal(0, ed.PageIndex);
            }
        }

        [Fact]
        public void ASelectionStretchedIntoTheMarginIsErasedAndCroppedOnlyUpToItsOwnEdges()
        {
            using (var ed = Editor.WithPdf(1))
            {
                // Fitted, the page has a margin on its left. A right-drag inside the black square
                // makes the selection, and its left handle is dragged into that margin.
                Rectangle page = (Rectangle)ed.Call("GetImageRenderRect");
                Point a = new Point(page.X + 40, page.Y + 40), b = new Point(page.X + 80, page.Y + 80);
                ed.Mouse("PbMain_SelectMouseDown", a, MouseButtons.Right);
                ed.Mouse("PbMain_SelectMouseMove", new Point(a.X + 20, a.Y + 20), MouseButtons.Right);
                ed.Mouse("PbMain_SelectMouseMove", b, MouseButtons.Right);
                ed.Mouse("PbMain_SelectMouseUp", b, MouseButtons.Right);
                // The drag starts on the selection's left edge, 20 px below its top corner, and
                // ends 20 px left of the page's drawn area, inside the margin.
                ed.Drag(new Point(a.X, a.Y + 20), new Point(page.X - 20, a.Y + 20));
                Rectangle sel = ed.Get<Rectangle>("selRect");
                Assert.True(sel.Left < page.X);
                // Display points are mapped to page pixels so the later checks can work in the
                // page's own coordinates.
                Point topLeft = (Point)ed.Call("TranslateZoomMousePosition", sel.Location);
                Point right = (Point)ed.Call("TranslateZoomMousePosition", new Point(sel.Right, sel.Bottom));

                // Delete erases up to the selection's right edge; the square goes on past it.
                ed.Call("ProcessCmdKey", new Message(), Keys.Delete);
                // 10 px inside the selection's right edge is now white. 10 px outside it the
                // square is still black, so the erase stopped at that edge.
                Assert.Equal(Color.White.ToArgb(), ed.Page.GetPixel(right.X - 10, right.Y - 10).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), ed.Page.GetPixel(right.X + 10, right.Y - 10).ToArgb());

                // Crop keeps the same part of the page.
                ed.Call("PerformUndo");
                // The selection is set again after undo so that the crop uses exactly the
                // rectangle from the delete.
                ed.Set("selRect", sel);
                ed.Call("ApplyCropFromUi");
                // The width equals right.X because the part of the selection out in the margin is
                // clamped to page column 0. The height runs from the mapped top to the mapped
                // bottom.
                Assert.Equal(new Size(right.X, right.Y - topLeft.Y), ed.Page.Size);
            }
        }

        [Fact]
        public void ThePageShowsAZoomInAndAZoomOutCursorBuiltFromBitmaps()
        {
            using (var ed = Editor.WithPdf(1))
            {
                var pb = ed.Control<PictureBox>("pbMain");
                ed.Call("UpdatePbMainZoomCursor");
                Cursor zoomIn = pb.Cursor;
                ed.Call("ApplyMainZoomActual", (Point?)null);
                ed.Call("UpdatePbMainZoomCursor");
                Cursor zoomOut = pb.Cursor;

                // In fit mode the cursor offers zoom-in, and at 100% it offers zoom-out, so the
                // two cursor objects must differ.
                Assert.NotSame(zoomIn, zoomOut);
                Assert.Equal(new Size(32, 32), zoomIn.Size);
                Assert.DoesNotContain(zoomIn, new[] { Cursors.Default, Cursors.Hand, Cursors.Arrow });
            }
        }
    }
}
