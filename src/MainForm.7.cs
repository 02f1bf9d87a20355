using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace drasaTro
{
    public partial class MainForm : Form
    {
        private void LayoutPbMainAtActualZoom(Point? scrollToImagePx, bool preserveExistingScroll = false)
        {
            if (originalImage == null || pbMain == null || mainImageScrollPanel == null)
            {
                return;
            }
            if (_inMainZoomLayout)
            {
                return;
            }
            // Setting AutoScrollMinSize, AutoScrollPosition and ResumeLayout can raise resize
            // events that come back here through OnResize. This flag stops that nested call and is
            // cleared in the outer finally.
            _inMainZoomLayout = true;
            // Taken before the scroll is reset below, since that reset loses the current position.
            Point point = (preserveExistingScroll ? CaptureMainScroll() : Point.Empty);
            try
            {
                Size size = originalImage.Size;
                mainImageScrollPanel.SuspendLayout();
                try
                {
                    mainImageScrollPanel.AutoScrollMinSize = Size.Empty;
                    mainImageScrollPanel.AutoScrollPosition = Point.Empty;
                    pbMain.Location = Point.Empty;
                }
                finally
                {
                    mainImageScrollPanel.ResumeLayout(true);
                }
                // The first pass above cleared the scroll offset and moved the box to 0,0 so this
                // client size is read without any leftover scroll. Each needed scrollbar is
                // assumed to take 17 pixels: a vertical bar narrows the width, a horizontal bar
                // lowers the height.
                Size size2 = mainImageScrollPanel.ClientSize;
                bool flag = size.Width > size2.Width;
                if (size.Height > size2.Height)
                {
                    size2.Width = Math.Max(1, size2.Width - 17);
                }
                if (flag)
                {
                    size2.Height = Math.Max(1, size2.Height - 17);
                }
                bool flag2 = size.Width <= size2.Width;
                bool flag3 = size.Height <= size2.Height;
                int num = (flag2 ? Math.Max(0, (size2.Width - size.Width) / 2) : 0);
                int num2 = (flag3 ? Math.Max(0, (size2.Height - size.Height) / 2) : 0);
                mainImageScrollPanel.SuspendLayout();
                try
                {
                    pbMain.Location = new Point(num, num2);
                    if (!flag2 || !flag3)
                    {
                        // Scrolling is only needed on an axis the image overflows. On an axis that
                        // fits, the extent also counts the centring offset, so AutoScroll does not
                        // add a bar there.
                        mainImageScrollPanel.AutoScrollMinSize = new Size(flag2 ? num + size.Width : size.Width, flag3 ? num2 + size.Height : size.Height);
                    }
                    else
                    {
                        mainImageScrollPanel.AutoScrollMinSize = Size.Empty;
                    }
                }
                finally
                {
                    mainImageScrollPanel.ResumeLayout(true);
                }
                // Applying AutoScrollMinSize can add or remove scrollbars and change ClientSize,
                // so the centring is worked out again from the real client size. Example: client
                // 800x600 and image 1000x300 gives a horizontal bar, height 583, and top offset
                // (583-300)/2 = 141.
                size2 = mainImageScrollPanel.ClientSize;
                flag2 = size.Width <= size2.Width;
                flag3 = size.Height <= size2.Height;
                num = (flag2 ? Math.Max(0, (size2.Width - size.Width) / 2) : 0);
                num2 = (flag3 ? Math.Max(0, (size2.Height - size.Height) / 2) : 0);
                if (pbMain.Location.X != num || pbMain.Location.Y != num2)
                {
                    pbMain.Location = new Point(num, num2);
                }
                if (preserveExistingScroll)
                {
                    RestoreMainScroll(point);
                    return;
                }
                if (!flag2 || !flag3)
                {
                    // With no target, the view centres on the image centre. Example: image 2000
                    // wide, client 800, target x 1500 gives scroll 1500-400 = 1100, kept within
                    // 0..1200.
                    Point point2 = scrollToImagePx ?? new Point(size.Width / 2, size.Height / 2);
                    int num3 = Math.Max(0, size.Width - size2.Width);
                    int num4 = Math.Max(0, size.Height - size2.Height);
                    int num5 = (flag2 ? 0 : Math.Max(0, Math.Min(num3, point2.X - size2.Width / 2)));
                    int num6 = (flag3 ? 0 : Math.Max(0, Math.Min(num4, point2.Y - size2.Height / 2)));
                    if (num5 != 0 || num6 != 0)
                    {
                        // Positive values are assigned here. A zero target is skipped because the
                        // scroll was already reset to 0,0 above.
                        mainImageScrollPanel.AutoScrollPosition = new Point(num5, num6);
                    }
                }
            }
            finally
            {
                _inMainZoomLayout = false;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_inMainZoomLayout)
            {
                return;
            }
            if (pbMain == null || mainImageScrollPanel == null)
            {
                return;
            }
            // In fit mode the picture box simply fills the panel's client area.
            if (!_mainZoomActual)
            {
                pbMain.Size = mainImageScrollPanel.ClientSize;
                pbMain.Location = Point.Empty;
            }
            else if (originalImage != null)
            {
                // At actual size, a resize keeps the current scroll position instead of
                // recentring.
                LayoutPbMainAtActualZoom(null, preserveExistingScroll: true);
            }
        }

        private void RefreshMainToolHighlights()
        {
            Color controlColor = SystemColors.Control;
            bool flag = originalImage != null;
            bool flag2 = flag && _mainZoomActual;
            btnMainZoomFit.Visible = flag;
            // The single zoom button toggles between modes. Its text names the mode a click
            // switches to.
            btnMainZoomActual.Visible = false;
            if (lblToolbar != null)
            {
                lblToolbar.Visible = flag && !_mainZoomActual;
            }
            UpdateSaveButtonState();
            btnMainZoomFit.Text = (_mainZoomActual ? "Zoom Fit" : "Zoom 100%");
            btnMainZoomFit.BackColor = controlColor;
            // Edit tools and text options are shown only with an image loaded at actual size.
            btnMainEraseTool.Visible = flag2;
            btnMainBrushTool.Visible = flag2;
            btnMainTextTool.Visible = flag2;
            btnMainInsertImage.Visible = flag2;
            if (btnMakeTransparent != null)
            {
                btnMakeTransparent.Visible = HasPlacedInsertImage();
            }
            if (btnMakeTransparent != null && btnMakeTransparent.Image == null)
            {
                btnMakeTransparent.Image = drasaTro.UiResources.MakeTransparent24;
            }
            cmbMainFontFamily.Visible = flag2;
            nudMainFontSize.Visible = flag2;
            btnMainBold.Visible = flag2;
            btnMainItalic.Visible = flag2;
            btnMainUnderline.Visible = flag2;
            btnMainPickBgColor.Visible = false;
            btnMainPickFontColor.Visible = false;
            panelMainBgColor.Visible = flag2;
            panelMainBrushColor.Visible = flag2;
            panelMainFontColor.Visible = flag2;
            btnMainEyedropBg.Visible = flag2;
            btnMainEyedropBrush.Visible = flag2;
            btnMainEyedropFont.Visible = flag2;
            btnMainEraseTool.BackColor = (_mainEditTool == MainForm.MainEditTool.Erase ? Color.LightSteelBlue : controlColor);
            btnMainBrushTool.BackColor = (_mainEditTool == MainForm.MainEditTool.Brush ? Color.LightSteelBlue : controlColor);
            btnMainTextTool.BackColor = (_mainEditTool == MainForm.MainEditTool.Text ? Color.LightSteelBlue : controlColor);
            btnMainInsertImage.BackColor = (_mainEditTool == MainForm.MainEditTool.InsertImage ? Color.LightSteelBlue : controlColor);
            btnMainEyedropBg.BackColor = (_mainEditTool == MainForm.MainEditTool.EyedropBg ? Color.LightSteelBlue : controlColor);
            btnMainEyedropBrush.BackColor = (_mainEditTool == MainForm.MainEditTool.EyedropBrush ? Color.LightSteelBlue : controlColor);
            btnMainEyedropFont.BackColor = (_mainEditTool == MainForm.MainEditTool.EyedropFont ? Color.LightSteelBlue : controlColor);
            if (_mainEditTool != MainForm.MainEditTool.None && flag2)
            {
                ApplyActiveEditToolCursor();
            }
            else
            {
                UpdatePbMainZoomCursor();
            }
            RefreshMenuEnabledState();
        }

        private void ApplyActiveEditToolCursor()
        {
            if (originalImage == null)
            {
                UpdatePbMainZoomCursor();
            }
            else if (_mainEditTool == MainForm.MainEditTool.Brush)
            {
                pbMain.Cursor = EnsureBrushCursor();
            }
            else if (_mainEditTool == MainForm.MainEditTool.Text)
            {
                pbMain.Cursor = Cursors.IBeam;
            }
            else if (_mainEditTool == MainForm.MainEditTool.InsertImage && _mainInsertImagePlaced)
            {
                pbMain.Cursor = Cursors.SizeAll;
            }
            else if (_mainEditTool != MainForm.MainEditTool.None)
            {
                pbMain.Cursor = Cursors.Cross;
            }
            else
            {
                UpdatePbMainZoomCursor();
            }
        }

        /// <summary>
        /// The caller owns the returned font and must dispose it.
        /// </summary>
        private System.Drawing.Font BuildMainCurrentFont()
        {
            FontStyle fontStyle = FontStyle.Regular;
            if (_mainBold)
            {
                fontStyle |= FontStyle.Bold;
            }
            if (_mainItalic)
            {
                fontStyle |= FontStyle.Italic;
            }
            if (_mainUnderline)
            {
                fontStyle |= FontStyle.Underline;
            }
            string text = cmbMainFontFamily.SelectedItem as string ?? "Arial";
            float num = (float)nudMainFontSize.Value;
            // Points are converted to pixels at 96 per inch, so 12 pt gives 16 px. The result is
            // never below 1 px.
            float num2 = Math.Max(1f, num * 96f / 72f);
            try
            {
                return new System.Drawing.Font(text, num2, fontStyle, GraphicsUnit.Pixel);
            }
            catch
            {
                return new System.Drawing.Font("Arial", num2, FontStyle.Regular, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// The two corners may come in any order. Width and height are never negative, and zero
        /// when the corners share an axis.
        /// </summary>
        private static Rectangle GetNormRect(Point a, Point b)
        {
            int x = Math.Min(a.X, b.X);
            int y = Math.Min(a.Y, b.Y);
            int width = Math.Abs(a.X - b.X);
            int height = Math.Abs(a.Y - b.Y);
            return new Rectangle(x, y, width, height);
        }

        private void CommitMainRectFill()
        {
            // The rectangle is clipped to the image first. If nothing is left, the method returns
            // before an undo point is taken, so no empty undo step is recorded.
            Rectangle normRect = GetNormRect(_mainEraseStart, _mainEraseEnd);
            normRect.Intersect(new Rectangle(0, 0, originalImage.Width, originalImage.Height));
            if (normRect.Width <= 0 || normRect.Height <= 0)
            {
                return;
            }
            CaptureUndoPoint();

            using (Graphics graphics = Graphics.FromImage(originalImage))
            {
                using (SolidBrush solidBrush = new SolidBrush(_mainBgColor))
                {
                    graphics.FillRectangle(solidBrush, normRect);
                }
            }
            pbMain.Image = originalImage;
            pbMain.Invalidate();
            try
            {
                // A failure to write the working file is ignored, and the document is still marked
                // dirty.
                FlushCurrentPageToWorkingFile();
            }
            catch
            {
            }
            MarkDocumentDirty();
        }

        private void BeginBrushStroke(Point imagePt)
        {
            if (originalImage == null)
            {
                return;
            }
            // Any unfinished stroke is dropped without restoring its pixels, and its snapshot is
            // released before the new one is taken.
            CancelBrushStrokeState(restoreImage: false);
            // Holds the image as it was before the stroke, so the whole stroke becomes one undo
            // step or can be rolled back on cancel.
            _mainBrushUndoSnapshot = new Bitmap(originalImage);
            _mainBrushing = true;
            _mainBrushLastPt = imagePt;
            DrawBrushSegment(imagePt, imagePt);
            pbMain.Invalidate();
        }

        private void ContinueBrushStroke(Point imagePt)
        {
            if (!_mainBrushing || originalImage == null)
            {
                return;
            }
            int num = imagePt.X - _mainBrushLastPt.X;
            int num2 = imagePt.Y - _mainBrushLastPt.Y;
            // Any movement of at least one pixel draws a segment. Repeated events at the same
            // point add nothing.
            if (num * num + num2 * num2 >= 1)
            {
                DrawBrushSegment(_mainBrushLastPt, imagePt);
                _mainBrushLastPt = imagePt;
                pbMain.Invalidate();
            }
        }

        private void DrawBrushSegment(Point from, Point to)
        {
            if (originalImage == null)
            {
                return;
            }
            // Both ends of every segment are drawn 3 pixels above the pointer position.
            from = new Point(from.X, from.Y + -3);
            to = new Point(to.X, to.Y + -3);
            using (Graphics graphics = Graphics.FromImage(originalImage))
            {
                using (SolidBrush solidBrush = new SolidBrush(_mainBrushColor))
                {
                    using (Pen pen = new Pen(_mainBrushColor, MainBrushPenWidth))
                    {
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                        pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                        pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        // A click with no movement has no segment to draw, so a filled disc is
                        // drawn instead. Its top-left corner is 10 pixels left of and above the
                        // point.
                        if (from == to)
                        {
                            float num = 10f;
                            graphics.FillEllipse(solidBrush, (float)from.X - num, (float)from.Y - num, MainBrushPenWidth, MainBrushPenWidth);
                        }
                        else
                        {
                            graphics.DrawLine(pen, from, to);
                        }
                    }
                }
            }
            pbMain.Image = originalImage;
        }

        private void FinishBrushStroke()
        {
            if (_mainBrushUndoSnapshot != null)
            {
                // The field is cleared before the snapshot is handed over, so a later cancel
                // cannot restore or dispose it a second time. This method disposes the snapshot
                // once CaptureUndoPointFromBitmap returns.
                Bitmap bitmap = _mainBrushUndoSnapshot;
                _mainBrushUndoSnapshot = null;
                CaptureUndoPointFromBitmap(bitmap);
                try
                {
                    bitmap.Dispose();
                }
                catch
                {
                }
            }
            _mainBrushing = false;
            try
            {
                FlushCurrentPageToWorkingFile();
            }
            catch
            {
            }
            MarkDocumentDirty();
            SetStatusTip(GetBrushModeStatusTip());
            ApplyActiveEditToolCursor();
        }

        private void ExitBrushTool(bool cancelStroke)
        {
            if (cancelStroke)
            {
                CancelBrushStrokeState(restoreImage: true);
            }
            else
            {
                CancelBrushStrokeState(restoreImage: false);
            }
            if (_mainEditTool == MainForm.MainEditTool.Brush)
            {
                _mainEditTool = MainForm.MainEditTool.None;
            }
            // The cursor is taken off the picture box before it is disposed, so the control never
            // keeps a disposed cursor.
            if (pbMain != null && _mainBrushCursor != null && (object)pbMain.Cursor == _mainBrushCursor)
            {
                pbMain.Cursor = Cursors.Default;
            }
            DisposeBrushCursor();
            RefreshMainToolHighlights();
            RefreshStatusSuggestion();
            pbMain.Invalidate();
        }

        private void CancelBrushStrokeState(bool restoreImage)
        {
            if (restoreImage && _mainBrushing && _mainBrushUndoSnapshot != null && originalImage != null)
            {
                using (Graphics graphics = Graphics.FromImage(originalImage))
                {
                    graphics.DrawImageUnscaled(_mainBrushUndoSnapshot, 0, 0);
                }
                pbMain.Image = originalImage;
            }
            _mainBrushing = false;
            _mainBrushUndoSnapshot?.Dispose();
            _mainBrushUndoSnapshot = null;
        }

        private void DisposeBrushCursor()
        {
            if (_mainBrushCursor != null)
            {
                _mainBrushCursor.Dispose();
                _mainBrushCursor = null;
            }
        }

        private void RebuildBrushCursor()
        {
            // Same order as in ExitBrushTool. The next EnsureBrushCursor call builds a new cursor.
            if (pbMain != null && _mainBrushCursor != null && (object)pbMain.Cursor == _mainBrushCursor)
            {
                pbMain.Cursor = Cursors.Default;
            }
            DisposeBrushCursor();
        }

        /// <summary>
        /// Builds the brush cursor once and caches it in _mainBrushCursor, which stays owned here
        /// until DisposeBrushCursor. If the fallback also fails, Cursors.Cross is returned and
        /// nothing is cached.
        /// </summary>
        private Cursor EnsureBrushCursor()
        {
            if (_mainBrushCursor != null)
            {
                return _mainBrushCursor;
            }
            try
            {
                Image image = btnMainBrushTool?.Image;
                if (image == null)
                {
                    try
                    {
                        image = drasaTro.Properties.Resources.brush_24;
                    }
                    catch
                    {
                    }
                }
                if (image == null)
                {
                    _mainBrushCursor = BuildFallbackBrushCursor();
                    return _mainBrushCursor ?? Cursors.Cross;
                }
                using (Bitmap bitmap = new Bitmap(image))
                {
                    using (Bitmap bitmap2 = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb))
                    {
                        for (int i = 0; i < bitmap.Height; i++)
                        {
                            for (int j = 0; j < bitmap.Width; j++)
                            {
                                System.Drawing.Color pixel = bitmap.GetPixel(j, i);
                                // Near-white pixels (every channel above 200) and nearly
                                // transparent ones (alpha below 16) become fully transparent. All
                                // other pixels become fully opaque, so the icon background does
                                // not show as a box.
                                bool flag = pixel.R > 200 && pixel.G > 200 && pixel.B > 200;
                                if (!flag && pixel.A >= 16)
                                {
                                    bitmap2.SetPixel(j, i, Color.FromArgb(255, pixel.R, pixel.G, pixel.B));
                                }
                                else
                                {
                                    bitmap2.SetPixel(j, i, Color.Transparent);
                                }
                            }
                        }
                        using (Bitmap bitmap3 = new Bitmap(32, 32, PixelFormat.Format32bppArgb))
                        {
                            using (Graphics graphics = Graphics.FromImage(bitmap3))
                            {
                                graphics.Clear(Color.Transparent);
                                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                                // An icon larger than 32 pixels is squeezed to fit each axis on
                                // its own. A smaller one is centred on the 32x32 canvas without
                                // scaling.
                                int num = Math.Min(32, bitmap2.Width);
                                int num2 = Math.Min(32, bitmap2.Height);
                                int x = (32 - num) / 2;
                                int y = (32 - num2) / 2;
                                graphics.DrawImage(bitmap2,
                                    new Rectangle(x, y, num, num2),
    new Rectangle(0, 0, bitmap2.Width, bitmap2.Height),
    GraphicsUnit.Pixel);
                            }
                            // The hotspot sits at 16,28, near the bottom centre of the canvas.
                            _mainBrushCursor = CursorFromBitmap(bitmap3, 16, 28);
                        }
                    }
                }
            }
            catch
            {
                DisposeBrushCursor();
                _mainBrushCursor = BuildFallbackBrushCursor();
            }
            return _mainBrushCursor ?? Cursors.Cross;
        }

        private static Cursor BuildFallbackBrushCursor()
        {
            try
            {
                using (Bitmap bitmap = new Bitmap(32, 32, PixelFormat.Format32bppArgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.Transparent);
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(70, 70, 70)))
                        {
                            using (SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(40, 40, 40)))
                            {
                                Point[] points = new Point[4]
                                {
                                    new Point(20, 4),
                                    new Point(28, 12),
                                    new Point(14, 26),
                                    new Point(6, 18)
                                };
                                graphics.FillPolygon(solidBrush, points);
                                Point[] points2 = new Point[3]
                                {
                                    new Point(6, 18),
                                    new Point(14, 26),
                                    new Point(2, 30)
                                };
                                graphics.FillPolygon(solidBrush2, points2);
                            }
                        }
                        // The hotspot 2,30 is the tip of the drawn brush, the last polygon's
                        // lower-left point.
                        return CursorFromBitmap(bitmap, 2, 30);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        private void SetMainTextOverlayVisible(bool visible)
        {
            pnlMainTextHandle.Visible = false;
            btnMainOverlayCommit.Visible = false;
            btnMainOverlayCancel.Visible = false;
        }

        private void PnlMainTextHandle_Paint(object sender, PaintEventArgs e)
        {
        }

        private void PnlMainTextHandle_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void PnlMainTextHandle_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void PnlMainTextHandle_MouseUp(object sender, MouseEventArgs e)
        {
        }

        private void HandleTextToolMouseDown(Point imagePt, Point displayPt)
        {
            if (_mainTextCreating)
            {
                return;
            }
            // When a box is active, a press is checked in this order: a resize handle, then the
            // move band along the border, then the inside, then outside.
            if (_mainTextActive)
            {
                int num = HitTestTextBoxHandle(displayPt);
                if (num >= 0)
                {
                    _mainTextResizeHandle = num;
                    _mainTextDragStart = imagePt;
                    _mainTextRectStart = _mainTextRect;
                }
                else if (IsOnTextBoxMoveEdge(displayPt))
                {
                    _mainTextDragging = true;
                    _mainTextDragStart = imagePt;
                    _mainTextRectStart = _mainTextRect;
                }
                else
                {
                    // A press inside the box away from its border keeps the current entry open. A
                    // press anywhere else commits it.
                    if (MainImageRectToDisplay(_mainTextRect).Contains(displayPt))
                    {
                        return;
                    }
                    CommitMainTextEntry();
                }
            }
            else
            {
                _mainTextCreating = true;
                _mainTextCreateStart = imagePt;
                // The box starts at zero size and grows as the mouse moves.
                _mainTextRect = new Rectangle(imagePt, Size.Empty);
                pbMain.Invalidate();
            }
        }

        private void HandleTextToolMouseMove(MouseEventArgs e)
        {
            Point point = MainDisplayToImage(e.Location);
            if (_mainTextCreating)
            {
                _mainTextRect = GetNormRect(_mainTextCreateStart, point);
                pbMain.Invalidate();
                return;
            }
            if (_mainTextResizeHandle >= 0 && (e.Button & MouseButtons.Left) != MouseButtons.None)
            {
                ApplyTextBoxResize(point);
                return;
            }
            if (_mainTextDragging && (e.Button & MouseButtons.Left) != MouseButtons.None)
            {
                // Each move offsets the rectangle saved at mouse-down by the total distance.
                // Clamping on one event therefore does not carry over into the next.
                int deltaX = point.X - _mainTextDragStart.X;
                int deltaY = point.Y - _mainTextDragStart.Y;
                _mainTextRect = _mainTextRectStart;
                _mainTextRect.Offset(deltaX, deltaY);
                ClampTextRectToImage();
                pbMain.Invalidate();
                return;
            }
            if (_mainTextActive)
            {
                int num = HitTestTextBoxHandle(e.Location);
                if (num >= 0)
                {
                    pbMain.Cursor = CursorForHandle(num);
                }
                else if (IsOnTextBoxMoveEdge(e.Location))
                {
                    pbMain.Cursor = Cursors.SizeAll;
                }
                else
                {
                    pbMain.Cursor = Cursors.IBeam;
                }
            }
            else
            {
                pbMain.Cursor = Cursors.IBeam;
            }
        }

        private void HandleTextToolMouseUp(MouseEventArgs e)
        {
            if (_mainTextCreating)
            {
                _mainTextCreating = false;
                Point point = MainDisplayToImage(e.Location);
                Rectangle normRect = GetNormRect(_mainTextCreateStart, point);
                // A drag under 8 pixels on either side counts as a plain click. The box then gets
                // the default size, anchored at the press point.
                if (normRect.Width < 8 || normRect.Height < 8)
                {
                    Size defaultTextBoxSize = GetDefaultTextBoxSize();
                    normRect = new Rectangle(_mainTextCreateStart, defaultTextBoxSize);
                }
                _mainTextRect = normRect;
                ClampTextRectToImage();
                BeginMainTextTyping();
            }
            else if (_mainTextResizeHandle >= 0 || _mainTextDragging)
            {
                _mainTextResizeHandle = -1;
                _mainTextDragging = false;
            }
        }

        private Size GetDefaultTextBoxSize()
        {
            using (System.Drawing.Font font = BuildMainCurrentFont())
            {
                // The line height is at least 16. Example: height 16 gives 192x58 (width is at
                // least 180, height is three lines plus 10).
                int val = Math.Max(16, (int)Math.Ceiling(font.GetHeight()));
                return new Size(Math.Max(180, val * 12), val * 3 + 10);
            }
        }

        private void ClampTextRectToImage()
        {
            if (originalImage == null)
            {
                return;
            }
            int width = originalImage.Width;
            int height = originalImage.Height;
            // Size is clamped before position. Because the width can never exceed the image,
            // pulling the right edge back inside cannot push X below zero. Minimum size is 12x12,
            // the same minimum ApplyTextBoxResize uses.
            if (_mainTextRect.Width < 12)
            {
                _mainTextRect.Width = 12;
            }
            if (_mainTextRect.Height < 12)
            {
                _mainTextRect.Height = 12;
            }
            if (_mainTextRect.Width > width)
            {
                _mainTextRect.Width = width;
            }
            if (_mainTextRect.Height > height)
            {
                _mainTextRect.Height = height;
            }
            if (_mainTextRect.X < 0)
            {
                _mainTextRect.X = 0;
            }
            if (_mainTextRect.Y < 0)
            {
                _mainTextRect.Y = 0;
            }
            if (_mainTextRect.Right > width)
            {
                _mainTextRect.X = width - _mainTextRect.Width;
            }
            if (_mainTextRect.Bottom > height)
            {
                _mainTextRect.Y = height - _mainTextRect.Height;
            }
        }

        private Rectangle MainImageRectToDisplay(Rectangle r)
        {
            Point point = MainImageToDisplay(new Point(r.Left, r.Top));
            Point point2 = MainImageToDisplay(new Point(r.Right, r.Bottom));
            // Normalised so the result has positive size whatever order the mapped corners come
            // out in.
            return Rectangle.FromLTRB(Math.Min(point.X, point2.X), Math.Min(point.Y, point2.Y), Math.Max(point.X, point2.X), Math.Max(point.Y, point2.Y));
        }

        private Rectangle[] GetTextBoxHandlesDisplay()
        {
            if (_mainTextRect.Width <= 0 || _mainTextRect.Height <= 0)
            {
                return null;
            }
            Rectangle rectangle = MainImageRectToDisplay(_mainTextRect);
            int num = 8;
            int num2 = num / 2;
            int left = rectangle.Left;
            int top = rectangle.Top;
            int right = rectangle.Right;
            int bottom = rectangle.Bottom;
            int num3 = (left + right) / 2;
            int num4 = (top + bottom) / 2;
            // Handle order: 0 top-left, 1 top, 2 top-right, 3 left, 4 right, 5 bottom-left, 6
            // bottom, 7 bottom-right. ApplyTextBoxResize and CursorForHandle index by this order.
            return new Rectangle[8]
            {
                new Rectangle(left - num2, top - num2, num, num),
                new Rectangle(num3 - num2, top - num2, num, num),
                new Rectangle(right - num2, top - num2, num, num),
                new Rectangle(left - num2, num4 - num2, num, num),
                new Rectangle(right - num2, num4 - num2, num, num),
                new Rectangle(left - num2, bottom - num2, num, num),
                new Rectangle(num3 - num2, bottom - num2, num, num),
                new Rectangle(right - num2, bottom - num2, num, num)
            };
        }

        private int HitTestTextBoxHandle(Point displayPt)
        {
            Rectangle[] textBoxHandlesDisplay = GetTextBoxHandlesDisplay();
            if (textBoxHandlesDisplay == null)
            {
                return -1;
            }
            for (int i = 0; i < textBoxHandlesDisplay.Length; i++)
            {
                Rectangle rect = textBoxHandlesDisplay[i];
                // Each 8-pixel handle gets a 14-pixel hit area. Where areas overlap, the lower
                // index wins.
                rect.Inflate(3, 3);
                if (rect.Contains(displayPt))
                {
                    return i;
                }
            }
            return -1;
        }

        private bool IsOnTextBoxMoveEdge(Point displayPt)
        {
            Rectangle rectangle = MainImageRectToDisplay(_mainTextRect);
            if (rectangle.Width <= 0 || rectangle.Height <= 0)
            {
                return false;
            }
            Rectangle rect = rectangle;
            // The move band reaches 6 display pixels either side of the border. A box too small to
            // have an interior counts as border over its whole inflated area.
            rect.Inflate(6, 6);
            if (!rect.Contains(displayPt))
            {
                return false;
            }
            Rectangle rect2 = rectangle;
            rect2.Inflate(-6, -6);
            if (rect2.Width < 1 || rect2.Height < 1)
            {
                return true;
            }
            return !rect2.Contains(displayPt);
        }

        private void ApplyTextBoxResize(Point imagePt)
        {
            int num = imagePt.X - _mainTextDragStart.X;
            int num2 = imagePt.Y - _mainTextDragStart.Y;
            int num3 = _mainTextRectStart.Left;
            int num4 = _mainTextRectStart.Top;
            int num5 = _mainTextRectStart.Right;
            int num6 = _mainTextRectStart.Bottom;
            switch (_mainTextResizeHandle)
            {
                case 0:
                    num3 += num;
                    num4 += num2;
                    break;
                case 1:
                    num4 += num2;
                    break;
                case 2:
                    num5 += num;
                    num4 += num2;
                    break;
                case 3:
                    num3 += num;
                    break;
                case 4:
                    num5 += num;
                    break;
                case 5:
                    num3 += num;
                    num6 += num2;
                    break;
                case 6:
                    num6 += num2;
                    break;
                case 7:
                    num5 += num;
                    num6 += num2;
                    break;
            }
            // Handles 0, 3 and 5 move the left edge, so the right edge stays put and the left edge
            // stops 12 pixels before it. Other handles keep the left edge and push the right edge
            // out. Edges therefore never cross or flip.
            if (num5 - num3 < 12)
            {
                if (_mainTextResizeHandle == 0 || _mainTextResizeHandle == 3 || _mainTextResizeHandle == 5)
                {
                    num3 = num5 - 12;
                }
                else
                {
                    num5 = num3 + 12;
                }
            }
            if (num6 - num4 < 12)
            {
                // Handles 0, 1 and 2 move the top edge. The bottom edge stays fixed in the same
                // way.
                if (_mainTextResizeHandle == 0 || _mainTextResizeHandle == 1 || _mainTextResizeHandle == 2)
                {
                    num4 = num6 - 12;
                }
                else
                {
                    num6 = num4 + 12;
                }
            }
            _mainTextRect = Rectangle.FromLTRB(num3, num4, num5, num6);
            ClampTextRectToImage();
            pbMain.Invalidate();
        }

        /// <summary>
        /// LineLimit shows only whole lines that fit in the layout box. The caller disposes the
        /// returned format.
        /// </summary>
        private static StringFormat CreateMainTextFormat()
        {
            return new StringFormat(System.Drawing.StringFormat.GenericTypographic)
            {
                Alignment = System.Drawing.StringAlignment.Near,
                LineAlignment = System.Drawing.StringAlignment.Near,
                FormatFlags = System.Drawing.StringFormatFlags.LineLimit,
                Trimming = System.Drawing.StringTrimming.None
            };
        }

        private void DrawMainTextInRect(Graphics g, Rectangle displayOrImageRect, bool showCaret)
        {
            if (g == null || displayOrImageRect.Width <= 0 || displayOrImageRect.Height <= 0)
            {
                return;
            }
            // The caller's PageUnit and TextRenderingHint are saved and put back afterwards,
            // because the font is sized in pixels and needs the Pixel page unit.
            GraphicsUnit pageUnit = g.PageUnit;
            System.Drawing.Text.TextRenderingHint textRenderingHint = g.TextRenderingHint;
            using (System.Drawing.Font font = BuildMainCurrentFont())
            {
                using (SolidBrush solidBrush = new SolidBrush(_mainFontColor))
                {
                    using (StringFormat fallback = CreateMainTextFormat())
                    {
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        g.PageUnit = GraphicsUnit.Pixel;
                        string text = _mainLiveText.ToString();
                        // The caret is clamped to 0..length so Insert cannot throw when
                        // _mainTextCaret is out of range.
                        int num = Math.Max(0, Math.Min(_mainTextCaret, text.Length));
                        // While the blink state is on, the caret is drawn as a "|" character
                        // inserted into the text. Text after it therefore shifts by one glyph.
                        string text2 = (showCaret && _mainTextCursorOn ? text.Insert(num, "|") : text);
                        // The text is inset 4.2 pixels on every side (8.4 in total), and the
                        // layout size is kept at least 1 pixel.
                        RectangleF layoutRectangle = new RectangleF((float)displayOrImageRect.X + 4.2f, (float)displayOrImageRect.Y + 4.2f, Math.Max(1f, (float)displayOrImageRect.Width - 8.4f), Math.Max(1f, (float)displayOrImageRect.Height - 8.4f));
                        g.DrawString(text2, font, solidBrush, layoutRectangle, fallback);
                    }
                }
            }
            g.PageUnit = pageUnit;
            g.TextRenderingHint = textRenderingHint;
        }

        private void MainForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!_mainTextActive)
            {
                return;
            }
            char keyChar = e.KeyChar;
            // Escape (0x1B) cancels the entry instead of inserting text.
            if (keyChar != '\u001b')
            {
                // Enter, Backspace and '.' are marked handled without inserting anything. Other
                // control characters below space are left unhandled.
                if (keyChar == '\r' || keyChar == '\b' || keyChar == '.')
                {
                    e.Handled = true;
                }
                else if (keyChar >= ' ')
                {
                    InsertMainTextAtCaret(keyChar.ToString());
                    e.Handled = true;
                }
            }
            else
            {
                CancelMainTextEntry();
                e.Handled = true;
            }
        }
    }
}
