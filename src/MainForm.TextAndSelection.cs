/*
 * Handles in-place editing on the main page image: typed text, placing an inserted picture, and
 * the selection rectangle with its handles and transforms. Typed text lives in the live text
 * buffer with a caret index. The key helpers edit that buffer, and CommitMainTextEntry draws it
 * into originalImage inside the text box. An inserted picture is loaded by the button handlers,
 * positioned through its handles, and drawn by CommitMainInsertImage. Selection code keeps selRect
 * in pbMain coordinates and maps it to image pixels before it clones or transforms pixels. Each
 * step that changes pixels first calls CaptureUndoPoint, then repaints, flushes the page to the
 * working file and marks the document dirty.
 */
using PdfiumViewer;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Lifetime;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Clipboard = System.Windows.Forms.Clipboard;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Exception = System.Exception;
using File = System.IO.File;
using FileDialog = System.Windows.Forms.FileDialog;
using Image = System.Drawing.Image;
using Pen = System.Drawing.Pen;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using ThreadState = System.Threading.ThreadState;

namespace drasaTro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Maps one editing key to a caret or clipboard helper. It returns true when the key was
        /// used and false so the caller can handle it. keyData is compared whole, modifiers
        /// included, so Shift+Left or Ctrl+Home do not match and return false.
        /// </summary>
        private bool TryHandleMainTextCommandKey(Keys keyData)
        {
            if (keyData == (Keys.C | Keys.Control))
            {
                CopyMainTextToClipboard();
                return true;
            }
            if (keyData == (Keys.X | Keys.Control))
            {
                CutMainTextToClipboard();
                return true;
            }
            if (keyData == (Keys.V | Keys.Control))
            {
                PasteMainTextFromClipboard();
                return true;
            }
            if (keyData == Keys.Left)
            {
                MoveMainTextCaret(-1);
                return true;
            }
            if (keyData == Keys.Right)
            {
                MoveMainTextCaret(1);
                return true;
            }
            if (keyData == Keys.Up)
            {
                MoveMainTextCaretVertical(-1);
                return true;
            }
            if (keyData == Keys.Down)
            {
                MoveMainTextCaretVertical(1);
                return true;
            }
            if (keyData == Keys.Home)
            {
                MoveMainTextHome();
                return true;
            }
            if (keyData == Keys.End)
            {
                MoveMainTextEnd();
                return true;
            }
            if (keyData == Keys.Delete)
            {
                DeleteMainTextForward();
                return true;
            }
            if (keyData == Keys.Back)
            {
                DeleteMainTextBackward();
                return true;
            }
            if (keyData == Keys.Enter || keyData == Keys.Return)
            {
                // Only a bare "\n" goes into the buffer. All line math below counts one character
                // per break, and Copy turns it back into Environment.NewLine.
                InsertMainTextAtCaret("\n");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the caret in the range 0..Length of the buffer. Callers move it without bounds
        /// checks, and the buffer can shrink under it. Example: caret 5 in a 3-character buffer
        /// becomes 3, and caret -1 becomes 0.
        /// </summary>
        private void ClampMainTextCaret()
        {
            if (_mainTextCaret < 0)
            {
                _mainTextCaret = 0;
            }
            if (_mainTextCaret > _mainLiveText.Length)
            {
                _mainTextCaret = _mainLiveText.Length;
            }
        }

        /// <summary>
        /// Every edit ends here. It clamps the caret, turns the blinking caret on so it shows right
        /// after the keystroke, and repaints the page.
        /// </summary>
        private void InvalidateMainTextCaret()
        {
            ClampMainTextCaret();
            _mainTextCursorOn = true;
            pbMain.Invalidate();
        }

        /// <summary>
        /// Empty or null input changes nothing.
        /// </summary>
        private void InsertMainTextAtCaret(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return;
            }
            // "\r\n" is replaced before a lone "\r", because the other order would turn one break
            // into two. Example: "a\r\nb" becomes "a\nb" and the caret advances by 3.
            s = s.Replace("\r\n", "\n").Replace("\r", "\n");
            ClampMainTextCaret();
            _mainLiveText.Insert(_mainTextCaret, s);
            _mainTextCaret += s.Length;
            InvalidateMainTextCaret();
        }

        /// <summary>
        /// Backspace removes the character before the caret and steps the caret back. At position 0
        /// nothing happens and nothing is repainted.
        /// </summary>
        private void DeleteMainTextBackward()
        {
            ClampMainTextCaret();
            if (_mainTextCaret <= 0)
            {
                return;
            }
            _mainLiveText.Remove(_mainTextCaret - 1, 1);
            _mainTextCaret--;
            InvalidateMainTextCaret();
        }

        /// <summary>
        /// Delete removes the character at the caret, which stays put. At the end of the text
        /// nothing happens.
        /// </summary>
        private void DeleteMainTextForward()
        {
            ClampMainTextCaret();
            if (_mainTextCaret >= _mainLiveText.Length)
            {
                return;
            }
            _mainLiveText.Remove(_mainTextCaret, 1);
            InvalidateMainTextCaret();
        }

        /// <summary>
        /// The caret moves without a range check, and InvalidateMainTextCaret clamps it afterwards.
        /// Left at position 0 therefore stays at 0.
        /// </summary>
        private void MoveMainTextCaret(int delta)
        {
            _mainTextCaret += delta;
            InvalidateMainTextCaret();
        }

        /// <summary>
        /// Moves the caret one line up or down and keeps its column where the target line is long
        /// enough. Otherwise the caret lands at that line's end. Any lineDelta below zero means up,
        /// and anything else means down. Only one line is moved whatever the size of lineDelta.
        /// </summary>
        private void MoveMainTextCaretVertical(int lineDelta)
        {
            string t = _mainLiveText.ToString();
            int pos = Math.Max(0, Math.Min(_mainTextCaret, t.Length));
            // The pos == 0 test keeps LastIndexOf from getting a start index of -1; like a miss, it
            // gives lineStart 0. Example: "ab\ncd" with the caret at 4 gives a newline at 2, so
            // lineStart 3 and col 1; Up then lands at 0 + min(1, 2) = 1.
            int lineStart = pos == 0 ? -1 : t.LastIndexOf('\n', pos - 1);
            lineStart = lineStart < 0 ? 0 : lineStart + 1;
            int col = pos - lineStart;
            if (lineDelta < 0)
            {
                // Up from the first line goes to the very start of the text.
                if (lineStart == 0)
                {
                    _mainTextCaret = 0;
                }
                else
                {
                    // prevEnd is the newline that ends the previous line, and prevStart is found
                    // the same way as lineStart. The prevEnd == 0 test covers a text that starts
                    // with a newline. Example: "abcd\nxy" with the caret at 7 has col 2, and Up
                    // gives prevStart 0, prevLen 4 and caret 2.
                    int prevEnd = lineStart - 1;
                    int prevStart = prevEnd == 0 ? 0 : t.LastIndexOf('\n', prevEnd - 1);
                    prevStart = prevStart < 0 ? 0 : prevStart + 1;
                    int prevLen = prevEnd - prevStart;
                    _mainTextCaret = prevStart + Math.Min(col, prevLen);
                }
            }
            else
            {
                // Down from the last line, where no newline follows, goes to the end of the text.
                // Otherwise the next line runs to the following newline or to the end. Example:
                // "ab\ncdef" with the caret at 1 gives nextStart 3 and nextLen 4, so the caret
                // goes to 4.
                int thisNl = t.IndexOf('\n', pos);
                if (thisNl < 0)
                {
                    _mainTextCaret = t.Length;
                }
                else
                {
                    int nextStart = thisNl + 1;
                    int nextNl = t.IndexOf('\n', nextStart);
                    if (nextNl < 0)
                    {
                        nextNl = t.Length;
                    }
                    int nextLen = nextNl - nextStart;
                    _mainTextCaret = nextStart + Math.Min(col, nextLen);
                }
            }
            InvalidateMainTextCaret();
        }

        private void MoveMainTextHome()
        {
            string t = _mainLiveText.ToString();
            int pos = Math.Max(0, Math.Min(_mainTextCaret, t.Length));
            // Home goes just past the previous newline, or to 0 on the first line. The pos == 0
            // test avoids a start index of -1.
            int nl = pos == 0 ? -1 : t.LastIndexOf('\n', pos - 1);
            _mainTextCaret = nl < 0 ? 0 : nl + 1;
            InvalidateMainTextCaret();
        }

        private void MoveMainTextEnd()
        {
            string t = _mainLiveText.ToString();
            int pos = Math.Max(0, Math.Min(_mainTextCaret, t.Length));
            // End stops before the next newline, so the caret stays on the current line, or goes
            // to the text end on the last line.
            int nl = t.IndexOf('\n', pos);
            _mainTextCaret = nl < 0 ? t.Length : nl;
            InvalidateMainTextCaret();
        }

        /// <summary>
        /// Copies the whole buffer, since the text has no selection. It returns false for an empty
        /// buffer or a clipboard failure, and Cut relies on that result.
        /// </summary>
        private bool CopyMainTextToClipboard()
        {
            string t = _mainLiveText.ToString();
            if (string.IsNullOrEmpty(t))
            {
                return false;
            }
            // Clipboard access can throw while another process holds the clipboard. The failure is
            // only reported back, so Cut keeps the text.
            try
            {
                Clipboard.SetText(t.Replace("\n", Environment.NewLine));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cut clears the text only after a successful copy.
        /// </summary>
        private void CutMainTextToClipboard()
        {
            if (!CopyMainTextToClipboard())
            {
                return;
            }
            _mainLiveText.Clear();
            _mainTextCaret = 0;
            InvalidateMainTextCaret();
        }

        /// <summary>
        /// Paste inserts at the caret, and InsertMainTextAtCaret normalizes the line breaks. Any
        /// clipboard exception is swallowed, so a busy clipboard makes the paste do nothing.
        /// </summary>
        private void PasteMainTextFromClipboard()
        {
            try
            {
                if (!Clipboard.ContainsText())
                {
                    return;
                }
                InsertMainTextAtCaret(Clipboard.GetText());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a new text entry with an empty buffer and the caret at 0. Focus goes to the page
        /// so that keys reach the text handlers.
        /// </summary>
        private void BeginMainTextTyping()
        {
            _mainTextActive = true;
            _mainTextCursorOn = true;
            _mainLiveText.Clear();
            _mainTextCaret = 0;
            SetMainTextOverlayVisible(false);
            pbMain.Cursor = Cursors.IBeam;
            FocusPageKeepScroll();
            RefreshStatusSuggestion();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Focusing a child of a scroll panel can scroll it into view. The saved position is put
        /// back afterwards. AutoScrollPosition reads back negative offsets but is set with positive
        /// ones, hence the negation.
        /// </summary>
        private void FocusPageKeepScroll()
        {
            Point scrollPos = mainImageScrollPanel.AutoScrollPosition;
            pbMain.Focus();
            mainImageScrollPanel.AutoScrollPosition = new Point(-scrollPos.X, -scrollPos.Y);
        }

        /// <summary>
        /// Does nothing unless an entry is being typed or its box is being created. Otherwise it
        /// discards the text and the box without drawing anything.
        /// </summary>
        private void CancelMainTextEntry()
        {
            if (!_mainTextActive && !_mainTextCreating)
            {
                return;
            }
            _mainTextActive = false;
            _mainTextCreating = false;
            _mainTextDragging = false;
            _mainTextResizeHandle = -1;
            _mainTextRect = Rectangle.Empty;
            _mainLiveText.Clear();
            _mainTextCaret = 0;
            SetMainTextOverlayVisible(false);
            pbMain.Cursor = Cursors.IBeam;
            RefreshStatusSuggestion();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Text and box are copied first, then all entry state is reset. The entry therefore ends
        /// even when nothing gets drawn.
        /// </summary>
        private void CommitMainTextEntry()
        {
            string text = _mainLiveText.ToString();
            Rectangle box = _mainTextRect;
            _mainTextActive = false;
            _mainTextCreating = false;
            _mainTextDragging = false;
            _mainTextResizeHandle = -1;
            _mainTextRect = Rectangle.Empty;
            SetMainTextOverlayVisible(false);
            pbMain.Cursor = Cursors.IBeam;
            _mainLiveText.Clear();
            _mainTextCaret = 0;

            // Whitespace-only text or a box with no area draws nothing and takes no undo point.
            if (string.IsNullOrWhiteSpace(text) || box.Width <= 0 || box.Height <= 0)
            {
                _mainLiveText.Clear();
                RefreshStatusSuggestion();
                pbMain.Invalidate();
                return;
            }

            // The undo point is taken before drawing, so an undo returns the image as it was
            // without the text.
            CaptureUndoPoint();
            using (Graphics g = Graphics.FromImage(originalImage))
            using (Font font = BuildMainCurrentFont())
            using (SolidBrush brush = new SolidBrush(_mainFontColor))
            using (StringFormat sf = CreateMainTextFormat())
            {
                // The box is used as image pixel coordinates on originalImage. The text is laid
                // out inset by MainTextBoxPad on each side, and the width and height are at least
                // 1, so a tiny box still yields a valid layout.
                g.PageUnit = GraphicsUnit.Pixel;
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                RectangleF layout = new RectangleF(
                    box.X + MainTextBoxPad,
                    box.Y + MainTextBoxPad,
                    Math.Max(1f, box.Width - MainTextBoxPad * 2f),
                    Math.Max(1f, box.Height - MainTextBoxPad * 2f));
                g.DrawString(text, font, brush, layout, sf);
            }
            _mainLiveText.Clear();
            pbMain.Image = originalImage;
            RefreshStatusSuggestion();
            pbMain.Invalidate();
            // A failed flush is ignored, and the document is still marked dirty.
            try
            {
                FlushCurrentPageToWorkingFile();
            }
            catch
            {
            }
            MarkDocumentDirty();
        }

        /// <summary>
        /// A 10x10 square centred on the given point, used both to draw a handle and to hit-test
        /// it.
        /// </summary>
        private Rectangle GetMainInsertHandleRect(Point center)
        {
            return new Rectangle(center.X - 5, center.Y - 5, 10, 10);
        }

        /// <summary>
        /// Returns None while no picture is placed. The handles are tested in the order move
        /// (top-left corner), top-right, bottom-right, bottom-left, and the first hit wins where
        /// squares overlap on a small picture. Right - 1 and Bottom - 1 are used because Right and
        /// Bottom lie one past the last pixel.
        /// </summary>
        private MainInsertImageDragMode HitTestMainInsertHandle(Point p)
        {
            if (!_mainInsertImagePlaced)
            {
                return MainInsertImageDragMode.None;
            }
            Rectangle hMove = GetMainInsertHandleRect(_mainInsertImageRect.Location);
            Rectangle hTr = GetMainInsertHandleRect(new Point(_mainInsertImageRect.Right - 1, _mainInsertImageRect.Top));
            Rectangle hBr = GetMainInsertHandleRect(new Point(_mainInsertImageRect.Right - 1, _mainInsertImageRect.Bottom - 1));
            Rectangle hBl = GetMainInsertHandleRect(new Point(_mainInsertImageRect.Left, _mainInsertImageRect.Bottom - 1));
            if (hMove.Contains(p))
            {
                return MainInsertImageDragMode.Move;
            }
            if (hTr.Contains(p))
            {
                return MainInsertImageDragMode.TopRight;
            }
            if (hBr.Contains(p))
            {
                return MainInsertImageDragMode.BottomRight;
            }
            if (hBl.Contains(p))
            {
                return MainInsertImageDragMode.BottomLeft;
            }
            return MainInsertImageDragMode.None;
        }

        /// <summary>
        /// Enforces a size of at least 8x8 and a non-negative origin. The right and bottom edges
        /// are not limited here.
        /// </summary>
        private static void NormalizeMainInsertRect(ref Rectangle r)
        {
            if (r.Width < 8)
            {
                r.Width = 8;
            }
            if (r.Height < 8)
            {
                r.Height = 8;
            }
            if (r.X < 0)
            {
                r.X = 0;
            }
            if (r.Y < 0)
            {
                r.Y = 0;
            }
        }

        /// <summary>
        /// Draws the placed picture into originalImage. Only the part that overlaps the page is
        /// drawn, and it is sampled from the matching part of the bitmap. Nothing happens without a
        /// placed picture that has an area.
        /// </summary>
        private void CommitMainInsertImage()
        {
            if (_mainInsertImageBitmap == null || !_mainInsertImagePlaced || _mainInsertImageRect.Width <= 0 || _mainInsertImageRect.Height <= 0)
            {
                return;
            }

            Point scrollCapture = CaptureMainScroll();
            Rectangle target = _mainInsertImageRect;
            Rectangle docRect = new Rectangle(0, 0, originalImage.Width, originalImage.Height);
            Rectangle destIntersect = Rectangle.Intersect(target, docRect);
            // A picture fully off the page returns before the undo point and stays pending.
            if (destIntersect.Width <= 0 || destIntersect.Height <= 0)
            {
                return;
            }

            CaptureUndoPoint();

            // These scales map target pixels back to bitmap pixels. Example: a 200x100 bitmap
            // placed at (-50, 0) with size 400x200 on a larger page gives scale 0.5 and intersect
            // (0, 0, 350, 200). The source is then x 25, width 175, height 100.
            float scaleX = (float)_mainInsertImageBitmap.Width / Math.Max(1, target.Width);
            float scaleY = (float)_mainInsertImageBitmap.Height / Math.Max(1, target.Height);
            RectangleF clippedSrc = new RectangleF(
                (destIntersect.X - target.X) * scaleX,
                (destIntersect.Y - target.Y) * scaleY,
                destIntersect.Width * scaleX,
                destIntersect.Height * scaleY);


            using (Graphics g = Graphics.FromImage(originalImage))
            {
                g.CompositingMode = CompositingMode.SourceOver;
                g.CompositingQuality = CompositingQuality.AssumeLinear;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                // A 1:1 draw copies pixels exactly with nearest neighbour, and any scaled draw
                // uses bicubic.
                bool nativeSize = destIntersect.Width == _mainInsertImageBitmap.Width
                    && destIntersect.Height == _mainInsertImageBitmap.Height
                    && Math.Abs(clippedSrc.Width - _mainInsertImageBitmap.Width) < 0.5f
                    && Math.Abs(clippedSrc.Height - _mainInsertImageBitmap.Height) < 0.5f;
                g.InterpolationMode = nativeSize ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
                using (ImageAttributes ia = new ImageAttributes())
                {
                    // TileFlipXY mirrors the edge pixels outside the source rectangle, so bicubic
                    // sampling at the borders does not blend with transparent pixels.
                    ia.SetWrapMode(WrapMode.TileFlipXY);
                    g.DrawImage(_mainInsertImageBitmap, destIntersect,
                        clippedSrc.X, clippedSrc.Y, clippedSrc.Width, clippedSrc.Height,
                        GraphicsUnit.Pixel, ia);
                }
            }

            // Only a picture loaded from a file (not a pasted one) records its full, unclipped
            // target rectangle for that file. When it came from a quick-folder slot
            // 1..INSERT_QUICK_FOLDER_MAX, that slot remembers the file's folder.
            if (!string.IsNullOrEmpty(_mainInsertImageSourcePath))
            {
                SaveInsertFileSize(_mainInsertImageSourcePath, target.Y, target.X, target.Width, target.Height);
                if (_mainInsertFolderSlot >= 1 && _mainInsertFolderSlot <= INSERT_QUICK_FOLDER_MAX)
                {
                    string dir = Path.GetDirectoryName(_mainInsertImageSourcePath);
                    if (!string.IsNullOrEmpty(dir))
                    {
                        SaveInsertQuickFolder(_mainInsertFolderSlot, dir);
                    }
                }
            }
            // The slot is reset for every commit, so the next insert starts from slot 0 unless a
            // menu item sets one.
            _mainInsertFolderSlot = 0;

            // Ends the insert state and disposes both bitmaps, so a second commit call returns at
            // the first check.
            _mainInsertImagePlaced = false;
            _mainInsertImageDragging = false;
            _mainInsertImageDragMode = MainInsertImageDragMode.None;
            _mainInsertImageRect = Rectangle.Empty;
            ClearInsertImageBitmaps();
            _mainInsertImageSourcePath = null;
            pbMain.Image = originalImage;
            pbMain.Invalidate();
            MarkDocumentDirty();
            UpdateTssRectSizeDisplay();
            RefreshMainToolHighlights();
            // The scroll position from before the commit is restored later and held. The page zoom
            // toggle is also suppressed for 2500.
            RestoreMainScrollDeferred(scrollCapture);
            ArmScrollHold(scrollCapture);
            SuppressPageZoomToggle(2500);
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                // The flush is posted to run after the current message, and the lambda checks
                // IsDisposed because the form may close first. When the scroll hold is still
                // active, the held position is applied again after the flush.
                this.BeginInvoke((Action)(() =>
                {
                    if (this.IsDisposed)
                    {
                        return;
                    }
                    try
                    {
                        FlushCurrentPageToWorkingFile();
                    }
                    catch
                    {
                    }
                    if (_holdMainScroll)
                    {
                        RestoreMainScroll(_heldMainScroll);
                    }
                }));
            }
            else
            {
                // Without a window handle nothing can be posted, so the flush runs right away.
                try
                {
                    FlushCurrentPageToWorkingFile();
                }
                catch
                {
                }
            }
        }

        private void btnMainInsertImage_Click(object sender, EventArgs e)
        {
            // A quick-folder item of the right-click menu carries its slot 1..3 in Tag. The plain
            // click, the Browse item and the Tools menu give slot 0.
            int slot = (sender as ToolStripItem)?.Tag is int n ? n : 0;
            string path;
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "Select an image to insert";
                dlg.Filter = "Image Files|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
                // The dialog starts in the chosen quick folder, else in the folder of the last
                // inserted image, else in Documents.
                string folder = slot > 0 ? vxFormUtil.ReadOneItemFromRegistry(REG_INSERT_FOLDER_PREFIX + slot.ToString(), null) : null;
                if (!Directory.Exists(folder))
                {
                    folder = GetMostRecentInsertedImageFolder();
                }
                if (string.IsNullOrEmpty(folder))
                {
                    folder = GetUserDocumentsFolder();
                }
                dlg.InitialDirectory = folder;
                // Cancel leaves the current tool and any pending image as they were.
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                path = dlg.FileName;
            }

            // A failed load shows the error and leaves the current tool unchanged.
            Bitmap bmp;
            try
            {
                bmp = LoadBitmapUnlocked(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load image:\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A pending image is committed before the new one takes its place.
            LeaveCurrentEditTool();
            // AssignInsertImageBitmaps makes its own copies, so the loaded bitmap is disposed
            // here.
            using (bmp)
            {
                AssignInsertImageBitmaps(bmp, path);
            }
            _mainInsertFolderSlot = slot;
            // Only the size is set here. The first click on the page places the image there.
            Size size = ResolveInsertStartSize(path, _mainInsertImageBitmap.Width, _mainInsertImageBitmap.Height);
            _mainInsertImageRect = new Rectangle(Point.Empty, size);
            _mainInsertImagePlaced = false;
            // Any selection rectangle is dropped, so only the insert overlay reacts to the mouse.
            ClearSelection();
            _mainEditTool = MainEditTool.InsertImage;
            RefreshMainToolHighlights();
            UpdateTssRectSizeDisplay();
            SetStatusTip("Click on the page to place the image, then move/resize it. Ctrl+Enter commits. Esc cancels. / Bấm vào trang để đặt ảnh, rồi kéo/đổi kích thước. Ctrl+Enter xác nhận. Esc hủy.");
        }

        private void BtnMainInsertImage_MouseDown(object sender, MouseEventArgs e)
        {
            // A left click is handled by Click.
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            // The menu is rebuilt on each right click, so every label shows the folder stored in
            // the registry at that moment. All items share the Click handler.
            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem miBrowse = new ToolStripMenuItem("Browse...");
            miBrowse.Click += btnMainInsertImage_Click;
            menu.Items.Add(miBrowse);
            for (int slot = 1; slot <= INSERT_QUICK_FOLDER_MAX; slot++)
            {
                // An empty slot can be chosen too. The folder of the image committed from it is
                // then stored in that slot.
                string folder = vxFormUtil.ReadOneItemFromRegistry(REG_INSERT_FOLDER_PREFIX + slot.ToString(), null);
                ToolStripMenuItem miFolder = new ToolStripMenuItem(
                    string.Format("Image {0} folder: {1}", slot, string.IsNullOrEmpty(folder) ? "(not set)" : folder));
                miFolder.Tag = slot;
                miFolder.Click += btnMainInsertImage_Click;
                menu.Items.Add(miFolder);
            }
            AttachContextMenuStatusTips(menu, true);
            menu.Show(btnMainInsertImage, e.Location);
        }

        /// <summary>
        /// Disposes and clears both the original and the working bitmap. Nulling them makes
        /// repeated calls do nothing further.
        /// </summary>
        private void ClearInsertImageBitmaps()
        {
            _mainInsertImageBitmap?.Dispose();
            _mainInsertImageBitmap = null;
            _mainInsertImageOriginal?.Dispose();
            _mainInsertImageOriginal = null;
        }

        /// <summary>
        /// Keeps two copies of its own, so the caller may dispose source: the untouched original
        /// and the bitmap that is drawn and committed. sourcePath is null for a pasted image.
        /// </summary>
        private void AssignInsertImageBitmaps(Bitmap source, string sourcePath)
        {
            ClearInsertImageBitmaps();
            _mainInsertImageOriginal = new Bitmap(source);
            _mainInsertImageBitmap = new Bitmap(source);
            _mainInsertImageSourcePath = sourcePath;
        }

        /// <summary>
        /// True only while the insert tool is active and a picture with a bitmap has been placed on
        /// the page.
        /// </summary>
        private bool HasPlacedInsertImage()
        {
            return _mainEditTool == MainEditTool.InsertImage && _mainInsertImagePlaced && _mainInsertImageBitmap != null;
        }

        /// <summary>
        /// Gives the area of pbMain where originalImage appears. At actual size it starts at the
        /// origin. Otherwise the image fits inside with its aspect kept and is centred on the other
        /// axis. Example: a 1000x500 image in an 800x600 box gives (0, 100, 800, 400). An empty
        /// rectangle comes back when there is no image.
        /// </summary>
        private Rectangle GetRenderedImageRectMain()
        {
            if (originalImage == null)
            {
                return Rectangle.Empty;
            }
            if (_mainZoomActual)
            {
                return new Rectangle(0, 0, originalImage.Width, originalImage.Height);
            }
            float imageAspect = (float)originalImage.Width / originalImage.Height;
            float pictureAspect = (float)pbMain.Width / pbMain.Height;

            int drawWidth, drawHeight;
            int offsetX = 0, offsetY = 0;

            if (imageAspect > pictureAspect)
            {
                drawWidth = pbMain.Width;
                drawHeight = (int)(pbMain.Width / imageAspect);
                offsetY = (pbMain.Height - drawHeight) / 2;
            }
            else
            {
                drawHeight = pbMain.Height;
                drawWidth = (int)(pbMain.Height * imageAspect);
                offsetX = (pbMain.Width - drawWidth) / 2;
            }
            return new Rectangle(offsetX, offsetY, drawWidth, drawHeight);
        }

        /// <summary>
        /// Maps a pbMain point to image pixels, clamped to 0..Width-1 and 0..Height-1. Example with
        /// the fit above: (400, 300) gives (0 + 400 * 1.25, (300 - 100) * 1.25) = (500, 250).
        /// Point.Empty comes back when nothing is drawn, which cannot be told apart from the
        /// top-left pixel.
        /// </summary>
        private Point MainDisplayToImage(Point p)
        {
            Rectangle r = GetRenderedImageRectMain();
            if (r.Width <= 0 || r.Height <= 0)
            {
                return Point.Empty;
            }
            if (_mainZoomActual)
            {
                int zx = Math.Max(0, Math.Min(originalImage.Width - 1, p.X));
                int zy = Math.Max(0, Math.Min(originalImage.Height - 1, p.Y));
                return new Point(zx, zy);
            }
            float scaleX = (float)originalImage.Width / r.Width;
            float scaleY = (float)originalImage.Height / r.Height;
            int ix = Math.Max(0, Math.Min(originalImage.Width - 1, (int)((p.X - r.X) * scaleX)));
            int iy = Math.Max(0, Math.Min(originalImage.Height - 1, (int)((p.Y - r.Y) * scaleY)));
            return new Point(ix, iy);
        }

        /// <summary>
        /// The inverse of MainDisplayToImage, rounded and not clamped. Example: (500, 250) maps
        /// back to (round(500 * 0.8), 100 + round(250 * 0.8)) = (400, 300).
        /// </summary>
        private Point MainImageToDisplay(Point p)
        {
            Rectangle r = GetRenderedImageRectMain();
            if (r.Width <= 0 || r.Height <= 0)
            {
                return Point.Empty;
            }
            if (_mainZoomActual)
            {
                return p;
            }
            float scaleX = (float)r.Width / originalImage.Width;
            float scaleY = (float)r.Height / originalImage.Height;
            return new Point(r.X + (int)Math.Round(p.X * scaleX), r.Y + (int)Math.Round(p.Y * scaleY));
        }

        /// <summary>
        /// Paints the dotted frame, the move handle with its four-way arrows, and the three corner
        /// squares. It uses the same GetMainInsertHandleRect geometry as HitTestMainInsertHandle,
        /// so the drawn handles match the areas that respond.
        /// </summary>
        private void DrawMainInsertOverlay(Graphics g, Rectangle r)
        {
            using (Pen guide = new Pen(Color.DodgerBlue, 1f))
            {
                guide.DashStyle = DashStyle.Dot;
                g.DrawRectangle(guide, r);
            }

            Rectangle hMove = GetMainInsertHandleRect(r.Location);
            using (SolidBrush b = new SolidBrush(Color.SteelBlue))
            {
                g.FillRectangle(b, hMove);
            }
            using (Pen white = new Pen(Color.White, 1.4f))
            {
                white.StartCap = LineCap.ArrowAnchor;
                white.EndCap = LineCap.ArrowAnchor;
                int cx = hMove.Left + hMove.Width / 2;
                int cy = hMove.Top + hMove.Height / 2;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawLine(white, cx - 5, cy, cx + 5, cy);
                g.DrawLine(white, cx, cy - 5, cx, cy + 5);
            }

            Rectangle hTr = GetMainInsertHandleRect(new Point(r.Right - 1, r.Top));
            Rectangle hBr = GetMainInsertHandleRect(new Point(r.Right - 1, r.Bottom - 1));
            Rectangle hBl = GetMainInsertHandleRect(new Point(r.Left, r.Bottom - 1));
            using (SolidBrush wb = new SolidBrush(Color.White))
            using (Pen bp = new Pen(Color.DodgerBlue, 1f))
            {
                g.FillRectangle(wb, hTr);
                g.DrawRectangle(bp, hTr);
                g.FillRectangle(wb, hBr);
                g.DrawRectangle(bp, hBr);
                g.FillRectangle(wb, hBl);
                g.DrawRectangle(bp, hBl);
            }
        }

        private void leftPanel_Paint(object sender, PaintEventArgs e)
        {
        }

        private void SetCropOverlayVisible(bool visible)
        {
            pnlCropHandle.Visible = false;
            btnCropOverlayCommit.Visible = false;
            btnCropOverlayCancel.Visible = false;
        }

        private void PositionCropOverlay(Rectangle rect)
        {
            // An empty rectangle returns without repainting. Any other rectangle repaints pbMain.
            if (rect == Rectangle.Empty)
            {
                SetCropOverlayVisible(false);
                return;
            }
            SetCropOverlayVisible(false);
            pbMain.Invalidate();
        }

        /// <summary>
        /// Paints a four-way arrow cross with 6-pixel arms at the centre of the crop handle panel.
        /// </summary>
        private void PnlCropHandle_Paint(object sender, PaintEventArgs e)
        {
            int cx = pnlCropHandle.Width / 2, cy = pnlCropHandle.Height / 2;
            using (Pen p = new Pen(Color.White, 1.5f))
            {
                p.StartCap = LineCap.ArrowAnchor;
                p.EndCap = LineCap.ArrowAnchor;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.DrawLine(p, cx - 6, cy, cx + 6, cy);
                e.Graphics.DrawLine(p, cx, cy - 6, cx, cy + 6);
            }
        }

        /// <summary>
        /// Drops the selection rectangle and any move or resize of it in progress. Unlike
        /// CancelCropSelection it leaves the cursor alone, because callers set it themselves.
        /// </summary>
        private void ClearSelection()
        {
            selRect = Rectangle.Empty;
            selDragging = false;
            _rectDragConfirmed = false;
            _rectMoveActive = false;
            _resizeHandleIndex = -1;
            SetCropOverlayVisible(false);
            UpdateTssRectSizeDisplay();
            RefreshStatusSuggestion();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Clears the rectangle and its drag and sets the default cursor. The move and resize flags
        /// that ClearSelection resets are left alone here.
        /// </summary>
        private void CancelCropSelection()
        {
            selRect = Rectangle.Empty;
            selDragging = false;
            SetCropOverlayVisible(false);
            pbMain.Cursor = Cursors.Default;
            pbMain.Invalidate();
            RefreshStatusSuggestion();
        }

        private void PnlCropHandle_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || selRect == Rectangle.Empty)
            {
                return;
            }
            // The start point is converted through screen coordinates into pbMain space. The
            // handle panel is repositioned as the rectangle moves, so its own coordinates would
            // shift during the drag.
            _cropDragging = true;
            _cropDragStart = pbMain.PointToClient(pnlCropHandle.PointToScreen(e.Location));
            _cropDragOrigRect = selRect;
        }

        private void PnlCropHandle_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_cropDragging)
            {
                return;
            }
            Point cur = pbMain.PointToClient(pnlCropHandle.PointToScreen(e.Location));
            int dx = cur.X - _cropDragStart.X, dy = cur.Y - _cropDragStart.Y;
            // Each move offsets the original rectangle by the total delta from the drag start, so
            // small steps do not add up errors.
            Rectangle nr = _cropDragOrigRect;
            nr.Offset(dx, dy);
            // Left and top are clamped before right and bottom. A rectangle wider than pbMain
            // therefore ends aligned on the right with a negative X. Example: pbMain width 500 and
            // rect width 100 dragged to X 450 gives X 400.
            if (nr.Left < 0)
            {
                nr.X = 0;
            }
            if (nr.Top < 0)
            {
                nr.Y = 0;
            }
            if (nr.Right > pbMain.Width)
            {
                nr.X = pbMain.Width - nr.Width;
            }
            if (nr.Bottom > pbMain.Height)
            {
                nr.Y = pbMain.Height - nr.Height;
            }
            selRect = nr;
            selStart = new Point(nr.Left, nr.Top);
            selEnd = new Point(nr.Right, nr.Bottom);
            PositionCropOverlay(selRect);
        }

        private void PnlCropHandle_MouseUp(object sender, MouseEventArgs e)
        {
            _cropDragging = false;
        }

        /// <summary>
        /// Returns eight handle squares of side SEL_HANDLE_SIZE centred on the corners and edge
        /// midpoints. The order is 0 top-left, 1 top, 2 top-right, 3 left, 4 right, 5 bottom-left,
        /// 6 bottom, 7 bottom-right, and CursorForHandle and ApplySelResize depend on it. Null
        /// comes back when there is no selection.
        /// </summary>
        private Rectangle[] GetSelRectHandles()
        {
            if (selRect == Rectangle.Empty)
            {
                return null;
            }
            int hw = SEL_HANDLE_SIZE, half = hw / 2;
            int L = selRect.Left, T = selRect.Top, R = selRect.Right, B = selRect.Bottom;
            int mx = (L + R) / 2, my = (T + B) / 2;
            return new Rectangle[] {
                new Rectangle(L - half, T - half, hw, hw), new Rectangle(mx - half, T - half, hw, hw),
                new Rectangle(R - half, T - half, hw, hw), new Rectangle(L - half, my - half, hw, hw),
                new Rectangle(R - half, my - half, hw, hw), new Rectangle(L - half, B - half, hw, hw),
                new Rectangle(mx - half, B - half, hw, hw), new Rectangle(R - half, B - half, hw, hw)
            };
        }

        /// <summary>
        /// Each hit area is grown by 3 pixels on every side. Where areas overlap on a small
        /// rectangle, the lowest index wins, and -1 means no hit.
        /// </summary>
        private int HitTestSelHandle(Point p)
        {
            Rectangle[] hs = GetSelRectHandles();
            if (hs == null)
            {
                return -1;
            }
            for (int i = 0; i < hs.Length; i++)
            {
                Rectangle h = hs[i];
                h.Inflate(3, 3);
                if (h.Contains(p))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Corners get diagonal cursors and the top and bottom middles a vertical one. The default
        /// branch covers the left and right middles and any other index.
        /// </summary>
        private static Cursor CursorForHandle(int idx)
        {
            switch (idx)
            {
                case 0:
                case 7:
                    return Cursors.SizeNWSE;
                case 2:
                case 5:
                    return Cursors.SizeNESW;
                case 1:
                case 6:
                    return Cursors.SizeNS;
                default:
                    return Cursors.SizeWE;
            }
        }

        /// <summary>
        /// Applies the total movement since the resize began to the edges that the grabbed handle
        /// controls, starting from the original rectangle each time.
        /// </summary>
        private void ApplySelResize(Point pt)
        {
            int dx = pt.X - _resizeOriginPt.X, dy = pt.Y - _resizeOriginPt.Y;
            int L = _resizeOriginRect.Left, T = _resizeOriginRect.Top, R = _resizeOriginRect.Right, B = _resizeOriginRect.Bottom;
            switch (_resizeHandleIndex)
            {
                case 0:
                    L += dx;
                    T += dy;
                    break;
                case 1:
                    T += dy;
                    break;
                case 2:
                    R += dx;
                    T += dy;
                    break;
                case 3:
                    L += dx;
                    break;
                case 4:
                    R += dx;
                    break;
                case 5:
                    L += dx;
                    B += dy;
                    break;
                case 6:
                    B += dy;
                    break;
                case 7:
                    R += dx;
                    B += dy;
                    break;
            }
            // A rectangle narrower or shorter than 4 pixels has the moving edge pushed back to 4
            // pixels from the fixed edge, so dragging past the opposite side never flips it.
            // Example: handle 7 with L 10, R 50 and dx -45 gives R 5, which becomes 14.
            if (R - L < 4)
            {
                if (_resizeHandleIndex == 0 || _resizeHandleIndex == 3 || _resizeHandleIndex == 5)
                {
                    L = R - 4;
                }
                else
                {
                    R = L + 4;
                }
            }
            if (B - T < 4)
            {
                if (_resizeHandleIndex == 0 || _resizeHandleIndex == 1 || _resizeHandleIndex == 2)
                {
                    T = B - 4;
                }
                else
                {
                    B = T + 4;
                }
            }
            selRect = Rectangle.FromLTRB(L, T, R, B);
            selStart = selRect.Location;
            selEnd = new Point(selRect.Right, selRect.Bottom);
            PositionCropOverlay(selRect);
            UpdateTssRectSizeDisplay();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Converts the selection corners to image pixels and clips them at the image's right and
        /// bottom edges. The transform is then applied without clipping, so a result larger than
        /// the region can paint past it.
        /// </summary>
        private void ApplySelRectTransform(SelRectTransform t)
        {
            if (originalImage == null || selRect == Rectangle.Empty)
            {
                return;
            }
            Point a = TranslateZoomMousePosition(new Point(selRect.Left, selRect.Top));
            Point b = TranslateZoomMousePosition(new Point(selRect.Right, selRect.Bottom));
            int x = Math.Max(0, a.X), y = Math.Max(0, a.Y);
            int w = Math.Min(originalImage.Width - x, b.X - x), h = Math.Min(originalImage.Height - y, b.Y - y);
            if (w <= 0 || h <= 0)
            {
                return;
            }
            ApplyImageRectTransform(new Rectangle(x, y, w, h), t, false);
        }

        private void ApplyImageRectTransform(Rectangle imageRect, SelRectTransform t, bool clipToRect)
        {
            if (originalImage == null)
            {
                return;
            }
            int x = imageRect.X, y = imageRect.Y, w = imageRect.Width, h = imageRect.Height;
            // A negative origin is moved to 0 and the width or height shrinks by the same amount.
            // A region starting past the image returns before any undo point.
            if (x < 0)
            {
                w += x;
                x = 0;
            }
            if (y < 0)
            {
                h += y;
                y = 0;
            }
            if (x >= originalImage.Width || y >= originalImage.Height)
            {
                return;
            }
            w = Math.Min(w, originalImage.Width - x);
            h = Math.Min(h, originalImage.Height - y);
            if (w <= 0 || h <= 0)
            {
                return;
            }
            CaptureUndoPoint();
            // ApplyTransformToCrop may return a new bitmap and dispose the old one, so crop is
            // reassigned and only the returned bitmap is disposed below.
            Bitmap crop = originalImage.Clone(new Rectangle(x, y, w, h), originalImage.PixelFormat);
            crop = ApplyTransformToCrop(crop, t);
            using (Graphics g = Graphics.FromImage(originalImage))
            {
                if (clipToRect)
                {
                    g.SetClip(new Rectangle(x, y, w, h));
                }
                // The region is first filled with the background colour, so strips left uncovered
                // by a 90-degree turn of a non-square region, or the transparent corners of a
                // 1-degree turn, show that colour.
                using (SolidBrush b = new SolidBrush(_mainBgColor))
                {
                    g.FillRectangle(b, new Rectangle(x, y, w, h));
                }
                // The result is centred on the region. Example: a 100x40 region at (x, y) turned
                // 90 degrees becomes 40x100 and is drawn at (x + 30, y - 30). Without clipToRect
                // it spills 30 pixels above and below the region.
                int dx = x + (w - crop.Width) / 2, dy = y + (h - crop.Height) / 2;
                g.DrawImage(crop, dx, dy, crop.Width, crop.Height);
            }
            crop.Dispose();
            pbMain.Image = originalImage;
            pbMain.Invalidate();
            try
            {
                FlushCurrentPageToWorkingFile();
            }
            catch
            {
            }
            MarkDocumentDirty();
        }

        /// <summary>
        /// The 90-degree, 180-degree and flip cases change the bitmap in place and return the same
        /// instance. The 1-degree cases return a new bitmap and dispose the input. Rotate180FlipX
        /// equals a vertical flip.
        /// </summary>
        private static Bitmap ApplyTransformToCrop(Bitmap crop, SelRectTransform t)
        {
            switch (t)
            {
                case SelRectTransform.Rotate1CW:
                    return RotateBitmapByAngle(crop, 1f);
                case SelRectTransform.Rotate1CCW:
                    return RotateBitmapByAngle(crop, -1f);
                case SelRectTransform.Rotate90CW:
                    crop.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case SelRectTransform.Rotate90CCW:
                    crop.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
                case SelRectTransform.Rotate180:
                    crop.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case SelRectTransform.FlipH:
                    crop.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    break;
                case SelRectTransform.FlipV:
                    crop.RotateFlip(RotateFlipType.Rotate180FlipX);
                    break;
            }
            return crop;
        }

        /// <summary>
        /// Rotates around the centre on a canvas of the same size, so the corners are cut off and
        /// uncovered pixels stay transparent in the 32bppArgb result. The input is disposed, so
        /// callers must only use the returned bitmap.
        /// </summary>
        private static Bitmap RotateBitmapByAngle(Bitmap src, float degrees)
        {
            Bitmap rotated = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb);
            rotated.SetResolution(src.HorizontalResolution, src.VerticalResolution);
            using (Graphics g = Graphics.FromImage(rotated))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.Clear(Color.Transparent);
                g.TranslateTransform(src.Width / 2f, src.Height / 2f);
                g.RotateTransform(degrees);
                g.TranslateTransform(-src.Width / 2f, -src.Height / 2f);
                g.DrawImage(src, new Rectangle(0, 0, src.Width, src.Height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel);
            }
            src.Dispose();
            return rotated;
        }

        /// <summary>
        /// Uses the same corner mapping and clipping as ApplySelRectTransform and returns a new
        /// bitmap that the caller must dispose. Null comes back when there is no image, no
        /// selection, or a region without area.
        /// </summary>
        private Bitmap GetSelRectImageCrop()
        {
            if (originalImage == null || selRect == Rectangle.Empty)
            {
                return null;
            }
            Point a = TranslateZoomMousePosition(new Point(selRect.Left, selRect.Top));
            Point b = TranslateZoomMousePosition(new Point(selRect.Right, selRect.Bottom));
            int x = Math.Max(0, a.X), y = Math.Max(0, a.Y);
            int w = Math.Min(originalImage.Width - x, b.X - x), h = Math.Min(originalImage.Height - y, b.Y - y);
            if (w <= 0 || h <= 0)
            {
                return null;
            }
            return originalImage.Clone(new Rectangle(x, y, w, h), originalImage.PixelFormat);
        }
    }
}
