/*
 * Drives each editing tool the way a user would: the tool's toolbar handler is called with its
 * button as sender, then the mouse or keys go through MainForm's own handlers. Results are read
 * either from MainForm's private state or from the page file after the shown page is flushed to
 * it. Style choices are also checked in the per-user settings store, where they are saved as soon
 * as they change.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace drasaTro.Tests
{
    /// <summary>The toolbar's tools at 100%, where display and page pixels coincide.</summary>
    public class EditingToolTests
    {
        private static Editor AtActualSize(int pages = 1)
        {
            var ed = Editor.WithPdf(pages);
            // The cast keeps null as one argument; a bare null would bind to Call's whole params
            // array.
            ed.Call("ApplyMainZoomActual", (Point?)null);
            return ed;
        }

        /// <summary>
        /// The control name is the handler name without _Click; for example, btnMainEraseTool_Click
        /// gets btnMainEraseTool as its sender.
        /// </summary>
        private static void Press(Editor ed, string button) => ed.Call(button, ed.Control<Control>(button.Replace("_Click", "")), EventArgs.Empty);

        private static Color Saved(Editor ed, int x, int y)
        {
            // Flushing first makes the page file hold the edits before it is read back.
            ed.Call("FlushCurrentPageToWorkingFile");
            using (var bmp = new Bitmap(ed.Pages[ed.PageIndex]))
                return bmp.GetPixel(x, y);
        }

        [Fact]
        public void EraseFillsTheDraggedRectangleWithTheBackgroundColour()
        {
            using (var ed = AtActualSize())
            {
                Press(ed, "btnMainEraseTool_Click");
                ed.Drag(new Point(60, 60), new Point(200, 200));
                // (100,100) lies inside the dragged box 60..200 and turns white, the unchanged
                // background colour; (230,230) lies outside it and keeps the page's black.
                Assert.Equal(Color.White.ToArgb(), Saved(ed, 100, 100).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), Saved(ed, 230, 230).ToArgb());
                Assert.True(ed.Get<bool>("_documentDirty"));
            }
        }

        [Fact]
        public void BrushDrawsInTheBrushColourAndEscapeLeavesTheTool()
        {
            using (var ed = AtActualSize())
            {
                ed.Set("_mainBrushColor", Color.Red);
                Press(ed, "btnMainBrushTool_Click");
                ed.Drag(new Point(300, 500), new Point(700, 500));
                // Drag also moves through the midpoint (500,500), which lies on the 300..700
                // stroke.
                Assert.Equal(Color.Red.ToArgb(), Saved(ed, 500, 500).ToArgb());

                // Escape goes through ProcessCmdKey, the form-level key handler.
                ed.Call("ProcessCmdKey", new Message(), Keys.Escape);
                Assert.Equal(Editor.Nested("MainEditTool", "None"), ed.Get<object>("_mainEditTool"));
            }
        }

        [Fact]
        public void TextIsTypedInADraggedBoxCommittedWithCtrlEnterAndItsStyleIsKept()
        {
            using (var ed = AtActualSize())
            {
                Press(ed, "btnMainBold_Click");
                Assert.Equal("1", vxFormUtil.ReadOneItemFromRegistry("editFontBold"));
                ed.Control<NumericUpDown>("nudMainFontSize").Value = 40;
                Assert.Equal("40", vxFormUtil.ReadOneItemFromRegistry("editFontSize"));

                Press(ed, "btnMainTextTool_Click");
                // The drag from (300,400) to (900,520) marks a 600 × 120 text box, and characters
                // then arrive through the form's KeyPress handler.
                ed.Drag(new Point(300, 400), new Point(900, 520));
                foreach (char c in "Hello.")
                    ed.Call("MainForm_KeyPress", ed.Form, new KeyPressEventArgs(c));
                // Plain Enter starts a new line in the box.
                ed.Call("ProcessCmdKey", new Message(), Keys.Enter);
                ed.Call("MainForm_KeyPress", ed.Form, new KeyPressEventArgs('b'));
                // Home at the start of the text stays there, and Down goes to the next line's start.
                foreach (Keys key in new[] { Keys.Up, Keys.Home, Keys.Home, Keys.Down })
                    ed.Call("ProcessCmdKey", new Message(), key);
                // Up, Home, Home and Down leave the caret at the start of the second line, before
                // b, so typing a gives Hello.\nab.
                ed.Call("MainForm_KeyPress", ed.Form, new KeyPressEventArgs('a'));
                Assert.Equal("Hello.\nab", ed.Get<System.Text.StringBuilder>("_mainLiveText").ToString());
                // A style button clicked while typing hands the keys back to the page.
                ed.Control<Button>("btnMainBold").Focus();
                Press(ed, "btnMainBold_Click");
                Assert.Equal("0", vxFormUtil.ReadOneItemFromRegistry("editFontBold"));
                Assert.True(ed.Control<PictureBox>("pbMain").Focused);
                ed.Call("ProcessCmdKey", new Message(), Keys.Control | Keys.Enter);
                // Ctrl+Enter ends the text box.
                Assert.False(ed.Get<bool>("_mainTextActive"));

                // Every second pixel of the 600 × 120 box is sampled, 300 × 60 = 18,000 points;
                // more than 100 samples with red below 100 show that dark text was drawn.
                int dark = 0;
                ed.Call("FlushCurrentPageToWorkingFile");
                using (var bmp = new Bitmap(ed.Pages[0]))
                    for (int x = 300; x < 900; x += 2)
                        for (int y = 400; y < 520; y += 2)
                            if (bmp.GetPixel(x, y).R < 100) dark++;
                Assert.True(dark > 100, "no text was drawn");
            }
        }

        [Fact]
        public void TheEyedroppersPickTheColoursFromThePage()
        {
            using (var ed = AtActualSize(3))
            {
                ed.Call("LbImages_NavigateTo", 2);
                // Zoom is set to 100% again on the new page so that click points stay equal to
                // page pixels.
                ed.Call("ApplyMainZoomActual", (Point?)null);
                Color grey = ed.Page.GetPixel(100, 100);

                // Each eyedropper is pressed and one point is clicked; then both its colour field
                // and its swatch panel must hold that page colour.
                foreach (var (button, field, panel) in new[] {
                    ("btnMainEyedropBg_Click", "_mainBgColor", "panelMainBgColor"),
                    ("btnMainEyedropBrush_Click", "_mainBrushColor", "panelMainBrushColor"),
                    ("btnMainEyedropFont_Click", "_mainFontColor", "panelMainFontColor") })
                {
                    Press(ed, button);
                    ed.Mouse("PbMain_SelectMouseDown", new Point(100, 100));
                    ed.Mouse("PbMain_SelectMouseUp", new Point(100, 100));
                    Assert.Equal(grey.ToArgb(), ed.Get<Color>(field).ToArgb());
                    Assert.Equal(grey.ToArgb(), ed.Control<Panel>(panel).BackColor.ToArgb());
                }
            }
        }

        [Fact]
        public void AnInsertedImageIsPlacedCommittedRememberedAndCanBeMadeTransparent()
        {
            string png = TestFiles.MakePng(50, 40, Color.Blue);
            using (var ed = AtActualSize())
            {
                // The queued answer fills in the file dialog that the insert button opens.
                Editor.Answer(Editor.File(png));
                Press(ed, "btnMainInsertImage_Click");
                // A click at (400,400) places the image, which stays separate from the page until
                // it is committed.
                ed.Mouse("PbMain_SelectMouseDown", new Point(400, 400));
                ed.Mouse("PbMain_SelectMouseUp", new Point(400, 400));
                Assert.True((bool)ed.Call("HasPlacedInsertImage"));

                // Make transparent, past the registration gate's notice, clears the clicked colour
                // of the placed image.
                Editor.Answer(Editor.Dismiss, dlg =>
                {
                    var t = typeof(MakeTransparentForm);
                    var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                    t.GetMethod("pbPreview_MouseClick", flags).Invoke(dlg, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
                    t.GetMethod("btnOk_Click", flags).Invoke(dlg, new object[] { null, EventArgs.Empty });
                });
                ed.Call("BeginMakeTransparentOnSelectedImage");
                // Every pixel of the image is the clicked blue, so (10,10) ends with alpha 0.
                Assert.Equal(0, ed.Get<Bitmap>("_mainInsertImageBitmap").GetPixel(10, 10).A);

                // A new opaque copy replaces the transparent one so that the commit leaves blue on
                // the page.
                ed.Set("_mainInsertImageBitmap", new Bitmap(png));
                Rectangle placed = ed.Get<Rectangle>("_mainInsertImageRect");
                ed.Call("ProcessCmdKey", new Message(), Keys.Control | Keys.Enter);
                Assert.False((bool)ed.Call("HasPlacedInsertImage"));
                // (X + 25, Y + 20) is the centre of the 50 × 40 image, and at 100% the placement
                // coordinates are page pixels.
                Assert.Equal(Color.Blue.ToArgb(), Saved(ed, placed.X + 25, placed.Y + 20).ToArgb());
                // Committing also records the image's path, and its folder becomes the most recent
                // one.
                Assert.Equal(png, vxFormUtil.ReadOneItemFromRegistry("insertedImage1FullPath"));
                Assert.Equal(Path.GetDirectoryName(png), ed.Call("GetMostRecentInsertedImageFolder"));
            }
        }
    }
}
