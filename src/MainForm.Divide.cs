/*
 * Lets the user place crop rectangles over the current page image, adjust them with the mouse,
 * rotate the pixels inside them, and split the page into two inverted pages. Four rectangles are
 * stored in _divideRects in image pixel coordinates, and only the pair starting at
 * _dividePairStart is drawn, hit-tested or edited. Mouse input runs through a begin call
 * (TryBeginDivideDraw or TryBeginDivideDrag), then TryHandleDivideMouseMove, then FinishDivideDraw
 * or FinishDivideDrag, and each finish writes the rectangles to the registry. Drawing and hit
 * testing convert rectangles to display coordinates on every call, so they follow the current zoom
 * and scroll. DivideCurrentPageIntoTwo crops both rectangles, replaces the current page with the
 * left crop, inserts the right crop after it, renames the files and records one undo entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace drasaTro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Splits the current page using the two rectangles of the active pair. Both crops are
        /// taken from the in-memory image before it is replaced. The left crop becomes the current
        /// page and the right crop is written as a new working file placed right after it.
        /// Snapshots taken before and after the split form a single undo step.
        /// </summary>
        private void DivideCurrentPageIntoTwo()
        {
            if (!CanDivideCurrentPage() || originalImage == null)
                return;
            if (!EnsurePageSessionFolder())
                return;

            // Which rectangle is "left" depends on horizontal centre, not slot number. If raw0's
            // centre X is 800 and raw1's is 200, raw1 is the left page. On a tie, raw0 counts as
            // left.
            DivideCropRect raw0 = _divideRects[_dividePairStart];
            DivideCropRect raw1 = _divideRects[_dividePairStart + 1];
            DivideCropRect leftRect = raw0.Center.X <= raw1.Center.X ? raw0 : raw1;
            DivideCropRect rightRect = raw0.Center.X <= raw1.Center.X ? raw1 : raw0;

            try
            {
                // Pending edits are written to disk first so the undo snapshot below holds the
                // page as currently shown. A failed flush is ignored and the divide still goes
                // ahead.
                FlushCurrentPageToWorkingFile();
            }
            catch
            {
            }

            // The page list and index are checked again after the flush and before any file is
            // indexed.
            if (pageFiles == null || pageIndex < 0 || pageIndex >= pageFiles.Length)
                return;

            string beforeUndoPath = CreateUndoSnapshotFromFile(pageFiles[pageIndex]);
            // pageIndex is reassigned after the rename, so the index before the split is kept here
            // for the insert and as a fallback.
            int wasPageIndex = pageIndex;

            // All four bitmaps are declared outside the try block so the finally block can dispose
            // whichever of them were created, even if a step fails.
            Bitmap cropLeft = null;
            Bitmap cropRight = null;
            Bitmap invertedLeft = null;
            Bitmap invertedRight = null;
            try
            {
                // Crops come from originalImage, which is disposed a few steps later, so both
                // crops must be taken first.
                cropLeft = ExtractDivideCrop(originalImage, leftRect);
                cropRight = ExtractDivideCrop(originalImage, rightRect);

                // Cropped divide scans: always black background + white text, like BW-with-invert.
                invertedLeft = ConvertBitmapToBlackBackgroundWhiteText(cropLeft, _bwInvertOptions);
                invertedRight = ConvertBitmapToBlackBackgroundWhiteText(cropRight, _bwInvertOptions);

                // The old page bitmap is released and the inverted left crop becomes the displayed
                // image. invertedLeft is then set to null so the finally block does not dispose
                // the bitmap that is now in use.
                originalImage.Dispose();
                originalImage = invertedLeft;
                invertedLeft = null;
                pbMain.Image = originalImage;

                try
                {
                    // The same flush as above runs again, now with the left crop as the current
                    // image. Errors are ignored here as well.
                    FlushCurrentPageToWorkingFile();
                }
                catch
                {
                }

                // The right crop is numbered for the page count after insertion: with 10 pages it
                // gets the working path for number 11. It is saved at PdfPageRenderDpi.
                int newCount = pageFiles.Length + 1;
                string rightPath = PdfWorkingPagePath(_pdfTempFolder, newCount);
                SavePngWithDpi(invertedRight, rightPath, PdfPageRenderDpi);

                // The new path goes directly after the left page. If the left page is at index 3
                // of 10, the right page takes index 4 and the old pages 4 to 9 move down by one.
                List<string> list = new List<string>(pageFiles);
                list.Insert(wasPageIndex + 1, rightPath);
                pageFiles = list.ToArray();
                // The page list has changed, so the map from image to source is invalidated.
                InvalidateImageSourceMap();

                // Keep original page order: left half stays A, right half follows as B (numbers shift).
                string leftPath = pageFiles[wasPageIndex];
                // Renaming changes paths, so the left page is tracked through leftPath and
                // found again by path. If it is not found, the old index is used.
                RenamePageFilesInOrder(ref pageFiles, ref leftPath);
                pageIndex = Array.IndexOf(pageFiles, leftPath);
                if (pageIndex < 0)
                    pageIndex = wasPageIndex;

                // imageFullPath is reset from the list because the rename may have given the left
                // page a new path.
                imageFullPath = pageFiles[pageIndex];

                // Snapshots of both resulting pages are stored with the before snapshot, so undo
                // can restore one page and redo can restore two. afterRightPath is null only when
                // no page follows the left one.
                string afterLeftPath = CreateUndoSnapshotFromFile(pageFiles[pageIndex]);
                string afterRightPath = pageIndex + 1 < pageFiles.Length
                    ? CreateUndoSnapshotFromFile(pageFiles[pageIndex + 1])
                    : null;
                PushUndoEntry(new DivideUndoEntry(
                    pageIndex,
                    beforeUndoPath,
                    afterLeftPath,
                    afterRightPath));

                // The list control gets the new file set. Each thumbnail refresh is wrapped on its
                // own so that a failure on one page does not stop the other refresh or the
                // remaining UI updates.
                lbImages.SetFiles(pageFiles, pageIndex);
                try
                {
                    lbImages.RefreshThumbnail(pageIndex);
                }
                catch
                {
                }
                if (pageIndex + 1 < pageFiles.Length)
                {
                    try
                    {
                        lbImages.RefreshThumbnail(pageIndex + 1);
                    }
                    catch
                    {
                    }
                }
                lbImages.EnsureIndexVisible(pageIndex);

                UpdateWindowTitle(false);
                MarkDocumentDirty();

                // After a split the overlays are hidden and no slot is active or chosen for
                // drawing, so the next page starts with no selection.
                _divideOverlaysVisible = false;
                _divideActiveSlot = -1;
                _divideDrawSlot = -1;
                RefreshMenuEnabledState();
                pbMain.Invalidate();
                // pageIndex + 2 is the 1-based number of the right half. With the left half at
                // index 3 (page 4), the message names page 5.
                int scanNum = pageIndex + 2;
                SetStatusTip(
                    "Divided into 2 inverted pages. Next scan is now page " + scanNum
                    + " / " + pageFiles.Length + "."
                    + " / Đã tách thành 2 trang (chữ trắng nền đen)."
                    + " Trang scan tiếp theo là " + scanNum + " / " + pageFiles.Length + ".");
            }
            catch (Exception ex)
            {
                // Any exception from cropping, converting, saving or renaming is reported here
                // rather than thrown to the caller.
                MessageBox.Show(
                    "Divide failed:\n" + ex.Message,
                    Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            finally
            {
                // Null-conditional disposal covers bitmaps never created and invertedLeft, which
                // was handed over to originalImage.
                cropLeft?.Dispose();
                cropRight?.Dispose();
                invertedLeft?.Dispose();
                invertedRight?.Dispose();
            }
        }

        /// <summary>
        /// Copies the area of r, clamped to the source, into a new 32-bit ARGB bitmap at the source
        /// DPI. Source pixels are drawn one to one, and a white background fills any part of the
        /// destination they do not cover.
        /// </summary>
        private Bitmap ExtractDivideCrop(Bitmap src, DivideCropRect r)
        {
            Rectangle crop = ClampImageRect(r.Bounds, src.Size);
            if (crop.Width < 1 || crop.Height < 1)
                crop = new Rectangle(0, 0, Math.Max(1, src.Width), Math.Max(1, src.Height));

            int w = Math.Max(1, crop.Width);
            int h = Math.Max(1, crop.Height);
            Bitmap dst = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            dst.SetResolution(src.HorizontalResolution, src.VerticalResolution);

            using (Graphics g = Graphics.FromImage(dst))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.Clear(Color.White);
                // The destination rectangle is the same size as the crop, so DrawImage copies
                // pixels without scaling.
                g.DrawImage(src, new Rectangle(0, 0, w, h), crop, GraphicsUnit.Pixel);
            }
            return dst;
        }

        /// <summary>
        /// Trims a rectangle so its top-left corner is not negative and it does not run past the
        /// right or bottom edge. For r = (-10, 20, 100, 50) and a 80x60 image: x = 0, y = 20, w =
        /// min(90, 80) = 80, h = min(50, 40) = 40, giving (0, 20, 80, 40). Width and height never
        /// fall below 1, even when r lies wholly outside the image.
        /// </summary>
        private static Rectangle ClampImageRect(Rectangle r, Size imageSize)
        {
            int x = Math.Max(0, r.X);
            int y = Math.Max(0, r.Y);
            int maxW = imageSize.Width - x;
            int maxH = imageSize.Height - y;
            int w = Math.Min(r.Right - x, maxW);
            int h = Math.Min(r.Bottom - y, maxH);
            if (w < 1)
                w = 1;
            if (h < 1)
                h = 1;
            return new Rectangle(x, y, w, h);
        }

        /// <summary>
        /// Reads the four slots from the values DivideRect1 to DivideRect4. A missing, malformed or
        /// too-small value gives an empty slot (HasValue false). Angle is always forced to 0 on
        /// load.
        /// </summary>
        private void LoadDivideRectsFromRegistry()
        {
            for (int i = 0; i < 4; i++)
            {
                DivideCropRect rect = ParseDivideRect(vxFormUtil.ReadOneItemFromRegistry("DivideRect" + (i + 1), ""));
                rect.Angle = 0;
                _divideRects[i] = rect;
            }
        }

        /// <summary>
        /// Writes each slot as "x,y,w,h,0" using invariant-culture numbers. An empty slot is
        /// written as an empty string, which ParseDivideRect reads back as an empty slot, so a save
        /// followed by a load gives back the same four slots.
        /// </summary>
        private void SaveDivideRectsToRegistry()
        {
            for (int i = 0; i < 4; i++)
            {
                DivideCropRect r = _divideRects[i];
                r.Angle = 0;
                string encoded = string.Empty;
                if (r.HasValue)
                {
                    encoded =
                        r.X.ToString(CultureInfo.InvariantCulture) + "," +
                        r.Y.ToString(CultureInfo.InvariantCulture) + "," +
                        r.W.ToString(CultureInfo.InvariantCulture) + "," +
                        r.H.ToString(CultureInfo.InvariantCulture) + ",0";
                }
                vxFormUtil.WriteOneItemToRegistry("DivideRect" + (i + 1), encoded);
            }
        }

        /// <summary>
        /// Parses "x,y,w,h[,...]". At least four comma-separated integers are needed and anything
        /// after the fourth is ignored. "10,20,300,400,0" gives a filled rectangle, while
        /// "10,20,3,400" is rejected because width and height must both be at least 4. Every
        /// failure returns the default, empty value.
        /// </summary>
        private static DivideCropRect ParseDivideRect(string s)
        {
            DivideCropRect rect = default(DivideCropRect);
            if (string.IsNullOrWhiteSpace(s))
                return rect;
            string[] parts = s.Split(',');
            if (parts.Length < 4)
                return rect;
            int x;
            if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x))
                return rect;
            int y;
            if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y))
                return rect;
            int w;
            if (!int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out w))
                return rect;
            int h;
            if (!int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out h))
                return rect;
            if (w < 4 || h < 4)
                return rect;

            rect.HasValue = true;
            rect.X = x;
            rect.Y = y;
            rect.W = w;
            rect.H = h;
            rect.Angle = 0f;
            return rect;
        }

        /// <summary>
        /// Maps both corners through MainDisplayToImage and rebuilds the rectangle from their
        /// minimum and maximum. The result has non-negative size even if the mapping reverses an
        /// axis.
        /// </summary>
        private Rectangle DisplayRectToImageRect(Rectangle display)
        {
            Point p1 = MainDisplayToImage(new Point(display.Left, display.Top));
            Point p2 = MainDisplayToImage(new Point(display.Right, display.Bottom));
            int left = Math.Min(p1.X, p2.X);
            int top = Math.Min(p1.Y, p2.Y);
            int right = Math.Max(p1.X, p2.X);
            int bottom = Math.Max(p1.Y, p2.Y);
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Inverse of DisplayRectToImageRect, using the same corner min/max normalisation. Overlay
        /// drawing and hit testing use it on every call, so they track zoom and scroll.
        /// </summary>
        private Rectangle ImageRectToDisplayRect(Rectangle image)
        {
            Point p1 = MainImageToDisplay(new Point(image.Left, image.Top));
            Point p2 = MainImageToDisplay(new Point(image.Right, image.Bottom));
            int left = Math.Min(p1.X, p2.X);
            int top = Math.Min(p1.Y, p2.Y);
            int right = Math.Max(p1.X, p2.X);
            int bottom = Math.Max(p1.Y, p2.Y);
            return Rectangle.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Draws only the two slots of the current pair. The slot &lt; 4 bound stops the loop at
        /// the last slot when the pair starts at slot 3.
        /// </summary>
        private void DrawDivideOverlays(Graphics g)
        {
            if (!_divideMode || !_divideOverlaysVisible || g == null)
                return;

            for (int slot = _dividePairStart; slot < _dividePairStart + 2 && slot < 4; slot++)
            {
                if (!_divideRects[slot].HasValue)
                    continue;
                DrawOneDivideOverlay(g, slot);
            }
        }

        /// <summary>
        /// Draws a dashed rubber band while a new rectangle is being dragged out, labelled with the
        /// 1-based number of the target slot. Selections under 2 display pixels on a side are not
        /// drawn.
        /// </summary>
        private void DrawDivideDrawPreview(Graphics g)
        {
            if (!_divideMode || !_divideDrawDragging || g == null)
                return;

            Rectangle sel = GetNormDisplayRect(_divideDrawStart, _divideDrawCur);
            if (sel.Width < 2 || sel.Height < 2)
                return;

            using (Pen pen = new Pen(DivideRectIdleColor, 2f) { DashStyle = DashStyle.Dash })
            {
                g.DrawRectangle(pen, sel);
            }

            if (_divideDrawSlot >= 0)
            {
                using (Font f = new Font(Font.FontFamily, 12f, FontStyle.Bold))
                using (SolidBrush b = new SolidBrush(DivideRectIdleColor))
                {
                    g.DrawString(
                        (_divideDrawSlot + 1).ToString(CultureInfo.InvariantCulture),
                        f,
                        b,
                        sel.X + 4,
                        sel.Y + 2);
                }
            }
        }

        /// <summary>
        /// Builds a positive-size rectangle from two drag points in any order. For a = (50, 40) and
        /// b = (10, 90) the result is (10, 40, 40, 50).
        /// </summary>
        private static Rectangle GetNormDisplayRect(Point a, Point b)
        {
            int left = Math.Min(a.X, b.X);
            int top = Math.Min(a.Y, b.Y);
            int w = Math.Abs(a.X - b.X);
            int h = Math.Abs(a.Y - b.Y);
            return new Rectangle(left, top, w, h);
        }

        /// <summary>
        /// The active slot gets a thicker pen and the active colour. Rectangles smaller than 2
        /// display pixels on a side are skipped entirely, with no label or handles. The eight
        /// handles are white squares outlined in the slot's colour.
        /// </summary>
        private void DrawOneDivideOverlay(Graphics g, int slot)
        {
            DivideCropRect r = _divideRects[slot];
            Rectangle bounds = ImageRectToDisplayRect(r.Bounds);
            if (bounds.Width < 2 || bounds.Height < 2)
                return;

            bool active = slot == _divideActiveSlot;
            Color c = active ? DivideRectActiveColor : DivideRectIdleColor;
            using (Pen pen = new Pen(c, active ? 3f : 2f) { DashStyle = DashStyle.Dash })
            {
                g.DrawRectangle(pen, bounds);
            }

            using (Font f = new Font(Font.FontFamily, 12f, FontStyle.Bold))
            using (SolidBrush b = new SolidBrush(c))
            {
                g.DrawString((slot + 1).ToString(CultureInfo.InvariantCulture), f, b, bounds.X + 4, bounds.Y + 2);
            }

            Rectangle[] handles = GetDivideHandlesDisplay(slot);
            if (handles == null)
                return;
            using (SolidBrush fill = new SolidBrush(Color.White))
            using (Pen pen = new Pen(c, 1f))
            {
                foreach (Rectangle h in handles)
                {
                    g.FillRectangle(fill, h);
                    g.DrawRectangle(pen, h);
                }
            }
        }

        /// <summary>
        /// Turns each handle centre into a SEL_HANDLE_SIZE square centred on the rounded point.
        /// Returns null for an empty slot. The array order is the order of the centres.
        /// </summary>
        private Rectangle[] GetDivideHandlesDisplay(int slot)
        {
            if (!DivideSlotHasValue(slot))
                return null;

            PointF[] centers = GetDivideHandleCenters(slot);
            if (centers == null)
                return null;

            int hs = SEL_HANDLE_SIZE;
            int half = hs / 2;
            Rectangle[] display = new Rectangle[centers.Length];
            for (int i = 0; i < centers.Length; i++)
            {
                display[i] = new Rectangle(
                    (int)Math.Round(centers[i].X) - half,
                    (int)Math.Round(centers[i].Y) - half,
                    hs,
                    hs);
            }
            return display;
        }

        /// <summary>
        /// The order is fixed, and ApplyDivideResize and CursorForHandle use these positions as
        /// handle indexes: 0 top-left, 1 top-middle, 2 top-right, 3 middle-left, 4 middle-right, 5
        /// bottom-left, 6 bottom-middle, 7 bottom-right.
        /// </summary>
        private PointF[] GetDivideHandleCenters(int slot)
        {
            DivideCropRect r = _divideRects[slot];
            Rectangle bounds = ImageRectToDisplayRect(r.Bounds);

            float left = bounds.Left;
            float top = bounds.Top;
            float right = bounds.Right;
            float bottom = bounds.Bottom;
            float mx = (left + right) * 0.5f;
            float my = (top + bottom) * 0.5f;

            return new[]
            {
                new PointF(left, top),
                new PointF(mx, top),
                new PointF(right, top),
                new PointF(left, my),
                new PointF(right, my),
                new PointF(left, bottom),
                new PointF(mx, bottom),
                new PointF(right, bottom)
            };
        }

        /// <summary>
        /// Returns a handle index from 0 to 7, or -1 if no handle is hit. Each handle's hit area is
        /// grown by 3 pixels on every side. A hit also makes that slot active, so
        /// TryBeginDivideDrag can read _divideActiveSlot right after this call.
        /// </summary>
        private int HitTestDivideHandle(Point displayPt)
        {
            // Handles on the active rectangle first (matches resize drag start).
            for (int pass = 0; pass < 2; pass++)
            {
                for (int slot = _dividePairStart; slot < _dividePairStart + 2 && slot < 4; slot++)
                {
                    if (!_divideRects[slot].HasValue)
                        continue;
                    if (pass == 0 && slot != _divideActiveSlot)
                        continue;
                    if (pass == 1 && slot == _divideActiveSlot)
                        continue;

                    Rectangle[] handles = GetDivideHandlesDisplay(slot);
                    if (handles == null)
                        continue;
                    for (int i = 0; i < handles.Length; i++)
                    {
                        Rectangle r = handles[i];
                        r.Inflate(3, 3);
                        if (r.Contains(displayPt))
                        {
                            _divideActiveSlot = slot;
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the slot whose on-screen bounds contain the point, or -1. Nothing is hit while
        /// overlays are hidden.
        /// </summary>
        private int HitTestDivideSlot(Point displayPt)
        {
            if (!_divideMode || !_divideOverlaysVisible)
                return -1;

            // Prefer the active rectangle when overlapping.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int slot = _dividePairStart; slot < _dividePairStart + 2 && slot < 4; slot++)
                {
                    if (!_divideRects[slot].HasValue)
                        continue;
                    if (pass == 0 && slot != _divideActiveSlot)
                        continue;
                    if (pass == 1 && slot == _divideActiveSlot)
                        continue;

                    if (IsPointInDivideRect(displayPt, slot))
                        return slot;
                }
            }
            return -1;
        }

        private bool IsPointInDivideRect(Point displayPt, int slot)
        {
            Rectangle display = ImageRectToDisplayRect(_divideRects[slot].Bounds);
            return display.Contains(displayPt);
        }

        /// <summary>
        /// A handle hit starts a resize and a body hit starts a move. _divideDragStart and
        /// _divideDragOrigin keep the rectangle and the point as they were at the press. Each mouse
        /// move recomputes the rectangle from these plus the total offset, so rounding does not
        /// build up. A body hit also makes the slot the draw slot.
        /// </summary>
        private bool TryBeginDivideDrag(Point displayPt)
        {
            if (!_divideMode || !_divideOverlaysVisible || originalImage == null)
                return false;
            if (_mainEditTool != MainEditTool.None)
                return false;

            int handle = HitTestDivideHandle(displayPt);
            if (handle >= 0)
            {
                _divideResizeHandle = handle;
                _divideMoving = false;
                _divideDragOrigin = displayPt;
                _divideDragStart = _divideRects[_divideActiveSlot];
                pbMain.Cursor = CursorForHandle(handle);
                return true;
            }

            int hit = HitTestDivideSlot(displayPt);
            if (hit < 0)
                return false;

            _divideActiveSlot = hit;
            _divideDrawSlot = hit;
            _divideMoving = true;
            _divideResizeHandle = -1;
            _divideDragOrigin = displayPt;
            _divideDragStart = _divideRects[hit];
            pbMain.Cursor = Cursors.SizeAll;
            pbMain.Invalidate();
            return true;
        }

        /// <summary>
        /// Starts drawing a new rectangle into _divideDrawSlot, but only if a draw slot is chosen.
        /// Presses on a visible rectangle or handle return false so they can start a drag instead.
        /// The start point is clamped to the rendered image.
        /// </summary>
        private bool TryBeginDivideDraw(Point displayPt)
        {
            if (!_divideMode || _divideDrawSlot < 0 || originalImage == null)
                return false;
            if (_mainEditTool != MainEditTool.None)
                return false;
            if (_divideOverlaysVisible)
            {
                if (HitTestDivideHandle(displayPt) >= 0)
                    return false;
                if (HitTestDivideSlot(displayPt) >= 0)
                    return false;
            }

            _divideDrawDragging = true;
            _divideDrawStart = ClampToRenderedImage(displayPt);
            _divideDrawCur = _divideDrawStart;
            _divideActiveSlot = _divideDrawSlot;
            pbMain.Cursor = Cursors.Cross;
            pbMain.Invalidate();
            return true;
        }

        private bool TryHandleDivideDrawMove(MouseEventArgs e)
        {
            if (!_divideDrawDragging)
                return false;
            _divideDrawCur = ClampToRenderedImage(e.Location);
            pbMain.Invalidate();
            return true;
        }

        /// <summary>
        /// Keeps the drawn rectangle only if it is over 8 display pixels and over 4 image pixels on
        /// each side. Smaller drags are dropped, but the method still returns true because the
        /// mouse-up belonged to the draw. A kept rectangle replaces the slot, shows the overlays
        /// and is saved to the registry at once.
        /// </summary>
        private bool FinishDivideDraw()
        {
            if (!_divideDrawDragging || _divideDrawSlot < 0)
                return false;

            _divideDrawDragging = false;
            Rectangle sel = GetNormDisplayRect(_divideDrawStart, _divideDrawCur);
            if (sel.Width > 8 && sel.Height > 8)
            {
                Rectangle img = DisplayRectToImageRect(sel);
                if (img.Width > 4 && img.Height > 4)
                {
                    _divideRects[_divideDrawSlot] = new DivideCropRect
                    {
                        HasValue = true,
                        X = img.X,
                        Y = img.Y,
                        W = img.Width,
                        H = img.Height,
                        Angle = 0f
                    };
                    _divideOverlaysVisible = true;
                    _divideActiveSlot = _divideDrawSlot;
                    SaveDivideRectsToRegistry();
                }
            }
            pbMain.Cursor = Cursors.Cross;
            RefreshMenuEnabledState();
            pbMain.Invalidate();
            return true;
        }

        /// <summary>
        /// An active draw takes precedence. Moves and resizes need overlays shown and the left
        /// button held. For a move, both points are mapped to image space before subtracting: if
        /// the press maps to (100, 100) and the cursor maps to (130, 90), the rectangle moves by
        /// +30, -10 from its start.
        /// </summary>
        private bool TryHandleDivideMouseMove(MouseEventArgs e)
        {
            if (!_divideMode)
                return false;

            if (TryHandleDivideDrawMove(e))
                return true;

            if (!_divideOverlaysVisible)
                return false;

            if ((e.Button & MouseButtons.Left) == 0)
                return false;

            if (_divideResizeHandle >= 0 && _divideActiveSlot >= 0)
            {
                ApplyDivideResize(e.Location);
                return true;
            }

            if (_divideMoving && _divideActiveSlot >= 0)
            {
                Point cur = MainDisplayToImage(e.Location);
                Point start = MainDisplayToImage(_divideDragOrigin);
                int dx = cur.X - start.X;
                int dy = cur.Y - start.Y;
                DivideCropRect r = _divideDragStart;
                r.X += dx;
                r.Y += dy;
                r.Angle = 0f;
                ClampDivideRectToImage(ref r);
                _divideRects[_divideActiveSlot] = r;
                pbMain.Invalidate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ends a move or resize and saves all slots to the registry. Returns false when neither
        /// was in progress, so other handlers can treat the mouse-up.
        /// </summary>
        private bool FinishDivideDrag()
        {
            if (!_divideMoving && _divideResizeHandle < 0)
                return false;
            _divideMoving = false;
            _divideResizeHandle = -1;
            SaveDivideRectsToRegistry();
            RefreshMenuEnabledState();
            UpdatePbMainZoomCursor();
            return true;
        }

        /// <summary>
        /// Picks the cursor in this order: crosshair while drawing, then a resize cursor over a
        /// handle, then the move cursor over a rectangle. When a draw slot is chosen, any other
        /// point shows the crosshair. Otherwise the method returns false and another handler picks
        /// the cursor.
        /// </summary>
        private bool UpdateDivideHoverCursor(Point displayPt)
        {
            if (!_divideMode)
                return false;

            if (_divideDrawDragging)
            {
                pbMain.Cursor = Cursors.Cross;
                return true;
            }

            if (_divideDrawSlot >= 0)
            {
                if (_divideOverlaysVisible)
                {
                    int hit = HitTestDivideHandle(displayPt);
                    if (hit >= 0)
                    {
                        pbMain.Cursor = CursorForHandle(hit);
                        return true;
                    }
                    if (HitTestDivideSlot(displayPt) >= 0)
                    {
                        pbMain.Cursor = Cursors.SizeAll;
                        return true;
                    }
                }
                pbMain.Cursor = Cursors.Cross;
                return true;
            }

            if (!_divideOverlaysVisible)
                return false;
            int h = HitTestDivideHandle(displayPt);
            if (h >= 0)
            {
                pbMain.Cursor = CursorForHandle(h);
                return true;
            }
            if (HitTestDivideSlot(displayPt) >= 0)
            {
                pbMain.Cursor = Cursors.SizeAll;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves only the edges that belong to the dragged handle, working in display coordinates
        /// from the starting rectangle. If an edge is dragged past the opposite one, the size is
        /// held at 8 display pixels with the opposite edge fixed. For handle 3 (left) dragged past
        /// the right edge, left becomes right - 8.
        /// </summary>
        private void ApplyDivideResize(Point displayPt)
        {
            if (_divideActiveSlot < 0)
                return;

            Rectangle startDisplay = ImageRectToDisplayRect(_divideDragStart.Bounds);
            int left = startDisplay.Left;
            int top = startDisplay.Top;
            int right = startDisplay.Right;
            int bottom = startDisplay.Bottom;

            int deltaX = displayPt.X - _divideDragOrigin.X;
            int deltaY = displayPt.Y - _divideDragOrigin.Y;
            switch (_divideResizeHandle)
            {
                case 0:
                    left += deltaX;
                    top += deltaY;
                    break;
                case 1:
                    top += deltaY;
                    break;
                case 2:
                    right += deltaX;
                    top += deltaY;
                    break;
                case 3:
                    left += deltaX;
                    break;
                case 4:
                    right += deltaX;
                    break;
                case 5:
                    left += deltaX;
                    bottom += deltaY;
                    break;
                case 6:
                    bottom += deltaY;
                    break;
                case 7:
                    right += deltaX;
                    bottom += deltaY;
                    break;
            }

            if (right - left < 8)
            {
                if (_divideResizeHandle == 0 || _divideResizeHandle == 3 || _divideResizeHandle == 5)
                    left = right - 8;
                else
                    right = left + 8;
            }
            if (bottom - top < 8)
            {
                if (_divideResizeHandle == 0 || _divideResizeHandle == 1 || _divideResizeHandle == 2)
                    top = bottom - 8;
                else
                    bottom = top + 8;
            }

            Rectangle candidateDisplay = Rectangle.FromLTRB(left, top, right, bottom);
            Rectangle candidateImage = DisplayRectToImageRect(candidateDisplay);
            // At low zoom, 8 display pixels can be fewer than 8 image pixels. Such a result is
            // dropped and the rectangle keeps its last valid size.
            if (candidateImage.Width < 8 || candidateImage.Height < 8)
                return;

            DivideCropRect r = _divideDragStart;
            r.X = candidateImage.X;
            r.Y = candidateImage.Y;
            r.W = candidateImage.Width;
            r.H = candidateImage.Height;
            r.Angle = 0f;
            ClampDivideRectToImage(ref r);
            _divideRects[_divideActiveSlot] = r;
            pbMain.Invalidate();
        }

        /// <summary>
        /// Limits size to between 8 pixels and the image size. The position may leave up to half
        /// the rectangle outside each edge. With an image 1000 wide and W = 400, X is kept within
        /// -200 to 800.
        /// </summary>
        private void ClampDivideRectToImage(ref DivideCropRect r)
        {
            if (originalImage == null)
                return;

            int imgW = originalImage.Width;
            int imgH = originalImage.Height;
            if (r.W < 8)
                r.W = 8;
            if (r.H < 8)
                r.H = 8;
            if (r.W > imgW)
                r.W = imgW;
            if (r.H > imgH)
                r.H = imgH;
            if (r.X < -r.W / 2)
                r.X = -r.W / 2;
            if (r.Y < -r.H / 2)
                r.Y = -r.H / 2;
            if (r.X > imgW - r.W / 2)
                r.X = imgW - r.W / 2;
            if (r.Y > imgH - r.H / 2)
                r.Y = imgH - r.H / 2;
        }

        /// <summary>
        /// Creates the two 1° rotate buttons once, using btnDivideRotLeft as the marker that they
        /// exist. The buttons are added to mainEditToolPanel and re-centred whenever the panel
        /// resizes. Does nothing if the panel is missing.
        /// </summary>
        private void EnsureDivideRotateButtons()
        {
            if (mainEditToolPanel == null)
                return;
            if (btnDivideRotLeft != null)
                return;

            btnDivideRotLeft = CreateDivideRotateButton(
                "btnDivideRotLeft",
                "Rotate selection left 1°",
                "Rotate the selected rectangle content 1° counter-clockwise. / Xoay nội dung khung đang chọn 1° ngược chiều kim đồng hồ.");
            btnDivideRotLeft.Click += (s, e) => ApplyActiveDivideRectContentTransform(SelRectTransform.Rotate1CCW);

            btnDivideRotRight = CreateDivideRotateButton(
                "btnDivideRotRight",
                "Rotate selection right 1°",
                "Rotate the selected rectangle content 1° clockwise. / Xoay nội dung khung đang chọn 1° theo chiều kim đồng hồ.");
            btnDivideRotRight.Click += (s, e) => ApplyActiveDivideRectContentTransform(SelRectTransform.Rotate1CW);

            mainEditToolPanel.Controls.Add(btnDivideRotLeft);
            mainEditToolPanel.Controls.Add(btnDivideRotRight);
            mainEditToolPanel.Resize += (s, e) => LayoutDivideRotateButtons();
            UpdateDivideRotateButtons();
        }

        /// <summary>
        /// Buttons start hidden and out of the tab order. While the pointer is over a button, its
        /// tip is shown in the status strip and _statusShowingMenuTip is set. Leaving the button
        /// clears the flag and restores the normal suggestion.
        /// </summary>
        private Button CreateDivideRotateButton(string name, string text, string statusTip)
        {
            Button btn = new Button
            {
                Name = name,
                Text = text,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Height = 26,
                MinimumSize = new Size(0, 26),
                UseVisualStyleBackColor = true,
                Visible = false,
                TabStop = false
            };
            if (toolTip1 != null)
                toolTip1.SetToolTip(btn, statusTip);
            btn.MouseEnter += (s, e) =>
            {
                _statusShowingMenuTip = true;
                if (tssMenuOrSuggestion != null)
                    tssMenuOrSuggestion.Text = statusTip;
            };
            btn.MouseLeave += (s, e) =>
            {
                _statusShowingMenuTip = false;
                RefreshStatusSuggestion();
            };
            return btn;
        }

        /// <summary>
        /// The buttons exist before their visibility is set. They are shown only in divide mode
        /// with overlays visible and at least one filled slot in the current pair. They are laid
        /// out and brought to the front so no other control covers them.
        /// </summary>
        private void UpdateDivideRotateButtons()
        {
            EnsureDivideRotateButtons();
            bool show = _divideMode && _divideOverlaysVisible &&
                (DivideSlotHasValue(_dividePairStart) || DivideSlotHasValue(_dividePairStart + 1));
            if (btnDivideRotLeft != null)
                btnDivideRotLeft.Visible = show;
            if (btnDivideRotRight != null)
                btnDivideRotRight.Visible = show;
            if (show)
            {
                LayoutDivideRotateButtons();
                btnDivideRotLeft.BringToFront();
                btnDivideRotRight.BringToFront();
            }
        }

        /// <summary>
        /// Centres both buttons in the panel with a 12-pixel gap and margins of at least 4 on the
        /// left and 2 on top. With a 300-wide panel and buttons 100 and 110 wide: totalW = 222,
        /// startX = 39, and the right button is placed at X = 151.
        /// </summary>
        private void LayoutDivideRotateButtons()
        {
            if (mainEditToolPanel == null || btnDivideRotLeft == null || btnDivideRotRight == null)
                return;
            if (!btnDivideRotLeft.Visible)
                return;

            int totalW = btnDivideRotLeft.Width + 12 + btnDivideRotRight.Width;
            int startX = Math.Max(4, (mainEditToolPanel.ClientSize.Width - totalW) / 2);
            int y = Math.Max(2, (mainEditToolPanel.ClientSize.Height - btnDivideRotLeft.Height) / 2);
            btnDivideRotLeft.Location = new Point(startX, y);
            btnDivideRotRight.Location = new Point(startX + btnDivideRotLeft.Width + 12, y);
        }

        /// <summary>
        /// If the active slot is empty, the first filled slot of the pair becomes active, and the
        /// method stops if neither is filled. The pixels inside the clamped rectangle bounds are
        /// transformed, and the rectangle itself is left unchanged here.
        /// </summary>
        private void ApplyActiveDivideRectContentTransform(SelRectTransform t)
        {
            if (!_divideMode || originalImage == null)
                return;
            if (!DivideSlotHasValue(_divideActiveSlot))
            {
                if (DivideSlotHasValue(_dividePairStart))
                    _divideActiveSlot = _dividePairStart;
                else if (DivideSlotHasValue(_dividePairStart + 1))
                    _divideActiveSlot = _dividePairStart + 1;
                else
                    return;
            }

            DivideCropRect r = _divideRects[_divideActiveSlot];
            Rectangle src = ClampImageRect(r.Bounds, originalImage.Size);
            ApplyImageRectTransform(src, t, true);
            SetStatusTip(
                "Rotated content inside rectangle " + (_divideActiveSlot + 1).ToString(CultureInfo.InvariantCulture) + "." +
                " / Đã xoay nội dung trong khung " + (_divideActiveSlot + 1).ToString(CultureInfo.InvariantCulture) + ".");
        }

        /// <summary>
        /// Adds five rotation entries, all routed through ApplyActiveDivideRectContentTransform so
        /// they act on the same slot the buttons use.
        /// </summary>
        private void AppendDivideRectMenuItems(ToolStripItemCollection items)
        {
            var miRot1CW = new ToolStripMenuItem("Rotate selection right 1°");
            miRot1CW.Click += (s, e) => ApplyActiveDivideRectContentTransform(SelRectTransform.Rotate1CW);
            items.Add(miRot1CW);

            var miRot1CCW = new ToolStripMenuItem("Rotate selection left 1°");
            miRot1CCW.Click += (s, e) => ApplyActiveDivideRectContentTransform(SelRectTransform.Rotate1CCW);
            items.Add(miRot1CCW);

            var miRot90CW = new ToolStripMenuItem("Rotate selection right 90°");
            miRot90CW.Click += (s, e) => ApplyActiveDivideRectContentTransform(SelRectTransform.Rotate90CW);
            items.Add(miRot90CW);

            var miRot90CCW = new ToolStripMenuItem("Rotate selection left 90°");
            miRot90CCW.Click += (s, e) => ApplyActiveDivideRectContentTransform(SelRectTransform.Rotate90CCW);
            items.Add(miRot90CCW);

            var miRot180 = new ToolStripMenuItem("Rotate selection 180°");
            miRot180.Click += (s, e) => ApplyActiveDivideRectContentTransform(SelRectTransform.Rotate180);
            items.Add(miRot180);
        }

        /// <summary>
        /// Any previous menu held in _pageContextMenu is disposed and replaced, so only one is held
        /// at a time and Dispose can release it.
        /// </summary>
        private void ShowDivideRectContextMenu(Point clickPt)
        {
            var cms = new ContextMenuStrip();
            AppendDivideRectMenuItems(cms.Items);
            AttachContextMenuStatusTips(cms, false);
            _pageContextMenu?.Dispose();
            _pageContextMenu = cms;
            cms.Show(pbMain, clickPt);
        }

        /// <summary>
        /// On disposing, releases the designer components and the last context menu before the base
        /// form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                _pageContextMenu?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
