/*
 * These tests check the editor's multi-page display modes and full screen against three-page or
 * one-page PDFs. Modes are changed either through key commands or by calling `SetPageDisplayMode`
 * with a value of the nested `PageDisplayMode` type. The tests then inspect the shared panel, the
 * page rectangles, the scroll offset and the menu checks.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace drasaTro.Tests
{
    public class ViewModeTests
    {
        /// <summary>
        /// `Editor.Nested` resolves the named member of the editor's nested `PageDisplayMode` type,
        /// so tests can pass modes by name.
        /// </summary>
        private static void Mode(Editor ed, string mode) => ed.Call("SetPageDisplayMode", Editor.Nested("PageDisplayMode", mode));

        private static bool Checked(Editor ed, string item) => ed.Control<ToolStripMenuItem>(item).Checked;

        [Fact]
        public void ContinuousShowsThePagesOneUnderAnotherAndAClickPicksThePage()
        {
            using (var ed = Editor.WithPdf(3))
            {
                // Ctrl+8 is the key path into the continuous view, and it should hide the
                // single-page picture box.
                ed.Call("ProcessCmdKey", new Message(), Keys.Control | Keys.D8);
                Editor.Pump();
                var panel = ed.Get<Control>("_docViewPanel");
                Assert.True(panel.Visible);
                Assert.False(ed.Control<PictureBox>("pbMain").Visible);
                Assert.True(Checked(ed, "miViewModeContinuous"));
                Assert.False(Checked(ed, "miViewModeSinglePage"));

                Rectangle[] rects = ed.Get<Rectangle[]>("_docViewPageRects");
                Assert.Equal(3, rects.Length);
                // Continuous layout stacks pages top to bottom without overlap and aligns their
                // left edges.
                Assert.True(rects[0].Bottom <= rects[1].Top && rects[1].Bottom <= rects[2].Top);
                Assert.Equal(rects[0].Left, rects[2].Left);

                // Scrolling moves the pages up, within the content.
                ed.Call("SetDocViewScrollY", 200);
                // Scrolling by 200 moves every page rectangle up by 200, so the rectangles are in
                // panel coordinates.
                Assert.Equal(rects[1].Top - 200, ed.Get<Rectangle[]>("_docViewPageRects")[1].Top);
                ed.Call("SetDocViewScrollY", int.MaxValue);
                // An oversized scroll value is clamped to the last offset at which content still
                // fills the panel: content height minus client height.
                Assert.Equal(ed.Get<int>("_docViewContentH") - panel.ClientSize.Height, ed.Get<int>("_docViewScrollY"));

                Rectangle third = ed.Get<Rectangle[]>("_docViewPageRects")[2];
                // A click inside a page's rectangle makes that page current, here index 2.
                ed.Call("DocViewPanel_MouseDown", panel, new MouseEventArgs(MouseButtons.Left, 1, third.X + 5, third.Y + 5, 0));
                Assert.Equal(2, ed.PageIndex);

                Mode(ed, "SinglePage");
                Assert.False(panel.Visible);
                Assert.True(ed.Control<PictureBox>("pbMain").Visible);
                Assert.True(Checked(ed, "miViewModeSinglePage"));
            }
        }

        [Fact]
        public void TwoPagesShowsASpreadPagesBySpreadsAndZoom100LeavesIt()
        {
            using (var ed = Editor.WithPdf(3))
            {
                Mode(ed, "TwoPages");
                Rectangle[] rects = ed.Get<Rectangle[]>("_docViewPageRects");
                // In two-page mode the first spread puts pages 0 and 1 side by side on one row.
                Assert.True(rects[0].Right <= rects[1].Left && rects[0].Top == rects[1].Top);
                Assert.True(Checked(ed, "miViewModeTwoPages"));

                ed.Call("ProcessCmdKey", new Message(), Keys.Right);
                // Right steps by a whole spread: from base 0 it lands on page 2, which starts the
                // next spread.
                Assert.Equal(2, ed.PageIndex);
                Assert.Equal(2, ed.Get<int>("_docViewSpreadBase"));

                // Zoom to 100% is for editing, so it leaves the spread for the single page.
                ed.Control<ToolStripMenuItem>("miViewActualSize").PerformClick();
                // Asking for 100% zoom leaves the spread view and falls back to the single-page
                // mode.
                Assert.Equal(Editor.Nested("PageDisplayMode", "SinglePage"), ed.Get<object>("_pageDisplayMode"));
                Assert.True(ed.Control<PictureBox>("pbMain").Visible);
                Assert.True(ed.Get<bool>("_mainZoomActual"));
            }
        }

        [Fact]
        public void MultiPageViewsNeedADocumentOfTwoPagesOrMore()
        {
            using (var ed = Editor.WithPdf(1))
            {
                Mode(ed, "Continuous");
                // With only one page, a request for the continuous view is refused and the mode
                // stays single-page. The menu check follows the mode in effect.
                Assert.Equal(Editor.Nested("PageDisplayMode", "SinglePage"), ed.Get<object>("_pageDisplayMode"));
                Assert.True(Checked(ed, "miViewModeSinglePage"));
            }
        }

        [Fact]
        public void FullScreenHidesTheChromeTheWheelPagesAndEscapeLeaves()
        {
            using (var ed = Editor.WithPdf(3))
            {
                ed.Call("ProcessCmdKey", new Message(), Keys.F11);
                Editor.Pump();
                Assert.True(ed.Get<bool>("_fullScreen"));
                Assert.Equal(FormBorderStyle.None, ed.Form.FormBorderStyle);
                Assert.False(ed.Control<MenuStrip>("menuStrip1").Visible);
                Assert.True(ed.Control<ToolStripMenuItem>("miViewFullScreen").Checked);

                // A wheel delta of -120 (one notch down) goes to the next page and +120 to the
                // previous one. Returning true shows that full screen consumed the wheel.
                Assert.True((bool)ed.Call("TryHandleFullScreenPageWheel", -120));
                Assert.Equal(1, ed.PageIndex);
                Assert.True((bool)ed.Call("TryHandleFullScreenPageWheel", 120));
                Assert.Equal(0, ed.PageIndex);

                ed.Call("ProcessCmdKey", new Message(), Keys.Escape);
                Editor.Pump();
                Assert.False(ed.Get<bool>("_fullScreen"));
                Assert.NotEqual(FormBorderStyle.None, ed.Form.FormBorderStyle);
                Assert.True(ed.Control<MenuStrip>("menuStrip1").Visible);
                // Once full screen is left, the wheel is no longer handled as paging.
                Assert.False((bool)ed.Call("TryHandleFullScreenPageWheel", -120));
            }
        }
    }
}
