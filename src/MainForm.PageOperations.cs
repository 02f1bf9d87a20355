/*
 * Handles page-level editing of a document held as numbered working image files in a temp session
 * folder: `pageFiles` lists them in page order, and `pageIndex` marks the one shown from
 * `originalImage`. Numbering, clearing, grayscale, cut, copy, paste, duplicate, delete, insert and
 * split each change that list or its files. Most of them then renumber the files with
 * `RenamePageFilesInOrder`, hand the list to `lbImages`, and reload the shown page with
 * `navigating` raised around the load. Operations that add pages call `EnsurePageSessionFolder`
 * first, which creates the folder and turns a plain image session into a PDF session. The rest of
 * the code opens Explorer on the document, reports feature use on a background thread, and keeps
 * the main text font choice in the registry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.Threading;
using System.Net.Http;
using System.Diagnostics;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using vxInventory;
using System.Runtime.InteropServices;

namespace drasaTro
{
    public partial class MainForm : Form
    {
        #region PDF / page list

        /// <summary>Stamps page numbering on the given bitmap.</summary>
        private static bool StampPageNumberOnBitmap(Bitmap bmp, int pageIndex0, int pageCount, int displayedTotal, PageNumberingSettings s)
        {
            // A false result means nothing was drawn, and the caller then leaves that page's file
            // untouched.
            if (bmp == null) return false;
            // Settings are 1-based, so the 0-based index is turned into a page number before any
            // comparison.
            int p1 = pageIndex0 + 1;
            // `SkipBeforePage` of 2 leaves pages 1 and 2 unnumbered. Zero or less skips nothing.
            if (s.SkipBeforePage > 0 && p1 <= s.SkipBeforePage)
                return false;
            // The shown number counts from `StartAtPage`. With `StartAtPage` 3, page 3 shows 1 and
            // page 5 shows 3, while page 1 gives −1 and is skipped below.
            int disp = p1 - s.StartAtPage + 1;
            if (disp < 1) return false;
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Offsets and sizes go to `DrawOnPage` against the bitmap's pixel size, so the
                // graphics unit is pinned to pixels.
                g.PageUnit = GraphicsUnit.Pixel;
                // The total passed in is the caller's counted total, not `pageCount`, so every
                // page shows the same "of N" value the dialog previewed.
                PageNumberingSettings.DrawOnPage(g, bmp.Size, s, disp, displayedTotal);
            }
            return true;
        }

        /// <summary>
        /// Tools ▸ Page numbering: asks for the settings (kept under the REG_PAGENUM_* names) and
        /// stamps the number on every page, as one undo step.
        /// </summary>
        private void OpenPageNumberingDialog()
        {
            // The command only acts on a PDF session that has at least one page file.
            if (!_isPdf || pageFiles == null || pageFiles.Length == 0)
                return;
            // When the feature gate refuses, the dialog is never shown and nothing changes.
            if (!FeatureGate.TryUseRegisteredFeature(this, "miToolsPageNumbering"))
                return;

            // A missing or unreadable value keeps the default of PageNumberingSettings.
            int readInt(string name, int fallback)
            {
                int v;
                // A missing key reads as the empty default, and `TryParse` fails on it, so the
                // fallback is returned.
                return int.TryParse(vxFormUtil.ReadOneItemFromRegistry(name, ""), out v) ? v : fallback;
            }
            var initial = new PageNumberingSettings();
            initial.Location = (PageNumberLocation)readInt(REG_PAGENUM_LOC, (int)initial.Location);
            // Stored as "1" or "0". Any other text, including a missing value, reads as false.
            initial.ShowTotal = readInt(REG_PAGENUM_TOTAL, 0) == 1;
            initial.SkipBeforePage = readInt(REG_PAGENUM_SKIP, initial.SkipBeforePage);
            // `StartAtPage` and `SkipBeforePage` come back as stored, with no range check here.
            initial.StartAtPage = readInt(REG_PAGENUM_START, initial.StartAtPage);
            PageNumberPrefix prefix;
            // `Prefix` is written by enum name below, so it is parsed back by name. A failed parse
            // keeps the default prefix.
            if (Enum.TryParse(vxFormUtil.ReadOneItemFromRegistry(REG_PAGENUM_PREFIX, ""), out prefix))
                initial.Prefix = prefix;
            initial.FontSize = readInt(REG_PAGENUM_FONT, initial.FontSize);
            initial.OffsetX = readInt(REG_PAGENUM_OX, initial.OffsetX);
            initial.OffsetY = readInt(REG_PAGENUM_OY, initial.OffsetY);
            // The colour is stored in the HTML form written by `ColorTranslator.ToHtml` below. An
            // empty value keeps the default colour.
            string color = vxFormUtil.ReadOneItemFromRegistry(REG_PAGENUM_COLOR, "");
            if (!string.IsNullOrEmpty(color))
                initial.FontColor = ColorTranslator.FromHtml(color);

            PageNumberingSettings s;
            // The dialog gets the page count so it can show its own preview of the numbering.
            using (var dlg = new PageNumberingForm(initial, pageFiles.Length))
            {
                // Cancel returns before any registry write or page change, so the stored settings
                // keep their old values.
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                s = dlg.Settings;
            }
            // The confirmed settings are written back so the next dialog opens with them. Each one
            // uses the same encoding the reads above expect.
            vxFormUtil.WriteOneItemToRegistry(REG_PAGENUM_LOC, ((int)s.Location).ToString());
            vxFormUtil.WriteOneItemToRegistry(REG_PAGENUM_TOTAL, s.ShowTotal ? "1" : "0");
            vxFormUtil.WriteOneItemToRegistry(REG_PAGENUM_SKIP, s.SkipBeforePage.ToString());
            vxFormUtil.WriteOneItemToRegistry(REG_PAGENUM_START, s.StartAtPage.ToString());
            vxFormUtil.WriteOneItemToRegistry(REG_PAGENUM_PREFIX, s.Prefix.ToString());
            vxFormUtil.WriteOneItemToRegistry(REG_PAGENUM_FONT, s.FontSize.ToString());
            vxFormUtil.WriteOneItemToRegistry(REG_PAGENUM_OX, s.OffsetX.ToString());
            vxFormUtil.WriteOneItemToRegistry(REG_PAGENUM_OY, s.OffsetY.ToString());
            vxFormUtil.WriteOneItemToRegistry(REG_PAGENUM_COLOR, ColorTranslator.ToHtml(s.FontColor));

            // Every page changes, so the undo step snapshots all of them (this also flushes the
            // shown page).
            PushUndoEntry(new PageOrderUndoEntry(SnapshotAllPagesInOrder(), pageIndex));
            // Example: with 10 pages and `StartAtPage` 3, the total below is 10 − 2 = 8. When
            // `StartAtPage` is past the last page, `Math.Max` keeps the total at 1.
            int n = pageFiles.Length;
            // Same total as the dialog's preview: pages before the start page are not counted.
            int total = Math.Max(1, n - (s.StartAtPage - 1));
            // `FinishLongOpUi` in the `finally` block closes both the wait cursor and the progress
            // display, even if a page fails.
            BeginLongOpCursor();
            BeginStatusProgress(n);
            try
            {
                for (int i = 0; i < n; i++)
                {
                    // Progress is reported before the page is loaded, so the count shows the page
                    // being worked on.
                    ReportStatusProgress(i + 1, n, string.Format(
                        "Numbering page {0} of {1}.... / Đang đánh số trang {2} / {3}....", i + 1, n, i + 1, n));
                    // DrawOnPage turns points into pixels with the DPI of the Graphics, so the page
                    // is drawn at the render DPI.
                    using (Bitmap bmp = LoadBitmapUnlocked(pageFiles[i]))
                    {
                        // `SetResolution` only changes the DPI tag, not the pixels, so the image
                        // size is unchanged.
                        bmp.SetResolution(PdfPageRenderDpi, PdfPageRenderDpi);
                        // Only pages that got a number are saved and re-thumbnailed. Pages skipped
                        // by the settings keep their files as they were.
                        if (StampPageNumberOnBitmap(bmp, i, n, total, s))
                        {
                            SaveWorkingImage(bmp, pageFiles[i]);
                            lbImages.RefreshThumbnail(i);
                        }
                    }
                }
            }
            finally
            {
                FinishLongOpUi();
            }
            // The shown page is reloaded, or the next flush would write the unstamped bitmap back
            // over its file.
            navigating = true;
            try { LoadImageFromPath(pageFiles[pageIndex]); }
            finally { navigating = false; }
            // Marking the document dirty and reporting the feature happen only after every page
            // has been processed without an exception.
            MarkDocumentDirty();
            TrackPdfFeature("Page numbering");
            SetStatusTip("Page numbers added. / Đã đánh số trang.");
        }

        /// <summary>
        /// Makes sure the pages exist as numbered working files in a session folder and returns
        /// false when that cannot be done. An existing session is reused. Otherwise a new folder is
        /// filled from the current pages, the single image file, or the in-memory image.
        /// </summary>
        private bool EnsurePageSessionFolder()
        {
            // An existing session folder is reused as is. Only the shown page is written back to
            // its file.
            if (_pdfTempFolder != null && Directory.Exists(_pdfTempFolder))
            {
                FlushCurrentPageToWorkingFile();
                return true;
            }
            // With no image loaded there is nothing to copy into a session, so the user is told
            // and nothing is created.
            if (originalImage == null)
            {
                MessageBox.Show("Open a PDF or image first.\n\nHãy mở một PDF hoặc ảnh trước.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            try
            {
                FlushCurrentPageToWorkingFile();
                // Each session gets its own folder, named by a new GUID, under a per-application
                // folder in the user temp path.
                string baseTemp = Path.Combine(Path.GetTempPath(), APP_NAME);
                Directory.CreateDirectory(baseTemp);
                string tempFolder = Path.Combine(baseTemp, Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(tempFolder);
                var existing = new List<string>();
                // Sources, in order of preference: the current page list, else the single loaded
                // image file when it still exists on disk.
                if (pageFiles != null && pageFiles.Length > 0)
                    existing.AddRange(pageFiles);
                else if (!string.IsNullOrEmpty(imageFullPath) && File.Exists(imageFullPath))
                    existing.Add(imageFullPath);

                // When the image has no file behind it, the in-memory `originalImage` is saved as
                // the one and only page.
                if (existing.Count == 0)
                {
                    string only = Path.Combine(tempFolder, "Page-001.png");
                    SavePngWithDpi(originalImage, only, PdfPageRenderDpi);
                    existing.Add(only);
                }
                else
                {
                    // Sources are copied in list order into page numbers 1, 2, 3… and re-encoded
                    // as PNG at the render DPI, whatever their original format.
                    int n = 1;
                    foreach (string src in existing)
                    {
                        string dest = PdfWorkingPagePath(tempFolder, n);
                        using (Bitmap bmp = LoadBitmapUnlocked(src))
                        {
                            SavePngWithDpi(bmp, dest, PdfPageRenderDpi);
                        }
                        n++;
                    }
                }

                // From here the session counts as a PDF session, for the form and for the
                // thumbnail list alike.
                _pdfTempFolder = tempFolder;
                _isPdf = true;
                lbImages.IsPdf = true;
                // When the loaded image came from a .pdf path and no PDF source is recorded yet,
                // that path becomes the PDF source. `GetCurrentDocumentFullPath` and split naming
                // read it.
                if (string.IsNullOrEmpty(_pdfSourcePath) && !string.IsNullOrEmpty(_imageSourcePath) &&
                    _imageSourcePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    _pdfSourcePath = _imageSourcePath;

                // The list is read back from the new folder, so `pageFiles` now points at the
                // copies, not at the original files.
                pageFiles = ListPdfWorkingPageFiles(tempFolder);
                // An index that falls outside the new list resets to the first page.
                if (pageIndex < 0 || pageIndex >= pageFiles.Length)
                    pageIndex = 0;
                return true;
            }
            catch (Exception ex)
            {
                // Any failure during setup is shown to the user, and false is returned so the
                // calling command stops.
                MessageBox.Show("Failed to prepare page session:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Fills one page with `_mainBgColor`. The shown page is edited in memory with an undo
        /// point. Any other page is rewritten on disk in its own format, with no undo entry.
        /// </summary>
        private void ClearPageBackground(int idx)
        {
            // An out-of-range index or a missing page list does nothing.
            if (pageFiles == null || idx < 0 || idx >= pageFiles.Length)
                return;
            try
            {
                if (idx == pageIndex && originalImage != null)
                {
                    // The undo point is captured before the fill, so undo brings back the page as
                    // it was.
                    CaptureUndoPoint();
                    using (Graphics g = Graphics.FromImage(originalImage))
                    using (SolidBrush br = new SolidBrush(_mainBgColor))
                    {
                        g.FillRectangle(br, 0, 0, originalImage.Width, originalImage.Height);
                    }
                    pbMain.Image = originalImage;
                    pbMain.Invalidate();
                    // The flush writes the cleared bitmap to the page file before the thumbnail is
                    // refreshed from it. Flush errors are ignored, so the canvas still shows the
                    // cleared page.
                    try { FlushCurrentPageToWorkingFile(); } catch { }
                    MarkDocumentDirty();
                    lbImages.RefreshThumbnail(idx);
                    SetStatusTip("Page cleared with background color. / Trang đã được xóa bằng màu nền.");
                    return;
                }
                string path = pageFiles[idx];
                Bitmap bmp;
                ImageFormat format;
                // `new Bitmap(path)` keeps the file open until it is disposed. The pixels are
                // copied into `bmp` and the source is disposed, so the same path can be
                // overwritten below.
                using (Bitmap src = new Bitmap(path))
                {
                    // `RawFormat` is kept so the file is saved back in the format it was read in.
                    format = src.RawFormat;
                    bmp = new Bitmap(src);
                    // The copy constructor does not keep the source DPI, so the DPI is copied over
                    // explicitly.
                    bmp.SetResolution(src.HorizontalResolution, src.VerticalResolution);
                }
                using (bmp)
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    using (SolidBrush br = new SolidBrush(_mainBgColor))
                    {
                        g.FillRectangle(br, 0, 0, bmp.Width, bmp.Height);
                    }
                    bmp.Save(path, format);
                }
                lbImages.RefreshThumbnail(idx);
                MarkDocumentDirty();
                SetStatusTip("Page cleared with background color. / Trang đã được xóa bằng màu nền.");
            }
            catch (Exception e)
            {
                MessageBox.Show("Clear page background failed:\n" + e.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Converts one page to grayscale: the shown page, or a lone image with no page list,
        /// through the in-memory path, and any other page by rewriting its file.
        /// </summary>
        private void ConvertFocusPageToGrayscale(int idx)
        {
            if (idx == pageIndex || (pageFiles == null && originalImage != null))
            {
                ConvertCurrentPageToGrayscale();
                return;
            }
            // An index outside the page list is ignored.
            if (pageFiles == null || idx < 0 || idx >= pageFiles.Length)
                return;
            try
            {
                // A background page is converted straight on its file. No undo entry is pushed on
                // this path.
                ConvertImageFileToGrayscale(pageFiles[idx]);
                lbImages.RefreshThumbnail(idx);
                MarkDocumentDirty();
                SetStatusTip("Page converted to grayscale (Save to write the file). / Trang đã chuyển xám (bấm Save để ghi file).");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Grayscale conversion failed: " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Indices for cut/copy/delete: checked ticks when more than one is checked; otherwise the highlighted focus page.</summary>
        private int[] ResolvePageOpIndices(int focusIdx)
        {
            // A missing thumbnail list counts as no ticks.
            int[] marks = lbImages?.GetCheckedPageIndices() ?? new int[0];
            // Ticks only win when two or more are set. Example: ticks {2, 5} give {2, 5}, but a
            // single tick on 5 with focus 1 gives {1}.
            if (marks.Length > 1)
                return marks;
            if (pageFiles != null && focusIdx >= 0 && focusIdx < pageFiles.Length)
                return new[] { focusIdx };
            // An empty array tells callers there is nothing to act on.
            return new int[0];
        }

        /// <summary>
        /// Deletes the temp copies behind the page clipboard and resets it to an empty copy state.
        /// Files that cannot be deleted are skipped.
        /// </summary>
        private void ClearPageClipboardFiles()
        {
            foreach (string p in _pageClipboardFiles)
            {
                try
                {
                    if (File.Exists(p))
                        File.Delete(p);
                }
                catch { }
            }
            _pageClipboardFiles.Clear();
            _pageClipboardIsCut = false;
        }

        /// <summary>
        /// Every clipboard copy shares one folder under the per-application temp folder.
        /// `CreateDirectory` does nothing when the folder already exists.
        /// </summary>
        private string EnsurePageClipboardFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), APP_NAME, "page-clipboard");
            Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>Copies current page image(s) to internal clipboard without changing document order.</summary>
        private void CopyPagesToClipboard(int focusIdx)
        {
            int[] indices = ResolvePageOpIndices(focusIdx);
            if (indices.Length == 0 || pageFiles == null)
                return;
            // The shown page is written to its file first, so the copy includes any unsaved edits
            // on it.
            try { FlushCurrentPageToWorkingFile(); } catch { }

            // A new copy replaces the previous clipboard content, and the old temp files are
            // deleted.
            ClearPageClipboardFiles();
            string folder = EnsurePageClipboardFolder();
            // Pages are copied in ascending order, so a paste keeps their document order whatever
            // order the ticks were set in.
            foreach (int i in indices.OrderBy(x => x))
            {
                if (i < 0 || i >= pageFiles.Length)
                    continue;
                // Each copy gets a unique GUID name. The .jpg extension is only a name, because
                // `File.Copy` keeps the bytes as they were.
                string dest = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".jpg");
                File.Copy(pageFiles[i], dest, true);
                _pageClipboardFiles.Add(dest);
            }
            // A plain copy never clears the clipboard on paste, so it can be pasted again and
            // again.
            _pageClipboardIsCut = false;
            SetStatusTip("Copied " + _pageClipboardFiles.Count + " page(s). / Đã sao chép " + _pageClipboardFiles.Count + " trang.");
        }

        /// <summary>Removes page(s) from the document and stores them for paste at another position.</summary>
        private void CutPagesToClipboard(int focusIdx)
        {
            int[] indices = ResolvePageOpIndices(focusIdx);
            if (indices.Length == 0 || pageFiles == null)
                return;

            // At least one page must remain, so cutting as many pages as the document has is
            // refused before anything changes.
            if (indices.Length >= pageFiles.Length)
            {
                MessageBox.Show("Cannot cut all pages from the document.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The cut first copies the pages to the clipboard. Marking it as a cut makes the next
            // paste empty the clipboard.
            CopyPagesToClipboard(focusIdx);
            _pageClipboardIsCut = true;

            // Indices are filtered, de-duplicated and sorted, and each page is snapshotted before
            // removal. Undo can then restore them in place as one step, unless an undo is being
            // applied right now.
            int[] sortedRemove = indices.Where(i => i >= 0 && i < pageFiles.Length).Distinct().OrderBy(i => i).ToArray();
            string[] removedSnapshots = new string[sortedRemove.Length];
            for (int k = 0; k < sortedRemove.Length; k++)
                removedSnapshots[k] = CreateUndoSnapshotFromFile(pageFiles[sortedRemove[k]]);
            if (!_undoApplying)
                PushUndoEntry(new RemovePagesUndoEntry(sortedRemove, removedSnapshots));

            // Removal runs from the highest index down, so earlier indices stay valid. Example:
            // cutting {1, 3} from 5 pages removes 3, then 1.
            List<int> removeSet = new List<int>(indices);
            removeSet.Sort();
            removeSet.Reverse();

            var files = new List<string>(pageFiles);
            // The path of the shown page is remembered, so the view can stay on it when it is not
            // among the cut pages.
            string keepPath = pageIndex >= 0 && pageIndex < files.Count ? files[pageIndex] : null;

            foreach (int i in removeSet)
            {
                if (i < 0 || i >= files.Count) continue;
                if (string.Equals(files[i], keepPath, StringComparison.OrdinalIgnoreCase))
                    keepPath = null;
                files.RemoveAt(i);
            }

            pageFiles = files.ToArray();
            // If the shown page survived, its new position is looked up. Otherwise the view moves
            // to `focusIdx`, clamped to the shorter list. Example: cutting page index 4 of 5
            // leaves 4 pages and shows index 3.
            if (!string.IsNullOrEmpty(keepPath))
            {
                pageIndex = Array.IndexOf(pageFiles, keepPath);
                if (pageIndex < 0)
                    pageIndex = Math.Min(removeSet.Min(), pageFiles.Length - 1);
            }
            else
            {
                pageIndex = Math.Max(0, Math.Min(focusIdx, pageFiles.Length - 1));
            }

            // The order of the pages has changed, so `InvalidateImageSourceMap` is called before
            // anything reads it again.
            InvalidateImageSourceMap();
            string active = pageFiles[pageIndex];
            // Renumbering renames the remaining files into sequence and updates `active` to the
            // shown page's new name.
            RenamePageFilesInOrder(ref pageFiles, ref active);
            imageFullPath = active;
            lbImages.SetFiles(pageFiles, pageIndex);
            // `navigating` is raised around the load and always cleared, even if the load throws.
            navigating = true;
            try { LoadImageFromPath(pageFiles[pageIndex]); }
            finally { navigating = false; }
            lbImages.EnsureIndexVisible(pageIndex);
            MarkDocumentDirty();
            SetStatusTip("Cut " + _pageClipboardFiles.Count + " page(s). Paste to insert elsewhere. / " +
                "Đã cắt " + _pageClipboardFiles.Count + " trang. Dán để chèn lại.");
        }

        /// <summary>
        /// Copies one page and places the copy right after it, as a single undo step.
        /// </summary>
        private void DuplicatePage(int focusIdx)
        {
            if (pageFiles == null || focusIdx < 0 || focusIdx >= pageFiles.Length)
                return;
            // For an image session this builds the session folder and re-lists `pageFiles`, so
            // `focusIdx` then refers to the new list.
            if (!EnsurePageSessionFolder())
                return;
            if (!EnsureRoomForMorePages(1))
                return;
            try { FlushCurrentPageToWorkingFile(); } catch { }

            // The copy takes the next free page number, so it lands at the end before it is moved.
            int newNumber = pageFiles.Length + 1;
            string srcPath = pageFiles[focusIdx];
            string destPath = PdfWorkingPagePath(_pdfTempFolder, newNumber);
            File.Copy(srcPath, destPath, true);

            // The copy is appended without an undo entry of its own. One entry for its final
            // position is pushed below.
            ApplyInsertedPages(new List<string> { destPath }, false, false);

            if (pageFiles == null || pageFiles.Length < 2)
                return;
            int dupIdx = pageFiles.Length - 1;
            // Example: with 5 pages and focus 1, the copy is index 5 and moves to index 2. With
            // focus on the last page (4), `insertPos` + 1 is already 5, so nothing moves.
            int insertPos = Math.Min(focusIdx, dupIdx - 1);
            if (dupIdx != insertPos + 1)
            {
                var list = new List<string>(pageFiles);
                string path = list[dupIdx];
                list.RemoveAt(dupIdx);
                list.Insert(insertPos + 1, path);
                pageFiles = list.ToArray();
                string active = pageFiles[insertPos + 1];
                // After the move, the files are renumbered so the names follow the new order, and
                // the view is reset to the copy.
                RenamePageFilesInOrder(ref pageFiles, ref active);
                pageIndex = insertPos + 1;
                imageFullPath = pageFiles[pageIndex];
                lbImages.SetFiles(pageFiles, pageIndex);
                navigating = true;
                try { LoadImageFromPath(pageFiles[pageIndex]); }
                finally { navigating = false; }
                lbImages.EnsureIndexVisible(pageIndex);
            }

            // A single page was inserted at `insertPos` + 1, and that is the position undo removes
            // it from.
            if (!_undoApplying)
                PushUndoEntry(new InsertPagesUndoEntry(insertPos + 1, 1));

            MarkDocumentDirty();
            SetStatusTip("Page duplicated. / Đã nhân đôi trang.");
        }

        /// <summary>Inserts clipboard page(s) before the currently focused page.</summary>
        private void PastePagesFromClipboard(int focusIdx)
        {
            // An empty clipboard does nothing. No session folder is created for it.
            if (_pageClipboardFiles.Count == 0)
                return;
            if (!EnsurePageSessionFolder())
                return;
            if (!EnsureRoomForMorePages(_pageClipboardFiles.Count))
                return;

            try { FlushCurrentPageToWorkingFile(); } catch { }

            // New pages are numbered after the existing ones, so no current working file is
            // overwritten.
            int nextNum = (pageFiles?.Length ?? 0) + 1;
            var added = new List<string>();
            foreach (string clip in _pageClipboardFiles)
            {
                // Clipboard files that have disappeared are skipped. The rest are pasted.
                if (!File.Exists(clip))
                    continue;
                string dest = PdfWorkingPagePath(_pdfTempFolder, nextNum);
                // Files already in the working page format are copied byte for byte. Any other
                // file is decoded and saved as a PNG at the render DPI.
                if (clip.EndsWith(PdfWorkingPageExt, StringComparison.OrdinalIgnoreCase))
                    File.Copy(clip, dest, true);
                else
                {
                    using (Bitmap bmp = LoadBitmapUnlocked(clip))
                    {
                        SavePngWithDpi(bmp, dest, PdfPageRenderDpi);
                    }
                }
                added.Add(dest);
                nextNum++;
            }
            if (added.Count == 0)
                return;

            // Pages go before the focused page, or before the shown page when no focus is given.
            // The value is capped at the page count, so a pivot past the end appends.
            int pivot = focusIdx >= 0 ? focusIdx : pageIndex;
            if (pivot < 0)
                pivot = 0;
            pageIndex = Math.Min(pivot, pageFiles?.Length ?? 0);
            // `ApplyInsertedPages` inserts before `pageIndex`, pushes the undo entry and shows the
            // first pasted page.
            ApplyInsertedPages(added, true, true);

            // A cut is pasted only once: the clipboard is emptied after it. Copied pages stay
            // available for more pastes.
            if (_pageClipboardIsCut)
                ClearPageClipboardFiles();

            MarkDocumentDirty();
            SetStatusTip("Pasted " + added.Count + " page(s). / Đã dán " + added.Count + " trang.");
        }

        /// <summary>
        /// Deletes one page, removes its working file and shows the page that takes its place, with
        /// one undo entry when a snapshot could be made.
        /// </summary>
        private void DeleteCurrentPage(int focusIdx)
        {
            // The last remaining page can never be deleted.
            if (pageFiles == null || pageFiles.Length <= 1) return;
            if (focusIdx < 0 || focusIdx >= pageFiles.Length)
                return;

            try { FlushCurrentPageToWorkingFile(); } catch { }

            var files = new List<string>(pageFiles);
            string removed = files[focusIdx];
            string removedSnapshot = null;
            // If the snapshot fails, the page is still deleted, but no undo entry is pushed for
            // it.
            try { removedSnapshot = CreateUndoSnapshotFromFile(removed); } catch { }

            if (!_undoApplying && removedSnapshot != null)
                PushUndoEntry(new DeletePageUndoEntry(focusIdx, removedSnapshot));

            files.RemoveAt(focusIdx);

            try
            {
                // The working file is removed. A failure here is ignored, because the page is
                // already out of the list.
                if (File.Exists(removed)) File.Delete(removed);
            }
            catch { }

            pageFiles = files.ToArray();
            InvalidateImageSourceMap();

            // The view stays at the same index. Deleting the last page moves it to the new last
            // page.
            int jump = focusIdx;
            if (jump >= pageFiles.Length) jump = pageFiles.Length - 1;
            if (jump < 0) jump = 0;
            string activePath = pageFiles[jump];
            // Renumbering renames the files in place. The shown page is then found again by its
            // new path.
            RenamePageFilesInOrder(ref pageFiles, ref activePath);
            pageIndex = Array.IndexOf(pageFiles, activePath);
            if (pageIndex < 0) pageIndex = jump;
            imageFullPath = pageFiles[pageIndex];
            lbImages.SetFiles(pageFiles, pageIndex);
            navigating = true;
            try { LoadImageFromPath(pageFiles[pageIndex]); }
            finally { navigating = false; }

            lbImages.EnsureIndexVisible(pageIndex);
            MarkDocumentDirty();
            SetStatusTip("Page deleted. / Đã xóa trang.");
        }

        /// <summary>Deletes the given pages (ascending) as one undo step; one page goes through DeleteCurrentPage.</summary>
        private void DeletePages(int[] indicesAsc)
        {
            // A single index goes through `DeleteCurrentPage`, so its undo entry and view handling
            // are used.
            if (indicesAsc.Length == 1)
            {
                DeleteCurrentPage(indicesAsc[0]);
                return;
            }
            try { FlushCurrentPageToWorkingFile(); } catch { }
            // Snapshots are taken before anything is removed, in the same ascending order as the
            // indices, so undo can put each page back at its index.
            string[] snaps = indicesAsc.Select(i => CreateUndoSnapshotFromFile(pageFiles[i])).ToArray();
            PushUndoEntry(new RemovePagesUndoEntry(indicesAsc, snaps));
            RemovePagesByIndices(indicesAsc);
            InvalidateImageSourceMap();
            MarkDocumentDirty();
            SetStatusTip("Deleted " + indicesAsc.Length + " page(s). / Đã xóa " + indicesAsc.Length + " trang.");
        }

        /// <summary>
        /// Writes the document as two PDFs: pages before `focusIdx` and pages from `focusIdx` to
        /// the end. The open document is left as it is.
        /// </summary>
        private void SplitAtPageIntoTwoPdfs(int focusIdx)
        {
            if (pageFiles == null || pageFiles.Length < 2)
                return;
            // `focusIdx` 0 would leave the first part empty, so the split needs a page after the
            // first one.
            if (focusIdx <= 0 || focusIdx >= pageFiles.Length)
                return;

            try { FlushCurrentPageToWorkingFile(); } catch { }

            // Names and folder default to the source PDF when there is one. Otherwise "document"
            // in the user's documents folder is used.
            string baseName = "document";
            string suggestedDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (_isPdf && !string.IsNullOrEmpty(_pdfSourcePath))
            {
                baseName = Path.GetFileNameWithoutExtension(_pdfSourcePath);
                string dir = Path.GetDirectoryName(_pdfSourcePath);
                if (!string.IsNullOrEmpty(dir))
                    suggestedDir = dir;
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "Save first PDF (pages 1 to current−1)…";
                sfd.Filter = "PDF Document|*.pdf";
                sfd.FileName = baseName + "_part1.pdf";
                sfd.InitialDirectory = suggestedDir;
                if (sfd.ShowDialog() != DialogResult.OK)
                    return;

                string path1 = sfd.FileName;
                string dir0 = Path.GetDirectoryName(path1) ?? suggestedDir;
                string nameNoExt = Path.GetFileNameWithoutExtension(path1);
                // A trailing "_part1" (6 characters) is cut so the second name pairs with the
                // first. Example: "report_part1.pdf" gives "report_part2.pdf", and "report.pdf"
                // also gives "report_part2.pdf".
                if (nameNoExt.EndsWith("_part1", StringComparison.OrdinalIgnoreCase))
                    nameNoExt = nameNoExt.Substring(0, nameNoExt.Length - 6);
                string path2 = Path.Combine(dir0, nameNoExt + "_part2.pdf");

                try
                {
                    // The first file gets indices 0 to `focusIdx` − 1, and the second gets
                    // `focusIdx` to the last page. An error in either one is reported in one
                    // message.
                    SavePagesRangeAsPdf(0, focusIdx - 1, path1);
                    SavePagesRangeAsPdf(focusIdx, pageFiles.Length - 1, path2);
                    MessageBox.Show("Split into 2 PDF files:\n" + path1 + "\n" + path2, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Split failed:\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void SavePagesRangeAsPdf(int fromIdx, int toIdx, string outputPath)
        {
            if (pageFiles == null) throw new InvalidOperationException("No pages.");
            // The range is clamped to the page list. A range that is still empty after clamping
            // throws instead of writing a PDF with no pages.
            fromIdx = Math.Max(0, fromIdx);
            toIdx = Math.Min(pageFiles.Length - 1, toIdx);
            if (toIdx < fromIdx) throw new InvalidOperationException("Empty page range.");

            // A new PdfSharp document receives each working page in order and is disposed after
            // saving.
            using (PdfDocument doc = new PdfDocument())
            {
                ConfigurePdfImageCompression(doc);
                for (int i = fromIdx; i <= toIdx; i++)
                    AddWorkingPageToPdf(doc, pageFiles[i]);
                doc.Save(outputPath);
            }
        }

        #endregion

        #region File location (Explorer)

        /// <summary>Full OS path of the open PDF or the loaded page image (not the temp session copy).</summary>
        private string GetCurrentDocumentFullPath()
        {
            // The source PDF wins when it still exists on disk.
            if (_isPdf && !string.IsNullOrEmpty(_pdfSourcePath) && File.Exists(_pdfSourcePath))
                return _pdfSourcePath;
            string src = GetCurrentImageSourcePath();
            // An image path is only returned when it still exists and is not inside the app's own
            // temp area, so session copies are never offered. With neither, the result is null.
            if (!string.IsNullOrEmpty(src) && File.Exists(src) && !IsPathUnderAppTemp(src))
                return src;
            return null;
        }

        private string FormatLocateStatusTip()
        {
            string p = GetCurrentDocumentFullPath();
            if (string.IsNullOrEmpty(p))
                return "No file path to locate. / Không có đường dẫn file để mở.";
            return "Locate / Di chuyển tới: " + p;
        }

        private void LocateCurrentFileInExplorer()
        {
            string p = GetCurrentDocumentFullPath();
            if (string.IsNullOrEmpty(p))
            {
                SetStatusTip(FormatLocateStatusTip());
                return;
            }
            try
            {
                // `/select,` makes Explorer open the containing folder with the file highlighted.
                // The path is quoted so spaces do not split it.
                Process.Start("explorer.exe", "/select,\"" + p + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open Explorer:\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // The tip is set now and again through `BeginInvoke`, which runs after the messages
            // already queued. `BeginInvoke` needs a created handle, and the form may be disposed
            // before the queued call runs, so both are checked.
            SetStatusTip(FormatLocateStatusTip());
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.BeginInvoke(new Action(() =>
                {
                    if (!this.IsDisposed)
                        SetStatusTip(FormatLocateStatusTip());
                }));
            }
        }
        private void OpenPdfTempImageFolder()
        {
            // Only a PDF session with an existing temp folder has working images to show.
            if (!_isPdf || string.IsNullOrEmpty(_pdfTempFolder) || !Directory.Exists(_pdfTempFolder))
            {
                SetStatusTip("Temp image folder is only available for an open PDF. / Thư mục ảnh tạm chỉ có khi mở PDF.");
                return;
            }
            try
            {
                TrackPdfFeature(@"Open temp image folder");
                Process.Start("explorer.exe", _pdfTempFolder);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open folder:\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion


        #region Web event
        /// <summary>
        /// Shows fixed contact text in an information box, titled with `appTitle`, or `APP_NAME`
        /// when `appTitle` is null.
        /// </summary>
        private void ShowContactUsDialog()
        {
            MessageBox.Show(
                "Sample Software Co., Ltd.\n" +
                "Công ty TNHH Phần mềm Mẫu\n\n" +
                "https://vendor.example/contact",
                "Contact us — " + (appTitle ?? APP_NAME),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Records a feature use for PDF sessions only. It fills the shared event fields and hands
        /// them to a background thread.
        /// </summary>
        private void TrackPdfFeature(string featureName)
        {
            if (!_isPdf)
            {
                return;
            }

            // Only the first two dot-separated parts of `appVersion` count, each formatted as two
            // digits. Example: "3.7.1" gives "0307". Unparsable parts stay 0.
            int majorVersion = 0;
            int minorVersion = 0;
            try
            {
                if (!string.IsNullOrEmpty(appVersion))
                {
                    string[] versionParts = appVersion.Split('.');
                    if (versionParts.Length > 0) int.TryParse(versionParts[0], out majorVersion);
                    if (versionParts.Length > 1) int.TryParse(versionParts[1], out minorVersion);
                }

                string fileName = Path.GetFileName(_pdfSourcePath ?? "") ?? "";
                int pageCount = pageFiles != null ? pageFiles.Length : 0;
                string expDateStr = FeatureGate.REGISTERED_FEATURE_EXPIRATION_DATE.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                eventCodeParam = "eventCode=EasyPdf";
                // Fields are joined with ';': version, feature name, source file name, page count,
                // `MAX_PAGES` as three digits, and the feature expiry date.
                eventNote = majorVersion.ToString("00") + minorVersion.ToString("00") + ";" +
                           featureName + ";" +
                           fileName + ";" +
                           pageCount.ToString() + ";" +
                           MAX_PAGES.ToString("000") + ";" +
                           "(Reg feature exp on " + expDateStr + ")";

                // The request runs on a background thread, so the UI does not wait for it and the
                // thread does not keep the process alive at exit.
                Thread trackingThread = new Thread(DoTracking);
                trackingThread.IsBackground = true;
                trackingThread.Start();
            }
            catch { } // Silent catch for tracking errors
        }

        /// <summary>
        /// Reads the event fields set by `TrackPdfFeature`, builds the query string from them and
        /// the extra parameters made from `eventNote`, and sends it. Errors are swallowed.
        /// </summary>
        private void DoTracking()
        {
            try
            {
                String trackingUrl = "https://companion.vendor.example/api/appevent?";
                // Add event code
                trackingUrl += eventCodeParam;
                // Add additional params
                vxInventory.Inventory_Standard access = new vxInventory.Inventory_Standard(eventNote);
                trackingUrl += access.getAdditionalParamsForGetMethod();
                this.sendGetRequest(trackingUrl);
            }
            catch { }
        }

        /// <summary>
        /// Sends a GET on the shared `client`. The response text is not used, and any exception is
        /// swallowed inside the method, so the `async void` never throws to its caller.
        /// </summary>
        private async void sendGetRequest(String trackingUrl)
        {
            try
            {
                string responseBody = await client.GetStringAsync(trackingUrl);
            }
            catch { }
        }
        #endregion

        #region User guide
        private void OpenUserGuide()
        {
            try
            {
                // The address is handed to the shell, which opens it in the default handler.
                System.Diagnostics.Process.Start(@"http://go.vendor.example/calnodex");
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not open User Guide:\n" + e.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion


        #region Font picker (main)

        /// <summary>
        /// Fills the family list with entries from `PopularOfficeFonts` that are installed, in list
        /// order, matched case-insensitively. When none are installed, "Arial" is added so the list
        /// is never empty.
        /// </summary>
        private void PopulatePopularFontFamilies()
        {
            cmbMainFontFamily.Items.Clear();
            var installed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var col = new System.Drawing.Text.InstalledFontCollection())
            {
                foreach (var ff in col.Families)
                    installed.Add(ff.Name);
            }
            foreach (string name in PopularOfficeFonts)
            {
                if (installed.Contains(name))
                    cmbMainFontFamily.Items.Add(name);
            }
            if (cmbMainFontFamily.Items.Count == 0)
                cmbMainFontFamily.Items.Add("Arial");
        }

        private void LoadFontSettingsFromRegistry()
        {
            // A stored family that is not in the list falls back to the first entry.
            string fam = vxFormUtil.ReadOneItemFromRegistry(REG_FONT_FAMILY, "Arial") ?? "Arial";
            if (cmbMainFontFamily.Items.Contains(fam))
                cmbMainFontFamily.SelectedItem = fam;
            else if (cmbMainFontFamily.Items.Count > 0)
                cmbMainFontFamily.SelectedIndex = 0;

            decimal size;
            // The stored size is clamped to the control's range, because setting `Value` outside
            // `Minimum`..`Maximum` throws. An unparsable value leaves the current size.
            if (decimal.TryParse(vxFormUtil.ReadOneItemFromRegistry(REG_FONT_SIZE, "12"), out size))
            {
                if (size < nudMainFontSize.Minimum)
                    size = nudMainFontSize.Minimum;
                if (size > nudMainFontSize.Maximum)
                    size = nudMainFontSize.Maximum;
                nudMainFontSize.Value = size;
            }

            // Style flags are stored as "1" or "0". Any other value reads as off.
            _mainBold = string.Equals(vxFormUtil.ReadOneItemFromRegistry(REG_FONT_BOLD, "0"), "1", StringComparison.Ordinal);
            _mainItalic = string.Equals(vxFormUtil.ReadOneItemFromRegistry(REG_FONT_ITALIC, "0"), "1", StringComparison.Ordinal);
            _mainUnderline = string.Equals(vxFormUtil.ReadOneItemFromRegistry(REG_FONT_UNDERLINE, "0"), "1", StringComparison.Ordinal);
            // The button colour shows each flag's state.
            btnMainBold.BackColor = _mainBold ? Color.LightSteelBlue : SystemColors.Control;
            btnMainItalic.BackColor = _mainItalic ? Color.LightSteelBlue : SystemColors.Control;
            btnMainUnderline.BackColor = _mainUnderline ? Color.LightSteelBlue : SystemColors.Control;
        }

        private void SaveFontSettingsToRegistry()
        {
            try
            {
                // With no selection, "Arial" is stored. Registry write errors are ignored.
                string fam = cmbMainFontFamily.SelectedItem as string ?? "Arial";
                vxFormUtil.WriteOneItemToRegistry(REG_FONT_FAMILY, fam);
                vxFormUtil.WriteOneItemToRegistry(REG_FONT_SIZE, nudMainFontSize.Value.ToString());
                vxFormUtil.WriteOneItemToRegistry(REG_FONT_BOLD, _mainBold ? "1" : "0");
                vxFormUtil.WriteOneItemToRegistry(REG_FONT_ITALIC, _mainItalic ? "1" : "0");
                vxFormUtil.WriteOneItemToRegistry(REG_FONT_UNDERLINE, _mainUnderline ? "1" : "0");
            }
            catch { }
        }

        // Each style button flips its flag, shows it as the button colour and stores it at once,
        // like the font family and size. The canvas is redrawn only while a text entry is live,
        // and the focus goes back to the page then, so a typed space does not click the button.
        private void btnMainBold_Click(object sender, EventArgs e)
        {
            _mainBold = !_mainBold;
            btnMainBold.BackColor = _mainBold ? Color.LightSteelBlue : SystemColors.Control;
            SaveFontSettingsToRegistry();
            if (_mainTextActive) { pbMain.Invalidate(); FocusPageKeepScroll(); }
        }

        private void btnMainItalic_Click(object sender, EventArgs e)
        {
            _mainItalic = !_mainItalic;
            btnMainItalic.BackColor = _mainItalic ? Color.LightSteelBlue : SystemColors.Control;
            SaveFontSettingsToRegistry();
            if (_mainTextActive) { pbMain.Invalidate(); FocusPageKeepScroll(); }
        }

        private void btnMainUnderline_Click(object sender, EventArgs e)
        {
            _mainUnderline = !_mainUnderline;
            btnMainUnderline.BackColor = _mainUnderline ? Color.LightSteelBlue : SystemColors.Control;
            SaveFontSettingsToRegistry();
            if (_mainTextActive) { pbMain.Invalidate(); FocusPageKeepScroll(); }
        }

        #endregion


        /// <summary>
        /// Adds every page of a chosen PDF before the current page or at the end, after checking
        /// the page limits.
        /// </summary>
        private void InsertOrAppendFromPdf(bool insertBeforeCurrent)
        {
            if (!EnsurePageSessionFolder())
                return;

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = insertBeforeCurrent ? "Select PDF to insert before current page" : "Select PDF to append";
                ofd.Filter = "PDF Documents|*.pdf";
                ofd.Multiselect = false;
                string initialDir = GetLastOpenFolder();
                if (!string.IsNullOrEmpty(initialDir))
                    ofd.InitialDirectory = initialDir;
                if (ofd.ShowDialog(this) != DialogResult.OK)
                    return;

                int pageCountAdd;
                try
                {
                    // The PDF is opened once just to count its pages, so the limits are checked
                    // before any rendering.
                    using (var peek = PdfiumViewer.PdfDocument.Load(ofd.FileName))
                        pageCountAdd = peek.PageCount;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to read PDF:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Both the per-PDF page limit and the room left in the document must allow the new
                // pages.
                if (!EnsurePdfPageCountAllowed(pageCountAdd))
                    return;
                if (!EnsureRoomForMorePages(pageCountAdd))
                    return;

                TrackPdfFeature(insertBeforeCurrent ? "Insert (PDF)" : "Append (PDF)");
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // Rendering numbers the new files after the existing pages, and `nextNum`
                    // comes back advanced past them.
                    int nextNum = (pageFiles?.Length ?? 0) + 1;
                    var added = RenderPdfPagesToSession(ofd.FileName, ref nextNum);
                    if (added.Count == 0)
                    {
                        MessageBox.Show("No pages found in the selected PDF.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // The pages are inserted as one undo step and the first new page is shown.
                    ApplyInsertedPages(added, insertBeforeCurrent, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to add PDF pages:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        private List<string> RenderPdfPagesToSession(string pdfPath, ref int nextNum)
        {
            // Renders every page of the PDF as a working PNG numbered from nextNum, in page order.
            var added = new List<string>();
            using (var doc = PdfiumViewer.PdfDocument.Load(pdfPath))
            {
                int count = doc.PageCount;
                BeginStatusProgress(count);
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        ReportStatusProgress(i + 1, count, string.Format(
                            "Loading pages {0} of {1}.... / Đang tải trang {2} / {3}....", i + 1, count, i + 1, count));
                        // Each page is rendered at the working DPI on both axes, so the file's
                        // pixel size follows the page size at that DPI.
                        using (Image img = doc.Render(i, PdfPageRenderDpi, PdfPageRenderDpi, PdfiumViewer.PdfRenderFlags.CorrectFromDpi))
                        {
                            string dest = PdfWorkingPagePath(_pdfTempFolder, nextNum);
                            SavePngWithDpi(img, dest, PdfPageRenderDpi);
                            added.Add(dest);
                            nextNum++;
                        }
                    }
                }
                finally
                {
                    // The progress display is ended even when a page fails to render.
                    EndStatusProgress();
                }
            }
            return added;
        }

        /// <summary>
        /// Puts new page files before the current page (or at the end), renumbers the working files
        /// and shows the first new page.
        /// </summary>
        private void ApplyInsertedPages(List<string> newPagePaths, bool insertBeforeCurrent, bool recordUndo)
        {
            if (newPagePaths == null || newPagePaths.Count == 0)
                return;
            // A missing page list counts as empty, so the new pages become the whole document.
            var list = new List<string>(pageFiles ?? new string[0]);
            // Callers may set pageIndex to the page count to insert after the last page.
            int insertAt = insertBeforeCurrent ? Math.Max(0, Math.Min(pageIndex, list.Count)) : list.Count;
            list.InsertRange(insertAt, newPagePaths);
            pageFiles = list.ToArray();
            InvalidateImageSourceMap();
            // An image session that gains pages becomes a PDF session, so Save writes every page
            // to a PDF instead of writing the shown page over one of the original images.
            _isPdf = true;
            lbImages.IsPdf = true;
            // The first new page becomes the shown page. Renumbering updates `active` to its new
            // name.
            string active = pageFiles[insertAt];
            RenamePageFilesInOrder(ref pageFiles, ref active);
            // Index and path are set before SetFiles, so the selection change it raises finds the
            // page already current and flushes nothing onto a renamed file.
            pageIndex = Array.IndexOf(pageFiles, active);
            imageFullPath = active;
            lbImages.SetFiles(pageFiles, pageIndex);
            navigating = true;
            try { LoadImageFromPath(pageFiles[pageIndex]); }
            finally { navigating = false; }
            lbImages.EnsureIndexVisible(pageIndex);
            // Undo gets the position and count, which are enough to remove the same block.
            if (recordUndo)
                PushUndoEntry(new InsertPagesUndoEntry(insertAt, newPagePaths.Count));
            MarkDocumentDirty();
        }

        /// <summary>
        /// Adds each chosen image as a page before the current page or at the end.
        /// </summary>
        private void InsertOrAppendFromImages(bool insertBeforeCurrent)
        {
            if (!EnsurePageSessionFolder())
                return;

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = insertBeforeCurrent ? "Select image(s) to insert before current page" : "Select image(s) to append";
                ofd.Filter = "Image Files|*.png;*.jpg;*.jpeg;*.bmp";
                ofd.Multiselect = true;
                string initialDir = GetLastOpenFolder();
                if (!string.IsNullOrEmpty(initialDir))
                    ofd.InitialDirectory = initialDir;
                if (ofd.ShowDialog(this) != DialogResult.OK)
                    return;
                // The room check counts every selected file before any is written.
                if (!EnsureRoomForMorePages(ofd.FileNames.Length))
                    return;

                TrackPdfFeature(insertBeforeCurrent ? "Insert (Images)" : "Append (Images)");
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // Each image becomes a working PNG at the render DPI, numbered after the
                    // existing pages, in the order the dialog returns them.
                    int nextNum = (pageFiles?.Length ?? 0) + 1;
                    var added = new List<string>();
                    foreach (string f in ofd.FileNames)
                    {
                        string dest = PdfWorkingPagePath(_pdfTempFolder, nextNum++);
                        using (Bitmap bmp = LoadBitmapUnlocked(f))
                        {
                            SavePngWithDpi(bmp, dest, PdfPageRenderDpi);
                        }
                        added.Add(dest);
                    }
                    ApplyInsertedPages(added, insertBeforeCurrent, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to add images:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Adds one white page, sized like the shown page, before the current page or at the end.
        /// </summary>
        private void InsertOrAppendBlankPage(bool insertBeforeCurrent)
        {
            if (!EnsurePageSessionFolder())
                return;
            if (!EnsureRoomForMorePages(1))
                return;

            // The blank white page takes the size of the current page.
            string dest = PdfWorkingPagePath(_pdfTempFolder, (pageFiles?.Length ?? 0) + 1);
            // `EnsurePageSessionFolder` returns false when `originalImage` is null, so its size is
            // available here.
            using (Bitmap bmp = new Bitmap(originalImage.Width, originalImage.Height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.White);
                SavePngWithDpi(bmp, dest, PdfPageRenderDpi);
            }
            // The feature is reported before the insert, and only for PDF sessions.
            TrackPdfFeature(insertBeforeCurrent ? "Insert (Blank)" : "Append (Blank)");
            ApplyInsertedPages(new List<string> { dest }, insertBeforeCurrent, true);
            SetStatusTip(insertBeforeCurrent
                ? "Blank page inserted. / Đã chèn trang trắng."
                : "Blank page appended. / Đã nối trang trắng.");
        }
    }
}
