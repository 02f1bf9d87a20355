/*
 * Runs the document lifecycle of the main form: creating a blank page, opening, closing, tracking
 * unsaved changes, undo/redo and saving. The on-screen bitmap `originalImage` is the newest state
 * of the current page. `imageFullPath` and `pageFiles` point at working copies in a temp session
 * folder, and `_imageSourceFiles` maps those pages back to the user's originals in image sessions.
 * Saving always flushes `originalImage` to its working file first. It then either rebuilds a PDF
 * from the working pages or writes the edited pages back to their originals. Undo history is two
 * capped lists of entries that are replayed with `_undoApplying` set, so replays record no new
 * history.
 */
using PdfiumViewer;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace drasaTro
{
   public partial class MainForm : Form
    {
        /// <summary>
        /// Resets the session and opens a fresh white A4 page as an image document. It shows no
        /// save prompt; the dirty flag is cleared before the blank page loads.
        /// </summary>
        private void FileNewDocument()
        {
            if (_mainTextActive)
                CancelMainTextEntry();
            // The insert-image tool's bitmaps, placement flag and rectangle are cleared along with
            // the tool, so a half-placed image does not carry into the new page.
            if (_mainEditTool != MainEditTool.None)
            {
                _mainEditTool = MainEditTool.None;
                ClearInsertImageBitmaps();
                _mainInsertImagePlaced = false;
                _mainInsertImageRect = Rectangle.Empty;
                RefreshMainToolHighlights();
            }
            ClearSelection();
            ExitDivideMode();
            RememberRecentPage();
            ClearUndoRedoStacks();
            CleanupPdfTempFolder();
            _imageSourcePath = null;
            _imageSourceFiles = null;
            ClearDocumentDirty();

            // Every existing subfolder under the app temp root is deleted, including older session
            // folders and the undo-snapshot folder. The undo stacks were already cleared above.
            // Delete failures, such as a locked file, are ignored so the new page can still be
            // created.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), APP_NAME);
            Directory.CreateDirectory(root);
            foreach (string sub in Directory.GetDirectories(root))
            {
                try { Directory.Delete(sub, true); } catch { }
            }
            // A fresh GUID-named folder holds the blank page, so it never collides with a leftover
            // folder that could not be deleted.
            string newFolder = System.IO.Path.Combine(root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(newFolder);
            // A4 is 210 × 297 mm, converted to pixels at `PdfPageRenderDpi`. For example, at 150
            // dpi the width is 210 / 25.4 × 150 ≈ 1240.2, which rounds to 1240 px, and the height
            // is 297 / 25.4 × 150 ≈ 1753.9, which rounds to 1754 px.
            const float a4W150 = (float)(210.0 / 25.4 * PdfPageRenderDpi);
            const float a4H150 = (float)(297.0 / 25.4 * PdfPageRenderDpi);
            int wPx = (int)Math.Round(a4W150);
            int hPx = (int)Math.Round(a4H150);
            string tempPng = System.IO.Path.Combine(newFolder, "Untitled.png");
            using (Bitmap bmp = new Bitmap(wPx, hPx))
            {
                // Setting the resolution stores the render DPI in the saved PNG next to its pixel
                // size, so the physical A4 size can be recovered from the file.
                bmp.SetResolution(PdfPageRenderDpi, PdfPageRenderDpi);
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.White);
                bmp.Save(tempPng, ImageFormat.Png);
            }

            // The session is reset to image mode before the blank page loads, so LoadImageFromPath
            // treats it as a plain image and the old thumbnails and page list are dropped.
            _isPdf = false;
            lbImages.IsPdf = false;
            lbImages.SetFiles(null, -1);
            pageFiles = null;
            pageIndex = -1;
            LoadImageFromPath(tempPng);
            // The title is forced to "Untitled" because the page lives only in the app temp folder
            // and has no user file behind it.
            UpdateWindowTitle(forceUntitled: true);
            RefreshStatusSuggestion();
            RefreshMenuEnabledState();
        }

        /// <summary>
        /// Holding Ctrl reopens the last file path stored in the registry without showing the
        /// dialog. The save prompt runs first in both cases, so `LoadFileFromPath` is told not to
        /// prompt a second time.
        /// </summary>
        void OpenFileBrowseDialog()
        {
            if (!PromptSaveIfDirty())
                return;
            string lastFilePath = vxFormUtil.ReadOneItemFromRegistry("imageFullPath");
            if (Control.ModifierKeys.HasFlag(Keys.Control) && File.Exists(lastFilePath))
            {
                LoadFileFromPath(lastFilePath, promptIfDirty: false);
                return;
            }
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "All Supported Files|*.png;*.jpg;*.jpeg;*.bmp;*.pdf|Image Files|*.png;*.jpg;*.jpeg;*.bmp|PDF Files|*.pdf";
                string initialDir = GetLastOpenFolder();
                if (!string.IsNullOrEmpty(initialDir))
                    dlg.InitialDirectory = initialDir;
                if (dlg.ShowDialog() == DialogResult.OK)
                    LoadFileFromPath(dlg.FileName, promptIfDirty: false);
            }
        }

        /// <summary>
        /// Cuts the middle out of long paths and keeps `half` characters from each end around an
        /// ellipsis. For example, a 50-character path with `maxLen` 21 gives `half` = 10, so the
        /// result is 10 + 1 + 10 = 21 characters. With `maxLen` 20, `half` = 9 and the result is 19
        /// characters. Null, empty and short paths come back unchanged.
        /// </summary>
        static string ShortenPath(string path, int maxLen)
        {
            if (string.IsNullOrEmpty(path) || path.Length <= maxLen)
                return path;

            int half = (maxLen - 1) / 2;
            return path.Substring(0, half) + "…" + path.Substring(path.Length - half);
        }
        
        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveDocument();
        }
        
        /// <summary>
        /// Merge works on whole files, so any open image or PDF must be closed first. The user
        /// confirms the close, then gets the usual Yes/No/Cancel save choice. With nothing open,
        /// the merge dialog opens directly.
        /// </summary>
        void OpenMergePdfFiles()
        {
            // Captured at entry so the Merge use is recorded only when a PDF was open.
            bool pdfSession = _isPdf;
            if (originalImage != null || _isPdf)
            {
                if (ShowConfirm("Merge works on whole PDF files and will close the document you are editing.\n\nClose the current document and open Merge?\n\nChức năng Nối PDF làm việc ở cấp file và sẽ đóng tài liệu đang mở. Đóng và mở Merge?",
                        MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1)
                    != DialogResult.Yes)
                    return;
                if (_documentDirty)
                {
                    DialogResult dr = ShowConfirm("Save changes before closing?\n\nLưu thay đổi trước khi đóng?",
                        MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button1);
                    if (dr == DialogResult.Cancel)
                        return;
                    if (dr == DialogResult.Yes)
                    {
                        SaveDocument();
                        // A failed or cancelled save leaves the document dirty, so Merge stops
                        // rather than losing the edits.
                        if (_documentDirty)
                            return;
                    }
                }
                if (pdfSession)
                    TrackPdfFeature("Merge");
                // Closing here uses the session teardown without a second prompt, because
                // confirmation and saving were already handled above.
                CloseCurrentDocumentSession();
            }
            // The main window stays empty after the merge dialog closes; only the status
            // suggestion is refreshed.
            using (frmPdfMerge mp = new frmPdfMerge())
                mp.ShowDialog(this);
            RefreshStatusSuggestion();
        }

        /// <summary>
        /// Drops all per-document state without prompting: the picture, paths, page list, undo
        /// history, temp pages, dirty flag and document view. It then restores single-page display
        /// and refreshes every dependent menu and toolbar state.
        /// </summary>
        void CloseCurrentDocumentSession()
        {
            RememberRecentPage();
            ClearSelection();
            ExitDivideMode();
            if (_mainTextActive)
                CancelMainTextEntry();
            // The picture box is detached before the bitmap is disposed, so it never paints a
            // disposed image.
            pbMain.Image = null;
            originalImage?.Dispose();
            originalImage = null;
            imageFullPath = null;
            _imageSourcePath = null;
            _imageSourceFiles = null;
            pageFiles = null;
            pageIndex = -1;
            ClearUndoRedoStacks();
            CleanupPdfTempFolder();
            lbImages.SetFiles(null, -1);
            ClearDocumentDirty();
            TearDownDocView();
            // Single-page mode needs `pbMain` visible again after the document view is torn down.
            _pageDisplayMode = PageDisplayMode.SinglePage;
            if (pbMain != null)
                pbMain.Visible = true;
            UpdateViewModeMenuChecks();
            UpdateEditToolPanelVisibility();
            RefreshMainToolHighlights();
            RefreshMenuEnabledState();
            RefreshStatusSuggestion();
        }

        /// <summary>
        /// Asks to save before opening another file. Returns false if close/open should be cancelled.
        /// </summary>
        bool PromptSaveIfDirty()
        {
            // With nothing changed, or no document loaded, there is nothing to lose, so opening or
            // closing may go ahead.
            if (!_documentDirty)
                return true;
            if (originalImage == null && !_isPdf)
                return true;
            DialogResult r = ShowConfirm("Save changes before closing?\n\nLưu thay đổi trước khi đóng?",
                MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button1);
            if (r == DialogResult.Cancel)
                return false;
            if (r == DialogResult.Yes)
            {
                // `SaveDocument` reports failure only by leaving the document dirty. Errors show
                // their own message box and a cancelled Save As changes nothing, so a still-dirty
                // document cancels the close or open.
                SaveDocument();
                if (_documentDirty)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// With no document loaded it closes straight away. Otherwise the save prompt decides, and
        /// Cancel leaves everything open.
        /// </summary>
        void CloseCurrentDocumentWithPrompt()
        {
            if (originalImage == null && !_isPdf)
            {
                CloseCurrentDocumentSession();
                return;
            }
            if (!PromptSaveIfDirty())
                return;
            CloseCurrentDocumentSession();
        }

        /// <summary>
        /// Shows or hides the toolbar parts to match full-screen mode and whether a document is
        /// loaded. The actual-size zoom button is hidden here in every case. The toolbar label is
        /// hidden while actual-size zoom is on.
        /// </summary>
        void UpdateEditToolPanelVisibility()
        {
            // Full screen keeps the toolbar hidden while pages are loaded.
            if (mainEditToolPanel != null)
                mainEditToolPanel.Visible = !_fullScreen;
            bool hasDoc = originalImage != null;
            if (btnMainZoomFit != null)
                btnMainZoomFit.Visible = hasDoc;
            if (btnMainZoomActual != null)
                btnMainZoomActual.Visible = false;
            if (lblToolbar != null)
                lblToolbar.Visible = hasDoc && !_mainZoomActual;
            UpdateSaveButtonState();
        }

        void ShowRegisterHelpDialog()
        {
            // Informational only; the grant length comes from `FeatureGate.GrantDurationDays` and
            // is inserted into both language versions of the text.
            MessageBox.Show(
                "Features marked with (*) require Registration.\n\n" +
                "Access lasts " + FeatureGate.GrantDurationDays + " days. Planned ways to register:\n" +
                "1. Provide your email, receive a one-time password (OTP), then use (*) features.\n" +
                "2. Share a link of our choosing on Facebook or Zalo, send back that post URL; we will check that the share is valid, then grant access.\n\n" +
                "Các tính năng đánh dấu (*) cần Đăng ký (" + FeatureGate.GrantDurationDays + " ngày).\n" +
                "Dự kiến: (1) email + OTP, hoặc (2) chia sẻ link trên Facebook/Zalo rồi gửi URL bài đăng để xác nhận.",
                "Register (*)",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        void ShowPaidFeaturesHelpDialog()
        {
            MessageBox.Show(
                "Features marked with (**) require a Paid / Pro plan.\n" +
                "Pro tools run on EasyPdf Web (upload → process → download).\n\n" +
                "Payment period (e.g. 1 year, then renew) will be finalized later.\n\n" +
                "Các tính năng đánh dấu (**) cần gói trả phí (Pro trên web). Thời hạn thanh toán sẽ công bố sau.",
                "Paid (**)",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Picks the file name in this order: forced "Untitled"; the PDF's source file name; the
        /// image's source file name when it is outside app temp; or "Untitled" for a loaded image
        /// that exists only in temp. A PDF with no source path gets just the base title. For
        /// example, page index 2 of 10 pages in a dirty session gives `... @ "scan.png" (3/10) *`.
        /// </summary>
        void UpdateWindowTitle(bool forceUntitled = false)
        {
            string name = null;
            if (forceUntitled)
                name = "Untitled";
            else if (_isPdf && !string.IsNullOrEmpty(_pdfSourcePath))
                name = Path.GetFileName(_pdfSourcePath);
            else if (!_isPdf)
            {
                string src = GetCurrentImageSourcePath();
                if (!string.IsNullOrEmpty(src) && !IsPathUnderAppTemp(src))
                    name = Path.GetFileName(src);
                else if (originalImage != null)
                    name = "Untitled";
            }

            string baseTitle = AppNameAndVersion;
            string titleSuffix = _documentDirty ? " *" : "";
            if (string.IsNullOrEmpty(name))
            {
                Text = baseTitle;
                return;
            }
            // Actual filename in title @ "file.ext" (page/pageCount)
            string title = baseTitle + " @ \"" + name + "\"";
            if (pageFiles != null && pageFiles.Length > 0)
            {
                // `Math.Max` makes a `pageIndex` of -1 display as page 1 rather than 0.
                int idx = Math.Max(1, pageIndex + 1);
                title += " (" + idx + "/" + pageFiles.Length + ")";
            }
            Text = title + titleSuffix;
        }
        /// <summary>
        /// Falls back to `APP_NAME` when `appTitle` is empty, and adds " v" plus `appVersion` only
        /// when a version string exists.
        /// </summary>
        string AppNameAndVersion
        {
            get
            {
                string name = string.IsNullOrEmpty(appTitle) ? APP_NAME : appTitle;
                if (string.IsNullOrEmpty(appVersion))
                    return name;
                return name + " v" + appVersion;
            }
        }
        /// <summary>
        /// Uses the same naming rules as the window title, with one difference: a PDF with no
        /// source path falls through to the image-path and "Untitled" checks. Returns null when
        /// nothing is open.
        /// </summary>
        string CurrentDocumentFileName()
        {
            if (_isPdf && !string.IsNullOrEmpty(_pdfSourcePath))
                return Path.GetFileName(_pdfSourcePath);
            string src = GetCurrentImageSourcePath();
            if (!string.IsNullOrEmpty(src) && !IsPathUnderAppTemp(src))
                return Path.GetFileName(src);
            if (originalImage != null)
                return "Untitled";
            return null;
        }
        /// <summary>
        /// Confirmation prompts name the affected file, followed by a blank line, so the user can
        /// see which document will be closed or saved.
        /// </summary>
        string ConfirmMessage(string body)
        {
            string fileName = CurrentDocumentFileName();
            if (string.IsNullOrEmpty(fileName))
                return body;
            return fileName + Environment.NewLine + Environment.NewLine + body;
        }
        DialogResult ShowConfirm(string body, MessageBoxButtons buttons,
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            return MessageBox.Show(this, ConfirmMessage(body), AppNameAndVersion,
                buttons, MessageBoxIcon.Question, defaultButton);
        }

        /// <summary>
        /// Save is enabled only when a document is loaded and has unsaved changes. The toolbar
        /// button is hidden entirely when no document is loaded.
        /// </summary>
        void UpdateSaveButtonState()
        {
            bool hasDoc = originalImage != null;
            miFileSave.Enabled = hasDoc && _documentDirty;
            if (btnSave == null)
                return;
            btnSave.Visible = hasDoc;
            btnSave.Enabled = hasDoc && _documentDirty;
        }

        void MarkDocumentDirty()
        {
            MarkDocumentDirty(pageIndex);
        }

        /// <summary>
        /// Sets the dirty flag and, in image-folder sessions, records which original file the given
        /// page came from, so Save can write back just that file.
        /// </summary>
        void MarkDocumentDirty(int dirtyPage)
        {
            _documentDirty = true;
            TrackDirtyImagePage(dirtyPage);
            UpdateWindowTitle();
            UpdateSaveButtonState();
            RefreshStatusSuggestion();
        }

        /// <summary>Page structure changed (delete/rotate/insert pages): every image page must be saved on Save.</summary>
        void MarkAllImagePagesDirty()
        {
            // In PDF sessions only the flag is set, because saving rebuilds the whole PDF anyway.
            // In image sessions every page's original is queued for writing.
            _documentDirty = true;
            if (!_isPdf && _imageSourceFiles != null)
            {
                for (int i = 0; i < _imageSourceFiles.Length; i++)
                    TrackDirtyImagePage(i);
            }
            UpdateWindowTitle();
            UpdateSaveButtonState();
            RefreshStatusSuggestion();
        }

        /// <summary>
        /// Out-of-range indexes, PDF sessions and pages whose "original" lies under app temp are
        /// ignored. Temp-only pages have no user file to overwrite.
        /// </summary>
        void TrackDirtyImagePage(int idx)
        {
            if (_isPdf || _imageSourceFiles == null)
                return;
            if (idx < 0 || idx >= _imageSourceFiles.Length)
                return;
            string orig = _imageSourceFiles[idx];
            if (!string.IsNullOrEmpty(orig) && !IsPathUnderAppTemp(orig))
                _dirtyImageOriginals.Add(orig);
        }

        /// <summary>
        /// Clearing the collection together with the flag makes the next save write only the
        /// originals edited after this point.
        /// </summary>
        void ClearDocumentDirty()
        {
            _documentDirty = false;
            _dirtyImageOriginals.Clear();
            UpdateWindowTitle();
            UpdateSaveButtonState();
            RefreshStatusSuggestion();
        }

        /// <summary>
        /// Each entry is disposed before the lists are emptied. A failure in one entry's Dispose is
        /// swallowed so the rest still release their snapshots.
        /// </summary>
        void ClearUndoRedoStacks()
        {
            foreach (UndoEntry e in _undoStack)
                try { e.Dispose(); } catch { }
            foreach (UndoEntry e in _redoStack)
                try { e.Dispose(); } catch { }
            _undoStack.Clear();
            _redoStack.Clear();
            UpdateUndoRedoMenuState();
        }

        /// <summary>
        /// Used when a new edit is pushed: new history makes the redo branch unreachable, so its
        /// entries are disposed.
        /// </summary>
        void ClearRedoStackOnly()
        {
            foreach (UndoEntry e in _redoStack)
                try { e.Dispose(); } catch { }
            _redoStack.Clear();
        }

        void UpdateUndoRedoMenuState()
        {
            if (miEditUndo != null)
                miEditUndo.Enabled = _undoStack.Count > 0;
            if (miEditRedo != null)
                miEditRedo.Enabled = _redoStack.Count > 0;
        }

        /// <summary>
        /// Snapshots go into the fixed `undo-snapshots` subfolder of the app temp root.
        /// `FileNewDocument` deletes that subfolder along with the other session folders.
        /// </summary>
        string EnsureUndoSnapshotFolder()
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), APP_NAME, "undo-snapshots");
            Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>
        /// Returns a copy of the page file under a new GUID name. It returns null when there is no
        /// file to copy, and callers then push no undo entry.
        /// </summary>
        string CreateUndoSnapshotFromFile(string sourcePath)
        {
            if (string.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath))
                return null;
            string snap = System.IO.Path.Combine(EnsureUndoSnapshotFolder(), Guid.NewGuid().ToString("N") + ".jpg");
            File.Copy(sourcePath, snap, true);
            return snap;
        }

        /// <summary>
        /// Encodes the bitmap as JPEG at the working DPI, so a restored snapshot keeps the same
        /// resolution stamp as the working pages.
        /// </summary>
        string CreateUndoSnapshotFromBitmap(Bitmap bmp)
        {
            if (bmp == null)
                return null;
            string snap = System.IO.Path.Combine(EnsureUndoSnapshotFolder(), Guid.NewGuid().ToString("N") + ".jpg");
            SaveJpegWithDpi(bmp, snap, GetWorkingImageDpi());
            return snap;
        }

        void PushUndoEntry(UndoEntry entry)
        {
            // Entries that arrive while an undo or redo is being applied are disposed instead of
            // stored, so replaying history never records new history.
            if (entry == null || _undoApplying)
            {
                entry?.Dispose();
                return;
            }
            _undoStack.Add(entry);
            // The oldest entries sit at index 0 and are disposed first. For example, if
            // `MaxUndoLevels` were 20, the 21st push would drop the first entry.
            while (_undoStack.Count > MaxUndoLevels)
            {
                try { _undoStack[0].Dispose(); } catch { }
                _undoStack.RemoveAt(0);
            }
            ClearRedoStackOnly();
            UpdateUndoRedoMenuState();
        }

        /// <summary>Captures current page snapshot before a rotate/insert edit (content undo).</summary>
        void CaptureUndoPoint()
        {
            if (_undoApplying || originalImage == null)
                return;
            try
            {
                int idx = pageIndex;
                // In a multi-page session the on-screen bitmap is flushed first, so the snapshot
                // matches what the user sees rather than an older working file. A flush failure is
                // ignored and the file is copied as it stands.
                if (pageFiles != null && pageFiles.Length > 0 && pageIndex >= 0 && pageIndex < pageFiles.Length)
                {
                    try { FlushCurrentPageToWorkingFile(); } catch { }
                    string snap = CreateUndoSnapshotFromFile(pageFiles[pageIndex]);
                    if (snap != null)
                        PushUndoEntry(new PageContentUndoEntry(idx, snap));
                }
                else
                {
                    // A single image with no page list is snapshotted from the bitmap itself and
                    // recorded as page 0.
                    string snap = CreateUndoSnapshotFromBitmap(originalImage ?? new Bitmap(originalImage));
                    if (snap != null)
                        PushUndoEntry(new PageContentUndoEntry(0, snap));
                }
            }
            catch { }
        }

        /// <summary>Saves the given bitmap as an undo snapshot (pre-change) and pushes a content undo entry.</summary>
        void CaptureUndoPointFromBitmap(Bitmap before)
        {
            // The caller passes the bitmap as it was before the change. The entry is tied to the
            // current page, or to page 0 when there is no valid page list.
            if (_undoApplying || before == null)
                return;
            try
            {
                string snap = CreateUndoSnapshotFromBitmap(before);
                if (snap == null)
                    return;
                int idx = (pageFiles != null && pageIndex >= 0 && pageIndex < pageFiles.Length) ? pageIndex : 0;
                PushUndoEntry(new PageContentUndoEntry(idx, snap));
            }
            catch { }
        }

        void PerformUndo()
        {
            if (_undoStack.Count == 0)
                return;
            // The flag stays set while the entry replays, so page reloads triggered by `Undo`
            // cannot push entries; `finally` clears it even if the replay throws.
            _undoApplying = true;
            try
            {
                // The newest entry is taken from the end of the list, applied, and then moved onto
                // the redo list under the same size cap.
                UndoEntry e = _undoStack[_undoStack.Count - 1];
                _undoStack.RemoveAt(_undoStack.Count - 1);
                e.Undo(this);
                _redoStack.Add(e);
                while (_redoStack.Count > MaxUndoLevels)
                {
                    try { _redoStack[0].Dispose(); } catch { }
                    _redoStack.RemoveAt(0);
                }
                ClearSelection();
                // After an undo the document counts as changed, even when it returns to its last
                // saved state.
                MarkDocumentDirty();
                UpdateUndoRedoMenuState();
                SetStatusTip("Undo. / Hoàn tác.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Undo failed: " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                _undoApplying = false;
            }
        }

        /// <summary>
        /// The mirror of `PerformUndo`: it replays the newest redo entry, moves it back onto the
        /// capped undo list and marks the document dirty.
        /// </summary>
        void PerformRedo()
        {
            if (_redoStack.Count == 0)
                return;
            _undoApplying = true;
            try
            {
                UndoEntry e = _redoStack[_redoStack.Count - 1];
                _redoStack.RemoveAt(_redoStack.Count - 1);
                e.Redo(this);
                _undoStack.Add(e);
                while (_undoStack.Count > MaxUndoLevels)
                {
                    try { _undoStack[0].Dispose(); } catch { }
                    _undoStack.RemoveAt(0);
                }
                ClearSelection();
                MarkDocumentDirty();
                UpdateUndoRedoMenuState();
                SetStatusTip("Redo. / Làm lại.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Redo failed: " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                _undoApplying = false;
            }
        }

        /// <summary>
        /// Clamps the focus into range, so 7 with 5 pages becomes 4 and -1 becomes 0. It then shows
        /// that page and rebinds the thumbnail list. `navigating` is set only for the load and
        /// reset in `finally`.
        /// </summary>
        void ReloadPagesAfterStructuralUndo(int focusIdx)
        {
            if (pageFiles == null || pageFiles.Length == 0)
                return;
            if (focusIdx < 0) focusIdx = 0;
            if (focusIdx >= pageFiles.Length) focusIdx = pageFiles.Length - 1;
            pageIndex = focusIdx;
            imageFullPath = pageFiles[pageIndex];
            lbImages.SetFiles(pageFiles, pageIndex);
            navigating = true;
            try { LoadImageFromPath(pageFiles[pageIndex]); }
            finally { navigating = false; }
            lbImages.EnsureIndexVisible(pageIndex);
        }

        /// <summary>
        /// Overwrites the working page file with its snapshot. It reloads the picture only when
        /// that page is on screen; other pages just get a new thumbnail. Bad indexes and missing
        /// snapshots are ignored.
        /// </summary>
        void RestorePageFileFromSnapshot(int pageIdx, string snapshotPath)
        {
            if (pageFiles == null || pageIdx < 0 || pageIdx >= pageFiles.Length)
                return;
            if (string.IsNullOrEmpty(snapshotPath) || !File.Exists(snapshotPath))
                return;
            File.Copy(snapshotPath, pageFiles[pageIdx], true);
            if (pageIdx == pageIndex)
            {
                navigating = true;
                try { LoadImageFromPath(pageFiles[pageIdx]); }
                finally { navigating = false; }
            }
            try { lbImages.RefreshThumbnail(pageIdx); } catch { }
        }

        string[] SnapshotAllPagesInOrder()
        {
            if (pageFiles == null || pageFiles.Length == 0)
                return new string[0];
            // Flushing first makes the current page's snapshot include unsaved on-screen edits.
            // The entry for a missing page file is null.
            try { FlushCurrentPageToWorkingFile(); } catch { }
            string[] snaps = new string[pageFiles.Length];
            for (int i = 0; i < pageFiles.Length; i++)
                snaps[i] = CreateUndoSnapshotFromFile(pageFiles[i]);
            return snaps;
        }

        /// <summary>
        /// Rebuilds the page list from snapshots in the session folder and skips null or missing
        /// ones, so the new list can be shorter than `snaps`. Each name uses the snapshot's
        /// position: index 0 becomes "Page-001", index 11 becomes "Page-012".
        /// </summary>
        void RestoreAllPagesFromSnapshots(string[] snaps, int focusIdx)
        {
            if (snaps == null || snaps.Length == 0)
                return;
            if (!EnsurePageSessionFolder())
                return;
            List<string> newFiles = new List<string>();
            for (int i = 0; i < snaps.Length; i++)
            {
                if (string.IsNullOrEmpty(snaps[i]) || !File.Exists(snaps[i]))
                    continue;
                string dest = System.IO.Path.Combine(_pdfTempFolder, string.Format("Page-{0:D3}{1}", i + 1, PdfWorkingPageExt));
                File.Copy(snaps[i], dest, true);
                newFiles.Add(dest);
            }
            pageFiles = newFiles.ToArray();
            // The focused file is passed by reference through the renaming, so focus stays on the
            // same page after its name changes, and `IndexOf` finds its new position.
            string currentPath = pageFiles[Math.Max(0, Math.Min(focusIdx, pageFiles.Length - 1))];
            RenamePageFilesInOrder(ref pageFiles, ref currentPath);
            ReloadPagesAfterStructuralUndo(Array.IndexOf(pageFiles, currentPath));
        }

        /// <summary>
        /// Writes back to the current source. A PDF is rebuilt from its working pages; an image
        /// session writes its edited originals. Untitled or temp-only documents go through Save As
        /// instead. Errors show a message and leave the dirty flag set, which `PromptSaveIfDirty`
        /// reads as failure.
        /// </summary>
        void SaveDocument()
        {
            if (originalImage == null || string.IsNullOrEmpty(imageFullPath))
                return;
            if (_isPdf)
            {
                if (string.IsNullOrEmpty(_pdfSourcePath))
                {
                    // No `ClearDocumentDirty` here, because `SaveDocumentAs` clears the flag
                    // itself when it succeeds.
                    SaveDocumentAs(showSuccess: true);
                    return;
                }
            }
            else
            {
                string src = GetCurrentImageSourcePath();
                if (string.IsNullOrEmpty(src) || IsPathUnderAppTemp(src))
                {
                    SaveDocumentAs(showSuccess: true);
                    return;
                }
            }

            try
            {
                FlushCurrentPageToWorkingFile();
                if (_isPdf)
                    RebuildPdfFromTempFolder(_pdfSourcePath);
                else
                {
                    string dest = GetCurrentImageSourcePath();
                    if (string.IsNullOrEmpty(dest) || IsPathUnderAppTemp(dest))
                    {
                        SaveDocumentAs(showSuccess: true);
                        return;
                    }
                    BeginLongOpCursor();
                    // False means there was no folder session or no dirty original was written.
                    // The on-screen image is then saved to the current source path instead, and
                    // the page mapping and recent-file list follow it.
                    if (!SaveModifiedFolderImages(dest))
                    {
                        SaveWorkingImage(originalImage, dest);
                        _imageSourcePath = dest;
                        if (_imageSourceFiles != null && pageIndex >= 0 && pageIndex < _imageSourceFiles.Length)
                            _imageSourceFiles[pageIndex] = dest;
                        vxFormUtil.WriteOneItemToRegistry("imageFullPath", dest);
                        AddRecentFile(dest);
                        UpdateWindowTitle();
                    }
                }

                // Reached only after a successful write; an exception skips it, so the document
                // stays dirty.
                ClearDocumentDirty();
                if (pageIndex >= 0 && pageFiles != null && pageIndex < pageFiles.Length)
                    lbImages.RefreshThumbnail(pageIndex);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save failed: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on every path, including paths where `BeginLongOpCursor` was never called.
                FinishLongOpUi();
            }
        }

        /// <summary>
        /// Save / Save As flow:
        ///   - PDF session : Save As .pdf → rebuild PDF from the edited page images.
        ///   - Image → PDF : convert to a multi-page PDF
        ///   - Otherwise   : plain image export
        /// </summary>
        bool SaveDocumentAs(string suggestedFileName = null, bool showSuccess = true)
        {
            if (originalImage == null || string.IsNullOrEmpty(imageFullPath))
                return false;

            try
            {
                // The edits must be flushed to the working page files, because both the PDF
                // rebuild and image export read from them.
                FlushCurrentPageToWorkingFile();

                string dest;
                if (_isPdf)
                {
                    using (SaveFileDialog dlg = new SaveFileDialog())
                    {
                        dlg.Title = "Save PDF As";
                        dlg.Filter = "PDF Document|*.pdf";
                        dlg.DefaultExt = "pdf";
                        dlg.AddExtension = true;
                        dlg.FileName = !string.IsNullOrEmpty(suggestedFileName)
                            ? suggestedFileName
                            : (!string.IsNullOrEmpty(_pdfSourcePath) ? Path.GetFileName(_pdfSourcePath) : "Untitled.pdf");
                        string initialDir = !string.IsNullOrEmpty(_pdfSourcePath)
                            ? Path.GetDirectoryName(_pdfSourcePath)
                            : GetLastOpenFolder();
                        if (!string.IsNullOrEmpty(initialDir) && Directory.Exists(initialDir))
                            dlg.InitialDirectory = initialDir;
                        if (dlg.ShowDialog(this) != DialogResult.OK)
                            return false;
                        dest = dlg.FileName;
                        // The dialog may return a name without the extension, so ".pdf" is forced
                        // onto it.
                        if (!dest.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                            dest += ".pdf";
                    }
                    RebuildPdfFromTempFolder(dest);
                    // From here the session follows the new file, so a later plain Save writes
                    // there.
                    _pdfSourcePath = dest;
                    vxFormUtil.WriteOneItemToRegistry("imageFullPath", dest);
                    AddRecentFile(dest);
                    UpdateWindowTitle();
                    if (showSuccess)
                        MessageBox.Show("PDF saved as:\n" + dest, "Save As", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    int filterIndex;
                    using (SaveFileDialog dlg = new SaveFileDialog())
                    {
                        dlg.Title = "Save As";
                        // FilterIndex matters: index 4 → PDF, indexes 1-3 → image format.
                        dlg.Filter = "PNG Image|*.png|JPEG Image|*.jpg;*.jpeg|Bitmap|*.bmp|PDF Document|*.pdf";
                        dlg.AddExtension = true;
                        string currentSource = GetCurrentImageSourcePath();
                        string curExt = System.IO.Path.GetExtension(currentSource ?? "").ToLowerInvariant();
                        // The default filter follows the current source's extension, compared in
                        // lower case. For example, "photo.JPEG" selects filter 2 (JPEG) and no
                        // source selects PNG.
                        if (curExt == ".jpg" || curExt == ".jpeg")
                        {
                            dlg.FilterIndex = 2;
                            dlg.DefaultExt = "jpg";
                        }
                        else if (curExt == ".bmp")
                        {
                            dlg.FilterIndex = 3;
                            dlg.DefaultExt = "bmp";
                        }
                        else if (curExt == ".pdf")
                        {
                            dlg.FilterIndex = 4;
                            dlg.DefaultExt = "pdf";
                        }
                        else
                        {
                            dlg.FilterIndex = 1;
                            dlg.DefaultExt = "png";
                        }
                        dlg.FileName = !string.IsNullOrEmpty(suggestedFileName)
                            ? suggestedFileName
                            : (!string.IsNullOrEmpty(currentSource) ? System.IO.Path.GetFileNameWithoutExtension(currentSource) : "Untitled");
                        string initialDir = !string.IsNullOrEmpty(currentSource)
                            ? System.IO.Path.GetDirectoryName(currentSource) : GetLastOpenFolder();
                        if (!string.IsNullOrEmpty(initialDir) && Directory.Exists(initialDir))
                            dlg.InitialDirectory = initialDir;
                        if (dlg.ShowDialog(this) != DialogResult.OK)
                            return false;
                        dest = dlg.FileName;
                        filterIndex = dlg.FilterIndex;
                    }
                    // Either the PDF filter or a name ending in ".pdf" produces a PDF. For
                    // example, typing "scan" under the PDF filter becomes "scan.pdf", and typing
                    // "scan.pdf" under the PNG filter also saves a PDF.
                    if (filterIndex == 4 || dest.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!dest.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                            dest += ".pdf";
                        RebuildPdfFromTempFolder(dest);
                        // Adopt PDF session so the user can keep editing pages and re-save.
                        _isPdf = true;
                        _pdfSourcePath = dest;
                        // Clearing the image-source fields sends later saves down the PDF branch,
                        // rebuilding this new file.
                        _imageSourcePath = null;
                        _imageSourceFiles = null;
                        lbImages.IsPdf = true;
                        vxFormUtil.WriteOneItemToRegistry("imageFullPath", dest);
                        AddRecentFile(dest);
                        UpdateWindowTitle();
                        RefreshMenuEnabledState();
                        if (showSuccess)
                            MessageBox.Show("PDF saved as:\n" + dest +
                                            (pageFiles != null && pageFiles.Length > 1
                                                ? string.Format("\n({0} pages)", pageFiles.Length) : ""),
                                "Save As", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        BeginLongOpCursor();
                        // Only the on-screen page's bitmap is written, and the session then points
                        // the current page at the new file.
                        SaveWorkingImage(originalImage, dest);
                        _imageSourcePath = dest;
                        if (_imageSourceFiles != null && pageIndex >= 0 && pageIndex < _imageSourceFiles.Length)
                            _imageSourceFiles[pageIndex] = dest;
                        vxFormUtil.WriteOneItemToRegistry("imageFullPath", dest);
                        AddRecentFile(dest);
                        UpdateWindowTitle();
                        if (showSuccess)
                            MessageBox.Show("Image saved as:\n" + dest, "Save As", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                ClearDocumentDirty();
                if (pageIndex >= 0 && pageFiles != null && pageIndex < pageFiles.Length)
                    lbImages.RefreshThumbnail(pageIndex);
                return true;
            }
            catch (Exception ex)
            {
                // Returning false tells callers the document was not saved; the dirty flag stays
                // as it was.
                MessageBox.Show("Save As failed: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                FinishLongOpUi();
            }
        }

        /// <summary>
        /// Folder of images: write each edited working page back to its own original file.
        /// </summary>
        bool SaveModifiedFolderImages(string fallbackDest)
        {
            // With no image-folder page list there is nothing to map back, so false makes the
            // caller save the single current image.
            if (_imageSourceFiles == null || pageFiles == null)
                return false;
            // The current page is always counted, so its original is rewritten even when only
            // other pages changed.
            TrackDirtyImagePage(pageIndex);
            // Walking only the shorter of the two arrays keeps the loop inside both when their
            // lengths differ.
            int n = Math.Min(_imageSourceFiles.Length, pageFiles.Length);
            if (_dirtyImageOriginals.Count == 0)
                return false;

            List<string> writtenOriginals = new List<string>();
            for (int i = 0; i < n; i++)
            {
                string orig = _imageSourceFiles[i];
                // Temp-only pages and pages whose originals were not edited are skipped; only
                // tracked originals are overwritten.
                if (string.IsNullOrEmpty(orig) || IsPathUnderAppTemp(orig))
                    continue;
                if (!_dirtyImageOriginals.Contains(orig))
                    continue;
                WriteWorkingPageToOriginal(i, orig);
                writtenOriginals.Add(orig);
                try { lbImages.RefreshThumbnail(i); } catch { }
            }

            if (writtenOriginals.Count == 0)
                return false;

            // The current page's source, or `fallbackDest` when it has none, becomes the
            // remembered last file and a recent-file entry.
            string primary = GetCurrentImageSourcePath();
            if (string.IsNullOrEmpty(primary))
                primary = fallbackDest;
            _imageSourcePath = primary;
            vxFormUtil.WriteOneItemToRegistry("imageFullPath", primary);
            AddRecentFile(primary);
            UpdateWindowTitle();
            return true;
        }

        void WriteWorkingPageToOriginal(int i, string dest)
        {
            ImageFormat fmt = GetImageFormatForPath(dest);
            // The current page is written from the on-screen bitmap, which can be newer than its
            // working file. Other pages are loaded from their working files, and a missing working
            // file is skipped.
            if (i == pageIndex && originalImage != null)
            {
                SaveWorkingImage(originalImage, dest);
                return;
            }
            if (!string.IsNullOrEmpty(pageFiles[i]) && File.Exists(pageFiles[i]))
            {
                using (Bitmap bmp = LoadBitmapUnlocked(pageFiles[i]))
                    SaveWorkingImage(bmp, dest);
            }
        }

        /// <summary>Writes the on-screen bitmap to the current working page file.</summary>
        void FlushCurrentPageToWorkingFile()
        {
            // DPI is corrected before writing so every working file carries the resolution that
            // page rebuilds and snapshots expect.
            if (originalImage == null || string.IsNullOrEmpty(imageFullPath))
                return;
            EnsureWorkingImageDpi();
            SaveWorkingImage(originalImage, imageFullPath);
        }

        float GetWorkingImageDpi()
        {
            // Pages of a PDF session, or any path starting with the PDF temp folder, use the
            // render DPI. Other images keep their own horizontal DPI, and values of 1 or less
            // count as missing: 96 stays 96, while 0 falls back to `PdfPageRenderDpi`.
            if (_isPdf || (!string.IsNullOrEmpty(_pdfTempFolder) && !string.IsNullOrEmpty(imageFullPath) &&
                imageFullPath.StartsWith(_pdfTempFolder, StringComparison.OrdinalIgnoreCase)))
                return PdfPageRenderDpi;
            float hDpi = originalImage != null ? originalImage.HorizontalResolution : PdfPageRenderDpi;
            return hDpi > 1f ? hDpi : PdfPageRenderDpi;
        }

        void EnsureWorkingImageDpi()
        {
            if (originalImage == null)
                return;
            float dpi = GetWorkingImageDpi();
            // Resets only when either axis is off by more than 0.5. For example, a 300 × 150 dpi
            // image outside a PDF session gets a target of 300 and is set to 300 × 300, while 96.3
            // against 96 is left alone.
            if (Math.Abs(originalImage.HorizontalResolution - dpi) > 0.5f ||
                Math.Abs(originalImage.VerticalResolution - dpi) > 0.5f)
                originalImage.SetResolution(dpi, dpi);
        }
    }
}
