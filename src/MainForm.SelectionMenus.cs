/*
 * Handles the actions on a rectangular selection and on a placed insert image in the main page
 * view. Context menus built here send clicks to copy, cut, erase, export, crop, rotate and flip,
 * and to preset size and position actions whose values come from stored width/height pairs.
 * selRect is kept in display coordinates, so each method converts it to originalImage pixels
 * before touching the bitmap, and the preset setters convert image values back to display. Erase
 * and crop capture an undo point before changing pixels and mark the document dirty afterwards.
 * Pasting from the clipboard turns the image into a placed insert image and switches the tool to
 * InsertImage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace drasaTro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Copies the selected area of the page to the clipboard as an image and leaves the page
        /// pixels untouched.
        /// </summary>
        private void CopySelRectToClipboard()
        {
            // A null crop covers every case where no usable area can be taken from the selection,
            // so nothing is put on the clipboard.
            Bitmap crop = GetSelRectImageCrop();
            if (crop == null)
            {
                SetStatusTip("No valid selection to copy. / Không có khung chọn hợp lệ để sao chép.");
                return;
            }

            try
            {
                Clipboard.SetImage(crop);
                // Copy clears the selection itself. Cut relies on FillSelRectWithBackground to
                // clear it. The tip is set afterwards, because clearing refreshes the status line.
                ClearSelection();
                SetStatusTip("Selection copied to clipboard. On a page at 100% zoom, right-click → Paste image from clipboard. / Đã sao chép khung chọn. Ở trang zoom 100%, chuột phải → Dán ảnh từ clipboard.");
            }
            catch (Exception ex)
            {
                // A clipboard failure only shows a warning and the selection stays as it was. The
                // finally block still disposes the crop.
                MessageBox.Show("Copy to clipboard failed:\n" + ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                crop.Dispose();
            }
        }

        /// <summary>
        /// Copies the selected area to the clipboard and then paints it over with the background
        /// colour.
        /// </summary>
        private void CutSelRectToClipboard()
        {
            Bitmap crop = GetSelRectImageCrop();
            if (crop == null)
            {
                SetStatusTip("No valid selection to cut. / Không có khung chọn hợp lệ để cắt.");
                return;
            }

            try
            {
                // The clipboard write comes first. If it throws, control jumps to the catch before
                // FillSelRectWithBackground runs, so the page is never erased without its copy on
                // the clipboard.
                Clipboard.SetImage(crop);
                FillSelRectWithBackground();
                SetStatusTip("Selection cut to clipboard (area erased). Paste at 100% zoom via right-click. / Đã cắt khung chọn vào clipboard (vùng đã xóa). Zoom 100% → chuột phải → Dán.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cut to clipboard failed:\n" + ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                crop.Dispose();
            }
        }

        /// <summary>
        /// Paints the selected part of originalImage with _mainBgColor, saves the page to the
        /// working file, marks the document dirty and drops the selection. It is used by Cut and by
        /// the Erase menu item.
        /// </summary>
        private void FillSelRectWithBackground()
        {
            if (originalImage == null || selRect == Rectangle.Empty)
            {
                return;
            }

            // Both corners of the display-space selection go through TranslateZoomMousePosition,
            // and the results are used as pixel positions in originalImage.
            Point topLeft = TranslateZoomMousePosition(new Point(selRect.Left, selRect.Top));
            Point bottomRight = TranslateZoomMousePosition(new Point(selRect.Right, selRect.Bottom));
            // Only the top-left is clamped to 0. The right and bottom are limited by the width and
            // height calculations that follow.
            int cropX = Math.Max(0, topLeft.X);
            int cropY = Math.Max(0, topLeft.Y);
            // The width runs from the clamped left edge and is cut back at the image's right edge.
            // On a 1000 px wide image, corners at x 950 and 1100 give min(1000 - 950, 150) = 50.
            int width = Math.Min(originalImage.Width - cropX, bottomRight.X - cropX);
            int height = Math.Min(originalImage.Height - cropY, bottomRight.Y - cropY);
            // A selection that lies fully outside the image comes out with a width or height of 0
            // or less. The method then returns before the undo point, leaving the image, the dirty
            // flag and the selection unchanged.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // The undo point is taken before the fill, so undo brings back the pixels that were
            // there before.
            CaptureUndoPoint();
            using (Graphics g = Graphics.FromImage(originalImage))
            using (SolidBrush fill = new SolidBrush(_mainBgColor))
            {
                g.FillRectangle(fill, new Rectangle(cropX, cropY, width, height));
            }

            // The image is assigned again and invalidated so the picture box repaints the modified
            // bitmap.
            pbMain.Image = originalImage;
            pbMain.Invalidate();
            try
            {
                // A failed write to the working file is ignored. The in-memory edit and the dirty
                // flag still go ahead.
                FlushCurrentPageToWorkingFile();
            }
            catch
            {
            }

            MarkDocumentDirty();
            ClearSelection();
        }

        /// <summary>
        /// Clipboard calls can throw when another process holds the clipboard. Any exception here
        /// counts as "no image", so the paste menu is simply not shown.
        /// </summary>
        private static bool ClipboardHasImage()
        {
            try
            {
                return Clipboard.ContainsImage();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows a one-item paste menu at clientPt. It only opens when a page is loaded and the
        /// clipboard reports an image.
        /// </summary>
        private void ShowPasteImageContextMenu(Point clientPt)
        {
            if (originalImage == null || !ClipboardHasImage())
            {
                return;
            }

            ContextMenuStrip menu = new ContextMenuStrip();
            AppendPasteCanvasMenuItems(menu.Items, clientPt);
            AttachContextMenuStatusTips(menu, true);
            menu.Show(pbMain, clientPt);
        }

        private void AppendPasteCanvasMenuItems(ToolStripItemCollection items, Point displayPt)
        {
            // The Ctrl+V shortcut on this item is only shown as a hint. The menu belongs to this
            // one right-click and is not the form's menu bar.
            ToolStripMenuItem miPaste = new ToolStripMenuItem("Paste image from clipboard")
            {
                Name = "miEditPasteImage",
                ShortcutKeys = Keys.Control | Keys.V,
                ShowShortcutKeys = true,
                Image = UiResources.BuildSymbolIcon("⎙")
            };
            // The point is fixed when the menu is built, so the paste lands where the right-click
            // happened and not where the menu item was clicked.
            Point pasteAt = displayPt;
            miPaste.Click += (_, __) => BeginPasteImageFromClipboard(pasteAt);
            items.Add(miPaste);
        }

        /// <summary>
        /// Where Ctrl+V pastes, in pbMain client coordinates: the mouse pointer when it is over the
        /// visible part of the page, otherwise near the top-left of that visible part.
        /// </summary>
        private Point GetDefaultPasteDisplayPoint()
        {
            // The scroll panel's client area is mapped into pbMain client coordinates and clipped
            // to pbMain, which gives the part of the page that is actually on screen.
            Rectangle visible = Rectangle.Intersect(pbMain.ClientRectangle,
                pbMain.RectangleToClient(mainImageScrollPanel.RectangleToScreen(mainImageScrollPanel.ClientRectangle)));
            Point mouse = pbMain.PointToClient(Cursor.Position);
            if (visible.Contains(mouse))
            {
                return mouse;
            }

            // When the pointer is outside that area, the paste goes 10 px inside its top-left
            // corner. If the two areas do not overlap, Intersect gives an empty rectangle and the
            // point becomes (10, 10).
            return new Point(visible.X + 10, visible.Y + 10);
        }

        /// <summary>
        /// Turns the clipboard image into a placed, movable insert image at displayPt and switches
        /// the editor to the InsertImage tool. Nothing is drawn into the page here.
        /// </summary>
        private void BeginPasteImageFromClipboard(Point displayPt)
        {
            if (originalImage == null)
            {
                return;
            }

            Image clip = null;
            try
            {
                // Any clipboard exception leaves clip null, which is reported as "Clipboard has no
                // image".
                clip = Clipboard.GetImage();
            }
            catch
            {
            }

            if (clip == null)
            {
                SetStatusTip("Clipboard has no image. / Clipboard không có ảnh.");
                return;
            }

            try
            {
                // The Bitmap built from clip lives only for the AssignInsertImageBitmaps call and
                // is disposed when the using block ends. clip itself is disposed in the finally
                // block.
                using (Bitmap raw = new Bitmap(clip))
                {
                    AssignInsertImageBitmaps(raw, null);
                }
                _mainInsertFolderSlot = 0;

                // Size starts from ResolveInsertStartSize with the new insert bitmap's own
                // dimensions.
                Size baseSz = ResolveInsertStartSize(_mainInsertImageSourcePath,
                    _mainInsertImageBitmap.Width, _mainInsertImageBitmap.Height);
                int insW = baseSz.Width;
                int insH = baseSz.Height;
                Point imgPt = MainDisplayToImage(displayPt);
                // The click point in image pixels is clamped so the insert fits inside the page
                // where it can. Example: an 800 px wide page and a 300 px insert clicked at x 650
                // give min(650, 500) = 500. An insert wider than the page gives Math.Max(0,
                // negative), so left = 0.
                int left = Math.Max(0, Math.Min(imgPt.X, Math.Max(0, originalImage.Width - insW)));
                int top = Math.Max(0, Math.Min(imgPt.Y, Math.Max(0, originalImage.Height - insH)));
                // The insert rectangle is stored in image pixels, unlike selRect, which is in
                // display coordinates.
                _mainInsertImageRect = new Rectangle(left, top, insW, insH);
                _mainInsertImagePlaced = true;
                _mainInsertImageDragging = false;
                _mainInsertImageDragMode = MainInsertImageDragMode.None;
                // Any selection is cleared and text entry is cancelled, so only the pasted image
                // remains active under the InsertImage tool.
                ClearSelection();
                _mainEditTool = MainEditTool.InsertImage;
                CancelMainTextEntry();
                RefreshMainToolHighlights();
                UpdateTssRectSizeDisplay();
                pbMain.Cursor = Cursors.SizeAll;
                RefreshMenuEnabledState();
                pbMain.Invalidate();
                SetStatusTip("Pasted: move/resize as needed. Ctrl+Enter commits. Esc cancels. Make transparent (*) if needed. / Đã dán: kéo/đổi kích thước nếu cần. Ctrl+Enter xác nhận. Esc hủy. Make transparent (*) nếu cần.");
            }
            finally
            {
                clip.Dispose();
            }
        }

        /// <summary>
        /// Builds the selection context menu and keeps it in _pageContextMenu. The previous menu is
        /// disposed first, so only the latest one is held.
        /// </summary>
        private void ShowSelRectContextMenu(Point clickPt)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            AppendSelRectMenuItems(menu.Items);
            AttachContextMenuStatusTips(menu, false);
            _pageContextMenu?.Dispose();
            _pageContextMenu = menu;

            menu.Show(pbMain, clickPt);
        }

        /// <summary>
        /// Fills items with the selection actions: erase, export, crop, cut, copy, five rotations
        /// and two flips. Preset and save-info entries are added only when the selection has image
        /// bounds.
        /// </summary>
        private void AppendSelRectMenuItems(ToolStripItemCollection items)
        {
            ToolStripMenuItem miFill = new ToolStripMenuItem("Erase selection with background color (Del)");
            miFill.Image = drasaTro.Properties.Resources.eraser_24;
            miFill.Click += (_, __) => FillSelRectWithBackground();
            items.Add(miFill);

            ToolStripMenuItem miExport = new ToolStripMenuItem("Export this selection to a file...");
            miExport.Click += (_, __) => ExportSelRectToFile();
            items.Add(miExport);

            ToolStripMenuItem miCrop = new ToolStripMenuItem("Crop page to this selection");
            miCrop.Click += (_, __) => ApplyCropFromUi();
            items.Add(miCrop);
            items.Add(new ToolStripSeparator());

            ToolStripMenuItem miCutSel = new ToolStripMenuItem("Cut selection to clipboard")
            {
                ShortcutKeys = Keys.Control | Keys.X,
                ShowShortcutKeys = true,
                Image = UiResources.BuildSymbolIcon("✂")
            };
            miCutSel.Click += (_, __) => CutSelRectToClipboard();
            items.Add(miCutSel);

            ToolStripMenuItem miCopySel = new ToolStripMenuItem("Copy selection to clipboard")
            {
                ShortcutKeys = Keys.Control | Keys.C,
                ShowShortcutKeys = true,
                Image = UiResources.BuildSymbolIcon("⎘")
            };
            miCopySel.Click += (_, __) => CopySelRectToClipboard();
            items.Add(miCopySel);
            items.Add(new ToolStripSeparator());

            ToolStripMenuItem miRot1CW = new ToolStripMenuItem("Rotate right 1°");
            miRot1CW.Image = UiResources.BuildSymbolIcon("↻");
            // Every rotation and flip goes through ApplySelRectTransform with a different
            // SelRectTransform value.
            miRot1CW.Click += (_, __) => ApplySelRectTransform(SelRectTransform.Rotate1CW);
            items.Add(miRot1CW);

            ToolStripMenuItem miRot1CCW = new ToolStripMenuItem("Rotate left 1°");
            miRot1CCW.Image = UiResources.BuildSymbolIcon("↺");
            miRot1CCW.Click += (_, __) => ApplySelRectTransform(SelRectTransform.Rotate1CCW);
            items.Add(miRot1CCW);

            ToolStripMenuItem miRot90CW = new ToolStripMenuItem("Rotate right 90°");
            miRot90CW.Click += (_, __) => ApplySelRectTransform(SelRectTransform.Rotate90CW);
            items.Add(miRot90CW);

            ToolStripMenuItem miRot90CCW = new ToolStripMenuItem("Rotate left 90°");
            miRot90CCW.Click += (_, __) => ApplySelRectTransform(SelRectTransform.Rotate90CCW);
            items.Add(miRot90CCW);

            ToolStripMenuItem miRot180 = new ToolStripMenuItem("Rotate 180°");
            miRot180.Click += (_, __) => ApplySelRectTransform(SelRectTransform.Rotate180);
            items.Add(miRot180);

            ToolStripMenuItem miFlipH = new ToolStripMenuItem("Flip horizontal");
            miFlipH.Image = UiResources.BuildSymbolIcon("↔");
            miFlipH.Click += (_, __) => ApplySelRectTransform(SelRectTransform.FlipH);
            items.Add(miFlipH);

            ToolStripMenuItem miFlipV = new ToolStripMenuItem("Flip vertical");
            miFlipV.Image = UiResources.BuildSymbolIcon("↕");
            miFlipV.Click += (_, __) => ApplySelRectTransform(SelRectTransform.FlipV);
            items.Add(miFlipV);

            int top, left, w, h;
            // When this returns false, the preset and save-info entries are left out, so the menu
            // holds only the actions above.
            if (TryGetSelRectImageBounds(out top, out left, out w, out h))
            {
                // Passing false makes the stored presets resize or move the selection rather than
                // an insert image.
                AppendSavedWhSetMenuItems(items, false);
                AppendSavedTlSetMenuItems(items, false);
                items.Add(new ToolStripSeparator());

                // The bounds are copied when the menu is built. Both the labels and the values
                // saved on click show the selection as it was when the menu opened.
                int capT = top;
                int capL = left;
                int w0 = w;
                int h0 = h;

                ToolStripMenuItem miSaveWh = new ToolStripMenuItem(
                    string.Format("Save info: width {0}, height {1}", w0, h0));
                miSaveWh.Click += (_, __) =>
                {
                    SaveWhCombo(w0, h0);
                    SetStatusTip(string.Format(
                        "Saved size W:{0} H:{1} for insert-image presets. / Đã lưu W:{2} H:{3} dùng khi chèn ảnh.",
                        w0, h0, w0, h0));
                };
                items.Add(miSaveWh);

                ToolStripMenuItem miSaveTl = new ToolStripMenuItem(
                    string.Format("Save info: top {0}, left {1}", capT, capL));
                miSaveTl.Click += (_, __) =>
                {
                    SaveTlCombo(capT, capL);
                    SetStatusTip(string.Format(
                        "Saved position T:{0} L:{1}. / Đã lưu vị trí T:{2} L:{3}.", capT, capL, capT, capL));
                };
                items.Add(miSaveTl);
            }
        }

        /// <summary>
        /// Writes the selected area to a PNG or JPEG file chosen in a save dialog. Cancelling the
        /// dialog or having no valid selection does nothing.
        /// </summary>
        private void ExportSelRectToFile()
        {
            Bitmap crop = GetSelRectImageCrop();
            if (crop == null)
            {
                return;
            }

            // The crop is disposed by this using block on every path, including the early return
            // when the dialog is cancelled.
            using (crop)
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = "Export selection";
                dlg.Filter = "PNG Image|*.png|JPEG Image|*.jpg";
                dlg.FilterIndex = 1;
                dlg.FileName = "export";
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // FilterIndex is 1-based. Index 2 picks JPEG and any other value picks PNG, so the
                // saved format follows the selected filter and not the extension typed in the file
                // name.
                ImageFormat fmt = dlg.FilterIndex == 2 ? ImageFormat.Jpeg : ImageFormat.Png;
                try
                {
                    crop.Save(dlg.FileName, fmt);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Export failed:\n" + ex.Message, Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Crop command from the menu. It reports a missing selection in the status line before
        /// handing off to CommitCropSelection.
        /// </summary>
        private void ApplyCropFromUi()
        {
            if (selRect == Rectangle.Empty)
            {
                SetStatusTip("Draw a rectangle first (right-drag on the page), then right-click → Crop. / Hãy kéo chuột phải tạo khung, rồi chuột phải → Cắt.");
                return;
            }

            CommitCropSelection();
        }

        /// <summary>
        /// Replaces the page bitmap with the selected area, saves it to the working file when a
        /// path is set, clears the selection and marks the document dirty.
        /// </summary>
        private void CommitCropSelection()
        {
            if (pbMain.Image == null || selRect == Rectangle.Empty)
            {
                CancelCropSelection();
                return;
            }

            Point topLeft = TranslateZoomMousePosition(new Point(selRect.Left, selRect.Top));
            Point bottomRight = TranslateZoomMousePosition(new Point(selRect.Right, selRect.Bottom));
            Bitmap baseImg = originalImage;
            int cropX = Math.Max(0, topLeft.X);
            int cropY = Math.Max(0, topLeft.Y);
            // Same clamping as FillSelRectWithBackground: the crop starts at the clamped top-left
            // and ends at the image edge at most, so Clone always gets a rectangle inside baseImg.
            int width = Math.Min(baseImg.Width - cropX, bottomRight.X - cropX);
            int height = Math.Min(baseImg.Height - cropY, bottomRight.Y - cropY);
            // A crop that comes out empty cancels the selection and returns before any undo point
            // or change.
            if (width <= 0 || height <= 0)
            {
                CancelCropSelection();
                return;
            }

            CaptureUndoPoint();

            Rectangle roi = new Rectangle(cropX, cropY, width, height);
            // The crop keeps the source pixel format.
            Bitmap crop = baseImg.Clone(roi, baseImg.PixelFormat);

            // The picture box is detached before the old bitmap is disposed, so it never paints a
            // disposed image.
            pbMain.Image = null;
            originalImage.Dispose();
            originalImage = crop;
            pbMain.Image = originalImage;

            try
            {
                if (!string.IsNullOrEmpty(imageFullPath))
                {
                    // A failed save only warns. The cropped bitmap stays in memory and the
                    // document is still marked dirty below.
                    SaveWorkingImage(originalImage, imageFullPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to update working page: " + ex.Message, "Crop",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            selRect = Rectangle.Empty;
            SetCropOverlayVisible(false);
            pbMain.Invalidate();
            UpdateTssRectSizeDisplay();
            if (lbImages.SelectedIndex >= 0)
            {
                lbImages.Invalidate();
            }

            MarkDocumentDirty();
            SetStatusTip("Cropped (not saved yet). Click SAVE to write the file. / Đã cắt (chưa lưu). Bấm SAVE để ghi file.");
        }

        /// <summary>
        /// Fills the size label with spaces as long as a formatted all-zero text, or at least 40,
        /// so the label keeps its space when it has nothing to show.
        /// </summary>
        private void InitTssRectSizeBlank()
        {
            if (tssRectSize == null)
            {
                return;
            }

            string sample = FormatRectInfoText(0, 0, 0, 0);
            _tssRectSizeBlank = new string(' ', Math.Max(sample.Length, 40));
            tssRectSize.Text = _tssRectSizeBlank;
        }

        /// <summary>
        /// Formats position and size in pixels, with width and height also in millimetres: mm = px
        /// × 25.4 / dpi. Example: 600 px at 300 dpi gives 50.8 mm.
        /// </summary>
        private string FormatRectInfoText(int top, int left, int w, int h)
        {
            float dpi = GetWorkingImageDpi();
            // A dpi below 1, for instance 0 when none is known, falls back to PdfPageRenderDpi so
            // the division stays meaningful.
            if (dpi < 1f)
            {
                dpi = PdfPageRenderDpi;
            }

            double widthMm = w * 25.4 / dpi;
            double heightMm = h * 25.4 / dpi;
            return string.Format("T {0}, L {1} - W {2} ({3:0.0} mm), H {4} ({5:0.0} mm)",
                top, left, w, widthMm, h, heightMm);
        }

        /// <summary>
        /// Updates the size label. Values appear only when _mainZoomActual is set, and a placed
        /// insert image takes precedence over the selection.
        /// </summary>
        private void UpdateTssRectSizeDisplay()
        {
            if (tssRectSize == null)
            {
                return;
            }

            if (_mainZoomActual && _mainEditTool == MainEditTool.InsertImage
                && _mainInsertImagePlaced && _mainInsertImageRect.Width > 0 && _mainInsertImageRect.Height > 0)
            {
                tssRectSize.Text = FormatRectInfoText(
                    _mainInsertImageRect.Y,
                    _mainInsertImageRect.X,
                    _mainInsertImageRect.Width,
                    _mainInsertImageRect.Height);
                return;
            }

            if (_mainZoomActual && selRect != Rectangle.Empty && selRect.Width > 0 && selRect.Height > 0)
            {
                // At actual zoom, selRect values are shown directly as image pixels.
                // TryGetSelRectImageBounds uses the same equivalence.
                tssRectSize.Text = FormatRectInfoText(selRect.Top, selRect.Left, selRect.Width, selRect.Height);
                return;
            }

            // Before InitTssRectSizeBlank has run, the blank string is null and an empty text is
            // used.
            tssRectSize.Text = _tssRectSizeBlank ?? "";
        }

        /// <summary>
        /// Gives the selection in image pixels. It returns false with all outputs set to 0 when
        /// there is no selection or its image size collapses to zero.
        /// </summary>
        private bool TryGetSelRectImageBounds(out int top, out int left, out int w, out int h)
        {
            top = left = w = h = 0;
            if (selRect == Rectangle.Empty || selRect.Width <= 0 || selRect.Height <= 0)
            {
                return false;
            }

            if (_mainZoomActual)
            {
                top = selRect.Top;
                left = selRect.Left;
                w = selRect.Width;
                h = selRect.Height;
                return true;
            }

            // At other zoom levels both corners are translated. Min and Abs keep the result
            // positive even if the translated corners come back swapped. Example: corners mapped
            // to (300, 80) and (100, 20) give left 100, top 20, w 200, h 60.
            Point pmin = TranslateZoomMousePosition(new Point(selRect.Left, selRect.Top));
            Point pmax = TranslateZoomMousePosition(new Point(selRect.Right, selRect.Bottom));
            left = Math.Min(pmin.X, pmax.X);
            top = Math.Min(pmin.Y, pmax.Y);
            w = Math.Abs(pmax.X - pmin.X);
            h = Math.Abs(pmax.Y - pmin.Y);
            return w > 0 && h > 0;
        }

        /// <summary>
        /// Shows the insert-image menu only while the InsertImage tool has a placed image with a
        /// bitmap, and never shows an empty menu.
        /// </summary>
        private void ShowInsertImageSizeContextMenu(Point clientPt)
        {
            if (_mainEditTool != MainEditTool.InsertImage || !_mainInsertImagePlaced || _mainInsertImageBitmap == null)
            {
                return;
            }

            ContextMenuStrip menu = new ContextMenuStrip();
            AppendInsertImageMenuItems(menu.Items);
            if (menu.Items.Count == 0)
            {
                return;
            }

            AttachContextMenuStatusTips(menu, true);
            menu.Show(pbMain, clientPt);
        }

        /// <summary>
        /// Builds the insert-image menu: make transparent, reuse of a size and position stored for
        /// the image's source path, stored presets, and save-info entries for the current insert
        /// rectangle.
        /// </summary>
        private void AppendInsertImageMenuItems(ToolStripItemCollection items)
        {
            if (!_mainInsertImagePlaced || _mainInsertImageBitmap == null)
            {
                return;
            }

            ToolStripMenuItem miMakeTransparent = new ToolStripMenuItem("Make transparent (*)");
            miMakeTransparent.Name = "miMakeTransparentCtx";
            miMakeTransparent.Click += (_, __) => BeginMakeTransparentOnSelectedImage();
            items.Add(miMakeTransparent);
            items.Add(new ToolStripSeparator());

            int ft;
            int fl;
            int fw;
            int fh;
            // The reuse entries appear only when TryFindInsertFileSize finds values for
            // _mainInsertImageSourcePath. Their values are copied when the menu is built.
            if (TryFindInsertFileSize(_mainInsertImageSourcePath, out ft, out fl, out fw, out fh))
            {
                int capturedFileTop = ft;
                int capturedFileLeft = fl;
                int capturedFileW = fw;
                int capturedFileH = fh;

                ToolStripMenuItem miReuseSize = new ToolStripMenuItem(
                    string.Format("Reuse width {0}, height {1}", capturedFileW, capturedFileH));
                miReuseSize.Click += (_, __) => ApplyInsertSizeAbsolute(capturedFileW, capturedFileH);
                items.Add(miReuseSize);

                ToolStripMenuItem miReusePos = new ToolStripMenuItem(
                    string.Format("Reuse top {0}, left {1}", capturedFileTop, capturedFileLeft));
                miReusePos.Click += (_, __) => ApplyInsertTopLeft(capturedFileTop, capturedFileLeft);
                items.Add(miReusePos);
            }

            // Passing true makes the stored presets act on the insert image instead of the
            // selection.
            AppendSavedWhSetMenuItems(items, true);
            AppendSavedTlSetMenuItems(items, true);

            // The rectangle is copied now, so Save info stores the size and position shown in the
            // labels even if the image is moved before the click.
            int saveT = _mainInsertImageRect.Y;
            int saveL = _mainInsertImageRect.X;
            int saveW = _mainInsertImageRect.Width;
            int saveH = _mainInsertImageRect.Height;
            if (saveW > 0 && saveH > 0)
            {
                // A separator is added only when the last item is not already one, which avoids
                // two separators in a row.
                if (items.Count > 0 && !(items[items.Count - 1] is ToolStripSeparator))
                {
                    items.Add(new ToolStripSeparator());
                }

                ToolStripMenuItem miSaveWhInsert = new ToolStripMenuItem(
                    string.Format("Save info: width {0}, height {1}", saveW, saveH));
                miSaveWhInsert.Click += (_, __) =>
                {
                    SaveWhCombo(saveW, saveH);
                    SetStatusTip(string.Format(
                        "Saved size W:{0} H:{1} (up to 3 presets). / Đã lưu kích thước W:{2} H:{3} (tối đa 3 bộ).",
                        saveW, saveH, saveW, saveH));
                };
                items.Add(miSaveWhInsert);

                ToolStripMenuItem miSaveTlInsert = new ToolStripMenuItem(
                    string.Format("Save info: top {0}, left {1}", saveT, saveL));
                miSaveTlInsert.Click += (_, __) =>
                {
                    SaveTlCombo(saveT, saveL);
                    SetStatusTip(string.Format(
                        "Saved position T:{0} L:{1}. / Đã lưu vị trí T:{2} L:{3}.", saveT, saveL, saveT, saveL));
                };
                items.Add(miSaveTlInsert);
            }
        }

        /// <summary>
        /// Opens the transparency dialog on the placed insert image and swaps its bitmap for the
        /// result. It checks registration and then whether an image is placed.
        /// </summary>
        private void BeginMakeTransparentOnSelectedImage()
        {
            // Make transparent is a (*) feature, so the registration gate comes first.
            if (!FeatureGate.TryUseRegisteredFeature(this, "Make transparent"))
            {
                return;
            }

            if (!HasPlacedInsertImage())
            {
                SetStatusTip("Insert or paste an image first, then make it transparent. / Hãy chèn hoặc dán một ảnh trước, rồi làm trong suốt.");
                return;
            }

            // The dialog always starts from the untouched original, so running it again redoes the
            // transparency instead of stacking on the previous result.
            using (MakeTransparentForm dlg = new MakeTransparentForm(_mainInsertImageOriginal))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK || dlg.ResultBitmap == null)
                {
                    return;
                }

                // ResultBitmap is a new copy owned here. Size and position stay as they were, and
                // ResultZoomRatio, the dialog's preview zoom, is not applied.
                _mainInsertImageBitmap.Dispose();
                _mainInsertImageBitmap = dlg.ResultBitmap;
            }

            // Only a repaint is needed, because _mainInsertImageRect is unchanged.
            pbMain.Invalidate();
            SetStatusTip("Image made transparent: move/resize as needed. Ctrl+Enter commits. Esc cancels. / Đã làm trong suốt ảnh: kéo/đổi kích thước nếu cần. Ctrl+Enter xác nhận. Esc hủy.");
        }

        /// <summary>
        /// Adds one entry per stored width/height preset, numbered from 1. The flag decides whether
        /// a click resizes the insert image or the selection. Nothing is added when no presets
        /// load.
        /// </summary>
        private void AppendSavedWhSetMenuItems(ToolStripItemCollection items, bool applyToInsertImage)
        {
            List<Tuple<int, int>> combos = LoadSavedWhCombos();
            if (combos.Count == 0)
            {
                return;
            }

            // The leading separator is added only when the menu already has items.
            if (items.Count > 0)
            {
                items.Add(new ToolStripSeparator());
            }

            for (int i = 0; i < combos.Count; i++)
            {
                int setW = combos[i].Item1;
                int setH = combos[i].Item2;
                int slot = i + 1;
                ToolStripMenuItem miApply = new ToolStripMenuItem(
                    string.Format("{0}. Set width to {1}, height to {2}", slot, setW, setH));
                int captureW = setW;
                int captureH = setH;
                if (applyToInsertImage)
                {
                    miApply.Click += (_, __) => ApplyInsertSizeAbsolute(captureW, captureH);
                }
                else
                {
                    miApply.Click += (_, __) => ApplySelRectSize(captureW, captureH);
                }

                items.Add(miApply);
            }
        }

        /// <summary>
        /// Same as AppendSavedWhSetMenuItems but for stored top/left pairs, applied through
        /// ApplyInsertTopLeft or ApplySelRectTopLeft.
        /// </summary>
        private void AppendSavedTlSetMenuItems(ToolStripItemCollection items, bool applyToInsertImage)
        {
            List<Tuple<int, int>> combos = LoadSavedTlCombos();
            if (combos.Count == 0)
            {
                return;
            }

            if (items.Count > 0)
            {
                items.Add(new ToolStripSeparator());
            }

            for (int i = 0; i < combos.Count; i++)
            {
                int setT = combos[i].Item1;
                int setL = combos[i].Item2;
                int slot = i + 1;
                ToolStripMenuItem miApply = new ToolStripMenuItem(
                    string.Format("{0}. Set top to {1}, left to {2}", slot, setT, setL));
                int capT = setT;
                int capL = setL;
                if (applyToInsertImage)
                {
                    miApply.Click += (_, __) => ApplyInsertTopLeft(capT, capL);
                }
                else
                {
                    miApply.Click += (_, __) => ApplySelRectTopLeft(capT, capL);
                }

                items.Add(miApply);
            }
        }

        /// <summary>
        /// Moves the placed insert image to an image-pixel position, clamping negative values to 0
        /// before NormalizeMainInsertRect.
        /// </summary>
        private void ApplyInsertTopLeft(int top, int left)
        {
            if (!_mainInsertImagePlaced)
            {
                return;
            }

            _mainInsertImageRect.X = Math.Max(0, left);
            _mainInsertImageRect.Y = Math.Max(0, top);
            NormalizeMainInsertRect(ref _mainInsertImageRect);
            UpdateTssRectSizeDisplay();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Moves the selection so its top-left sits at the given image pixel. The display width and
        /// height stay as they were.
        /// </summary>
        private void ApplySelRectTopLeft(int imageTop, int imageLeft)
        {
            if (selRect == Rectangle.Empty)
            {
                return;
            }

            Point dispTopLeft = MainImageToDisplay(new Point(imageLeft, imageTop));
            selRect = new Rectangle(dispTopLeft.X, dispTopLeft.Y, selRect.Width, selRect.Height);
            // selStart and selEnd are set from the new rectangle so they agree with selRect. The
            // crop overlay is moved to match.
            selStart = selRect.Location;
            selEnd = new Point(selRect.Right, selRect.Bottom);
            PositionCropOverlay(selRect);
            UpdateTssRectSizeDisplay();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Resizes the selection to an image-pixel size, with each side at least 1, while keeping
        /// its top-left.
        /// </summary>
        private void ApplySelRectSize(int imageW, int imageH)
        {
            if (selRect == Rectangle.Empty)
            {
                return;
            }

            imageW = Math.Max(1, imageW);
            imageH = Math.Max(1, imageH);
            if (_mainZoomActual)
            {
                // At actual zoom, image pixels and display units are treated as equal, so the size
                // is used directly.
                selRect = new Rectangle(selRect.X, selRect.Y, imageW, imageH);
            }
            else
            {
                int curTop;
                int curLeft;
                int oldW;
                int oldH;
                if (!TryGetSelRectImageBounds(out curTop, out curLeft, out oldW, out oldH))
                {
                    return;
                }

                // At other zooms both target corners are mapped from image to display and their
                // difference becomes the display size. Example: 200 × 100 at image (40, 20) maps
                // (40, 20) and (240, 120).
                Point dispTopLeft = MainImageToDisplay(new Point(curLeft, curTop));
                Point dispBottomRight = MainImageToDisplay(new Point(curLeft + imageW, curTop + imageH));
                selRect = new Rectangle(
                    dispTopLeft.X,
                    dispTopLeft.Y,
                    Math.Max(1, Math.Abs(dispBottomRight.X - dispTopLeft.X)),
                    Math.Max(1, Math.Abs(dispBottomRight.Y - dispTopLeft.Y)));
            }
            selStart = selRect.Location;
            selEnd = new Point(selRect.Right, selRect.Bottom);
            PositionCropOverlay(selRect);
            UpdateTssRectSizeDisplay();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Sets the insert image to an exact size with each side at least 8 px. The top-left is
        /// kept and the result goes through NormalizeMainInsertRect.
        /// </summary>
        private void ApplyInsertSizeAbsolute(int newW, int newH)
        {
            if (!_mainInsertImagePlaced)
            {
                return;
            }

            _mainInsertImageRect = new Rectangle(
                _mainInsertImageRect.X,
                _mainInsertImageRect.Y,
                Math.Max(8, newW),
                Math.Max(8, newH));
            NormalizeMainInsertRect(ref _mainInsertImageRect);
            UpdateTssRectSizeDisplay();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Changes only the top and keeps the current left.
        /// </summary>
        private void ApplyInsertTop(int top)
        {
            ApplyInsertTopLeft(top, _mainInsertImageRect.X);
        }

        /// <summary>
        /// Changes only the left and keeps the current top.
        /// </summary>
        private void ApplyInsertLeft(int left)
        {
            ApplyInsertTopLeft(_mainInsertImageRect.Y, left);
        }

        /// <summary>
        /// Changes only the selection's image top. The current image left is looked up first so it
        /// stays the same, and nothing happens when the bounds cannot be found.
        /// </summary>
        private void ApplySelRectTop(int imageTop)
        {
            if (selRect == Rectangle.Empty)
            {
                return;
            }

            int curTop;
            int curLeft;
            int oldW;
            int oldH;
            if (!TryGetSelRectImageBounds(out curTop, out curLeft, out oldW, out oldH))
            {
                return;
            }

            ApplySelRectTopLeft(imageTop, curLeft);
        }

        /// <summary>
        /// Changes only the selection's image left and keeps the current image top, in the same way
        /// as ApplySelRectTop.
        /// </summary>
        private void ApplySelRectLeft(int imageLeft)
        {
            if (selRect == Rectangle.Empty)
            {
                return;
            }

            int curTop;
            int curLeft;
            int oldW;
            int oldH;
            if (!TryGetSelRectImageBounds(out curTop, out curLeft, out oldW, out oldH))
            {
                return;
            }

            ApplySelRectTopLeft(curTop, imageLeft);
        }

        /// <summary>
        /// Sets the insert width and derives the height from the current rectangle's aspect ratio,
        /// not from the bitmap. Example: 400 × 200 with newW 300 gives aspect 2 and newH 150. Both
        /// sides are at least 8.
        /// </summary>
        private void ApplyInsertSizeByWidth(int newW)
        {
            if (!_mainInsertImagePlaced || _mainInsertImageRect.Width <= 0)
            {
                return;
            }

            newW = Math.Max(8, newW);
            double aspect = _mainInsertImageRect.Width / (double)Math.Max(1, _mainInsertImageRect.Height);
            int newH = Math.Max(8, (int)Math.Round(newW / aspect));
            _mainInsertImageRect = new Rectangle(_mainInsertImageRect.X, _mainInsertImageRect.Y, newW, newH);
            NormalizeMainInsertRect(ref _mainInsertImageRect);
            UpdateTssRectSizeDisplay();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Sets the insert height and derives the width from the current aspect ratio. Example: 400
        /// × 200 with newH 50 gives newW 100. Both sides are at least 8.
        /// </summary>
        private void ApplyInsertSizeByHeight(int newH)
        {
            if (!_mainInsertImagePlaced || _mainInsertImageRect.Height <= 0)
            {
                return;
            }

            newH = Math.Max(8, newH);
            double aspect = _mainInsertImageRect.Width / (double)Math.Max(1, _mainInsertImageRect.Height);
            int newW = Math.Max(8, (int)Math.Round(newH * aspect));
            _mainInsertImageRect = new Rectangle(_mainInsertImageRect.X, _mainInsertImageRect.Y, newW, newH);
            NormalizeMainInsertRect(ref _mainInsertImageRect);
            UpdateTssRectSizeDisplay();
            pbMain.Invalidate();
        }

        /// <summary>
        /// Reads up to SAVED_WH_MAX stored width/height entries and keeps the ones TryParseWh
        /// accepts. Missing or unparsable entries are skipped, so menu slot numbers count the kept
        /// entries: with index 1 empty, the value stored at index 2 is labelled slot 2.
        /// </summary>
        private List<Tuple<int, int>> LoadSavedWhCombos()
        {
            List<Tuple<int, int>> list = new List<Tuple<int, int>>();
            for (int i = 0; i < SAVED_WH_MAX; i++)
            {
                string raw = vxFormUtil.ReadOneItemFromRegistry(REG_SAVED_WH_PREFIX + i, null);
                int w;
                int h;
                if (TryParseWh(raw, out w, out h))
                {
                    list.Add(Tuple.Create(w, h));
                }
            }

            return list;
        }
    }
}
