/*
 * Handles window-level behaviour for the main form: wiring every control, menu and overlay event
 * at load, routing keyboard and wheel input, switching full screen, confirming and tearing down on
 * close, and limiting which pages the embedded marketing browser may show. Keys pass through
 * ProcessCmdKey first, then OnPreviewKeyDown, OnKeyDown and ProcessDialogKey, and the handler that
 * consumes a key stops it from travelling further. These paths share the form state
 * _mainTextActive, _mainEditTool, selRect, _fullScreen and _pageDisplayMode, so the same key acts
 * differently depending on what the user is doing. Full-screen paging is guarded by
 * TryHandleFullScreenPageKeys, and every key path and the wheel filter call it.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using PdfiumViewer;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace drasaTro
{
    public partial class MainForm : Form
    {
        // ─────────────────────────────────────────────────────
        // MainForm_Load
        // ─────────────────────────────────────────────────────
        void MainForm_Load(object sender, EventArgs e)
        {
            // WinForms raises DragEnter and DragDrop only when AllowDrop is true, so this must be
            // set for the drop handlers wired below to fire.
            AllowDrop = true;
            // The Navigating filter is attached before the first Navigate, so the startup page
            // also goes through it; the filter lets that page through.
            wbMarketing.Navigating += wbMarketing_Navigating;
            wbMarketing.Navigate("https://companion.example/mktg/common/current/index2.php");
            DragEnter += MainForm_DragEnter;
            DragDrop  += MainForm_DragDrop;
            pbMain.MouseDown  += PbMain_SelectMouseDown;
            pbMain.MouseMove  += PbMain_SelectMouseMove;
            pbMain.MouseUp    += PbMain_SelectMouseUp;
            pbMain.Paint      += PbMain_Paint;
            pbMain.MouseWheel += (s, ev) =>
            {
                // BeginInvoke queues the call, so AdoptUserMainScroll runs after this wheel event
                // has finished dispatching rather than inside it.
                BeginInvoke(new Action(AdoptUserMainScroll));
            };
            pbMain.MouseEnter += (s, ev) => ApplyActiveEditToolCursor();
            pbMain.MouseLeave += (s, ev) => { /* keep canvas focus; cursor stays as set */ };
            PopulatePopularFontFamilies();
            LoadFontSettingsFromRegistry();

            // Main panel: native text editor timer
            _mainTextCursorTimer = new System.Windows.Forms.Timer { Interval = 530 };
            // The timer runs for the whole life of the form but only flips the caret and repaints
            // while text entry is active; FormClosing stops and disposes it.
            _mainTextCursorTimer.Tick += (s, ev) => { if (!_mainTextActive) return; _mainTextCursorOn = !_mainTextCursorOn; pbMain.Invalidate(); };
            _mainTextCursorTimer.Start();

            // Drag handle
            pnlMainTextHandle.Paint     += PnlMainTextHandle_Paint;
            pnlMainTextHandle.MouseDown += PnlMainTextHandle_MouseDown;
            pnlMainTextHandle.MouseMove += PnlMainTextHandle_MouseMove;
            pnlMainTextHandle.MouseUp   += PnlMainTextHandle_MouseUp;

            // Main panel text overlay buttons
            btnMainOverlayCommit.Click += (s, ev) => CommitMainTextEntry();
            btnMainOverlayCancel.Click += (s, ev) => CancelMainTextEntry();
            // The text overlay starts hidden and is shown only when a text entry begins.
            SetMainTextOverlayVisible(false);
            // Initialize color preview panels
            panelMainBgColor.BackColor   = _mainBgColor;
            panelMainBrushColor.BackColor = _mainBrushColor;
            panelMainFontColor.BackColor  = _mainFontColor;
            // Crop overlay interactions
            pnlCropHandle.MouseDown += PnlCropHandle_MouseDown;
            pnlCropHandle.MouseMove += PnlCropHandle_MouseMove;
            pnlCropHandle.MouseUp   += PnlCropHandle_MouseUp;
            pnlCropHandle.Cursor     = Cursors.SizeAll;

            // Overlay-controlled cursor: force arrow over overlay panel so IBeam (main canvas) doesn't bleed through
            foreach (Control overlayCtrl in new Control[] { pnlMainTextHandle, btnMainOverlayCommit, btnMainOverlayCancel })
            {
                overlayCtrl.MouseEnter += (s, ev) => pbMain.Cursor = Cursors.Default;
                // Leaving an overlay control restores the IBeam only during text entry; otherwise
                // the canvas keeps the Default cursor set on entry.
                overlayCtrl.MouseLeave += (s, ev) => { if (_mainTextActive) pbMain.Cursor = Cursors.IBeam; };
            }

            KeyPress += MainForm_KeyPress;

            // The page starts fitted to the window; the toolbar hint is prepared here but left
            // hidden.
            ApplyMainZoomFit();
            if (lblToolbar != null)
            {
                lblToolbar.Text = "Click anywhere on the page to zoom 100% and edit. / Bấm chuột vào một vị trí bất kỳ trên trang để zoom 100% và chỉnh sửa";
                lblToolbar.Visible = false;
            }
            lbImages.ItemRotateRight  += LbImages_RotateRight;
            lbImages.ItemRotateLeft   += LbImages_RotateLeft;
            lbImages.ItemRotate180    += LbImages_Rotate180;
            lbImages.ItemDeskewRight  += LbImages_DeskewRight;
            lbImages.ItemDeskewLeft   += LbImages_DeskewLeft;
            lbImages.ItemEdit         += LbImages_Edit;
            lbImages.ItemMoveTo       += LbImages_MoveTo;
            lbImages.ItemMoveUp       += LbImages_MoveUp;
            lbImages.ItemMoveDown     += LbImages_MoveDown;
            lbImages.ItemMarkDelete   += LbImages_MarkDelete;
            lbImages.ItemUnmarkDelete += LbImages_UnmarkDelete;
            lbImages.ItemExtract      += LbImages_Extract;
            lbImages.ItemSelectToggle  += LbImages_SelectToggle;
            lbImages.ItemClearBgColor  += LbImages_ClearBgColor;
            // The page context menu is supplied as a delegate rather than an event, so the list
            // asks this form to build it each time it is needed.
            lbImages.BuildPageContextMenu = BuildUnifiedPageContextMenu;
            lbImages.DebugOutput          = txtDebug;
            pnlCropHandle.Paint     += PnlCropHandle_Paint;
            btnCropOverlayCommit.Click += (s, ev) => CommitCropSelection();
            btnCropOverlayCancel.Click += (s, ev) => CancelCropSelection();

            // Crop overlay also needs cursor: Default override
            foreach (Control cropCtrl in new Control[] { pnlCropHandle, btnCropOverlayCommit, btnCropOverlayCancel })
                cropCtrl.MouseEnter += (s, ev) => pbMain.Cursor = Cursors.Default;

            // Title bar: show app name + version (Assembly metadata)
            Assembly asm = Assembly.GetExecutingAssembly();
            appVersion = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;
            appTitle = asm.GetCustomAttribute<AssemblyTitleAttribute>().Title;
            Text = appTitle + " v" + appVersion;

            miFileNew.Click         += (s, ev) => FileNewDocument();
            miFileOpen.Click        += (s, ev) => OpenFileBrowseDialog();
            miFileSave.Click        += (s, ev) => SaveDocument();
            miFileSaveAs.Click      += (s, ev) => SaveDocumentAs(null, true);
            miFileConvertGrayscale.Click += (s, ev) => ConvertFileToGrayscale();
            miToolsConvertBw.Click       += (s, ev) => ConvertFileToBlackBackgroundWhiteText();

            InitDivideMenu();
            miFileLocateCurrent.Click  += (s, ev) => LocateCurrentFileInExplorer();
            miFileOpenTempFolder.Click += (s, ev) => OpenPdfTempImageFolder();
            miFileClose.Click          += (s, ev) => CloseCurrentDocumentWithPrompt();
            miFileExit.Click        += (s, ev) => Close();
            miFileMergePdfs.Click   += (s, ev) => OpenMergePdfFiles();
            // These three append items are null-checked, unlike the other menu items, so the form
            // still loads when they are absent from the menu.
            if (miFileAppendPdf    != null) miFileAppendPdf.Click    += (s, ev) => InsertOrAppendFromPdf(false);
            if (miFileAppendImages != null) miFileAppendImages.Click += (s, ev) => InsertOrAppendFromImages(false);
            if (miFileAppendBlank  != null) miFileAppendBlank.Click  += (s, ev) => InsertOrAppendBlankPage(false);
            miHelpRegister.Click    += (s, ev) => ShowRegisterHelpDialog();
            miHelpPaidFeatures.Click += (s, ev) => ShowPaidFeaturesHelpDialog();
            miHelpAbout.Click       += (s, ev) => ShowContactUsDialog();
            miHelpUserGuide.Click   += (s, ev) => OpenUserGuide();
            miPage.DropDownOpening += MiPage_DropDownOpening;
            miEdit.DropDownOpening += MiEdit_DropDownOpening;
            miEditUndo.Click += (s, ev) => PerformUndo();
            miEditRedo.Click += (s, ev) => PerformRedo();
            // Ctrl+A reaches Select All even while the Edit menu is closed, so it checks the session
            // itself.
            miEditSelectAll.Click += (s, ev) => { if (_isPdf) lbImages.SetAllPagesChecked(true); };
            miEditDeselectAll.Click += (s, ev) => lbImages.SetAllPagesChecked(false);
            miEditCropSelection.Click += (s, ev) => ApplyCropFromUi();
            // Only the ticked pages, even a single one. ResolvePageOpIndices would take the focus
            // page then.
            miEditDeleteSelPages.Click += (s, ev) => DeletePages(lbImages.GetCheckedPageIndices());
            UpdateUndoRedoMenuState();
            // The zoom commands do nothing until a page image is loaded.
            miViewZoomToFit.Click  += (s, ev) => { if (originalImage != null) ApplyMainZoomFitFromToolbar(); };
            miViewZoomToWidth.Click += (s, ev) => { if (originalImage != null) ApplyMainZoomToWidth(); };
            miViewActualSize.Click += (s, ev) => { if (originalImage != null) ApplyMainZoomActual(null); };
            // These shortcuts are also caught in ProcessCmdKey, where they apply only when
            // CanUseMultiPageView allows it.
            miViewModeSinglePage.ShortcutKeys =
                Keys.Control | Keys.D6;
            miViewModeTwoPages.ShortcutKeys =
                Keys.Control | Keys.D7;
            miViewModeContinuous.ShortcutKeys =
                Keys.Control | Keys.D8;

            miViewModeSinglePage.Click += (s, ev) => SetPageDisplayMode(PageDisplayMode.SinglePage);
            miViewModeContinuous.Click += (s, ev) => SetPageDisplayMode(PageDisplayMode.Continuous);
            miViewModeTwoPages.Click   += (s, ev) => SetPageDisplayMode(PageDisplayMode.TwoPages);

            // F11 is handled in ProcessCmdKey, so the item carries no real shortcut and only
            // displays the key. CheckOnClick is off, so a click does not toggle a check mark.
            miViewFullScreen.ShortcutKeys = Keys.None;
            miViewFullScreen.ShortcutKeyDisplayString = "F11";
            miViewFullScreen.CheckOnClick = false;
            miViewFullScreen.Click += (s, ev) => ToggleFullScreen();

            InitDocViewPanel();
            _fullScreenWheelFilter = new FullScreenPageWheelFilter(this);
            // The filter sees wheel messages for the whole application and is removed in
            // FormClosing so it stops running once the form closes.
            Application.AddMessageFilter(_fullScreenWheelFilter);

            // Each font change is saved to the registry at once, and the page is repainted only
            // while text is being typed, so the preview follows the new font.
            cmbMainFontFamily.SelectedIndexChanged += (_, ev) =>
            {
                SaveFontSettingsToRegistry();
                if (_mainTextActive) pbMain.Invalidate();
            };
            nudMainFontSize.ValueChanged += (_, ev) =>
            {
                SaveFontSettingsToRegistry();
                if (_mainTextActive) pbMain.Invalidate();
            };

            // Each drawing tool needs a loaded page and first switches to 100% zoom if the view is
            // not already there, then starts the tool.
            miToolsInsertText.Click    += (s, ev) => { if (originalImage != null) { if (!_mainZoomActual) ApplyMainZoomActual(null); btnMainTextTool_Click(s, ev); } };
            miToolsInsertImage.Click   += (s, ev) => { if (originalImage != null) { if (!_mainZoomActual) ApplyMainZoomActual(null); btnMainInsertImage_Click(s, ev); } };
            miToolsMakeTransparent.Click += (s, ev) => BeginMakeTransparentOnSelectedImage();
            miToolsPageNumbering.Click += (s, ev) => OpenPageNumberingDialog();
            miToolsEraseRegion.Click   += (s, ev) => { if (originalImage != null) { if (!_mainZoomActual) ApplyMainZoomActual(null); btnMainEraseTool_Click(s, ev); } };
            miToolsFreehandDraw.Click  += (s, ev) => { if (originalImage != null) { if (!_mainZoomActual) ApplyMainZoomActual(null); btnMainBrushTool_Click(s, ev); } };

            WireMenuStatusTips(menuStrip1.Items);
            WireEditToolbarStatusTips();

            btnMainInsertImage.MouseDown += BtnMainInsertImage_MouseDown;
            InitTssRectSizeBlank();
            UpdateEditToolPanelVisibility();
            RefreshStatusSuggestion();
            RefreshMenuEnabledState();
            PopulateRecentFilesMenu();
            // The recent-files list is rebuilt every time the submenu opens, so it shows files
            // opened after load.
            miFileRecentFiles.DropDownOpening += (s, ev) => PopulateRecentFilesMenu();
        }

        /// <summary>
        /// Delete erases by filling the selection with the background. It returns false when there
        /// is no selection with positive size or no image, so the key can fall through to other
        /// handling.
        /// </summary>
        private bool TryEraseSelectionWithDeleteKey()
        {
            if (selRect == Rectangle.Empty || selRect.Width <= 0 || selRect.Height <= 0)
                return false;
            if (originalImage == null)
                return false;
            FillSelRectWithBackground();
            return true;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // During text entry, Escape cancels, Ctrl+Enter commits and the editor gets its
            // command keys. Remaining navigation keys, Delete and Backspace are swallowed so they
            // cannot turn pages or erase the selection underneath.
            if (_mainTextActive || _mainTextCreating)
            {
                if (keyData == Keys.Escape)
                {
                    CancelMainTextEntry();
                    return true;
                }
                // Ctrl+Enter commits the text
                if (keyData == (Keys.Control | Keys.Enter))
                { CommitMainTextEntry(); return true; }
                // While typing text: let the editor handle its command keys
                if (_mainTextActive && TryHandleMainTextCommandKey(keyData))
                    return true;
                // Navigation keys or Delete: swallow to prevent fallbacks
                switch (keyData)
                {
                    case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down:
                    case Keys.Prior: case Keys.Next: case Keys.Home: case Keys.End:
                    case Keys.Delete: case Keys.Back:
                        return true;
                }
            }
            // Escape in insert-image mode drops the pending image, its bitmaps, source path and
            // drag state, leaves the tool and releases the scroll hold, so nothing of the
            // placement survives.
            if (_mainEditTool == MainEditTool.InsertImage)
            {
                if (keyData == Keys.Escape)
                {
                    _mainInsertImagePlaced   = false;
                    _mainInsertImageDragging = false;
                    _mainInsertImageDragMode = MainInsertImageDragMode.None;
                    _mainInsertImageRect     = Rectangle.Empty;
                    ClearInsertImageBitmaps();
                    _mainInsertImageSourcePath = null;
                    _mainInsertFolderSlot      = 0;
                    _mainEditTool              = MainEditTool.None;
                    RefreshMainToolHighlights();
                    RefreshMenuEnabledState();
                    UpdateTssRectSizeDisplay();
                    pbMain.Invalidate();
                    ReleaseScrollHold();
                    return true;
                }
                // Ctrl+Enter places the image and then leaves the tool.
                if (keyData == (Keys.Control | Keys.Enter))
                { CommitMainInsertImage(); _mainEditTool = MainEditTool.None; RefreshMainToolHighlights(); RefreshMenuEnabledState(); return true; }
            }
            // Undo and redo consume the key only when their stack has entries; otherwise Ctrl+Z or
            // Ctrl+Y goes on to base handling.
            if (keyData == (Keys.Z | Keys.Control) && _undoStack.Count > 0) { PerformUndo(); return true; }
            if (keyData == (Keys.Y | Keys.Control) && _redoStack.Count > 0) { PerformRedo(); return true; }
            // Escape works in priority order: an active tool first, then the selection, then full
            // screen. For example, in full screen with the eraser on and a selection, the first
            // press leaves the tool, the second clears the selection and the third leaves full
            // screen.
            if (keyData == Keys.Escape && _mainEditTool != MainEditTool.None)
            {
                // The brush leaves through its own exit routine instead of the generic reset
                // below.
                if (_mainEditTool == MainEditTool.Brush) { ExitBrushTool(true); return true; }
                _mainErasing = false;
                _mainEditTool = MainEditTool.None;
                RefreshMainToolHighlights();
                RefreshStatusSuggestion();
                pbMain.Invalidate();
                return true;
            }
            if (keyData == Keys.Escape && selRect != Rectangle.Empty)
            {
                ClearSelection();
                return true;
            }
            // Delete is tried here and again in ProcessDialogKey, where it is also blocked while
            // text is typed.
            if (keyData == Keys.Delete && TryEraseSelectionWithDeleteKey())
                return true;
            if (keyData == Keys.F11)
            {
                ToggleFullScreen();
                return true;
            }
            if (keyData == Keys.Escape && _fullScreen)
            {
                SetFullScreen(false);
                return true;
            }
            if (keyData == (Keys.X | Keys.Control) && selRect != Rectangle.Empty && selRect.Width > 0 && selRect.Height > 0)
            { CutSelRectToClipboard(); return true; }
            if (keyData == (Keys.C | Keys.Control) && selRect != Rectangle.Empty && selRect.Width > 0 && selRect.Height > 0)
            { CopySelRectToClipboard(); return true; }
            // Ctrl+V pastes only when there is no selection with width; with a selection present
            // the key is not consumed here.
            if (keyData == (Keys.V | Keys.Control) && originalImage != null && ClipboardHasImage()
                && !(selRect != Rectangle.Empty && selRect.Width > 0))
            { BeginPasteImageFromClipboard(GetDefaultPasteDisplayPoint()); return true; }
            // Single-page view: Ctrl+6
            if (keyData == (Keys.Control | Keys.D6)
                && CanUseMultiPageView())
            { SetPageDisplayMode(PageDisplayMode.SinglePage); return true; }

            // Two pages view: Ctrl+7
            if (keyData == (Keys.Control | Keys.D7)
                && CanUseMultiPageView())
            { SetPageDisplayMode(PageDisplayMode.TwoPages); return true; }

            // Continuous view: Ctrl+8
            if (keyData == (Keys.Control | Keys.D8)
                && CanUseMultiPageView())
            { SetPageDisplayMode(PageDisplayMode.Continuous); return true; }
            // Divide-mode keys are tried before the arrows, so they take priority over Left/Right
            // paging.
            if (TryHandleDivideKeyboard(keyData)) return true;
            // Left and Right turn pages in every view mode once nothing above has consumed them;
            // Up/Down paging comes next and applies only in full screen.
            if (keyData == Keys.Left) { GotoPrevPage(); return true; }
            if (keyData == Keys.Right) { GotoNextPage(); return true; }
            if (TryHandleFullScreenPageKeys(keyData)) return true;
            // In continuous view the keys scroll instead of paging. A line step is an eighth of
            // the panel height but at least 48 px; for example, a 800 px panel scrolls 100 px per
            // arrow and a 300 px panel scrolls 48 px. Page keys move one full panel height.
            if (_pageDisplayMode == PageDisplayMode.Continuous && _docViewPanel != null && _docViewPanel.Visible)
            {
                int docStep = Math.Max(1, _docViewPanel.ClientSize.Height);
                if (keyData == Keys.Up)   { SetDocViewScrollY(_docViewScrollY - Math.Max(48, docStep / 8)); return true; }
                if (keyData == Keys.Down) { SetDocViewScrollY(_docViewScrollY + Math.Max(48, docStep / 8)); return true; }
                if (keyData == Keys.Prior) { SetDocViewScrollY(_docViewScrollY - docStep); return true; }
                if (keyData == Keys.Next)  { SetDocViewScrollY(_docViewScrollY + docStep); return true; }
                if (keyData == Keys.Home)  { SetDocViewScrollY(0); return true; }
                if (keyData == Keys.End)   { SetDocViewScrollY(int.MaxValue); return true; }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Paging by key is allowed only in full screen, outside continuous view, outside text
        /// entry, with pages loaded, while no other form is active and with no modifier held. The
        /// key handlers and the wheel filter all call this, so the guards are shared.
        /// </summary>
        private bool TryHandleFullScreenPageKeys(Keys keyData)
        {
            if (!_fullScreen)
                return false;
            if (_pageDisplayMode == PageDisplayMode.Continuous)
                return false;
            if (_mainTextActive || _mainTextCreating)
                return false;
            if (pageFiles == null || pageFiles.Length == 0)
                return false;
            if (Form.ActiveForm != null && Form.ActiveForm != this)
                return false;
            if ((keyData & Keys.Modifiers) != 0)
                return false;

            // The modifiers are already known to be zero, so masking to the key code only strips
            // any remaining flag bits.
            Keys code = keyData & Keys.KeyCode;
            if (code == Keys.Up || code == Keys.Prior)
            {
                GotoPrevPage();
                return true;
            }
            if (code == Keys.Down || code == Keys.Next)
            {
                GotoNextPage();
                return true;
            }
            if (code == Keys.Home)
            {
                LbImages_NavigateTo(0);
                return true;
            }
            if (code == Keys.End)
            {
                // End jumps to the last index, which exists because the empty case returned above.
                LbImages_NavigateTo(pageFiles.Length - 1);
                return true;
            }
            return false;
        }

        private void ToggleFullScreen()
        {
            SetFullScreen(!_fullScreen);
        }

        private void SetFullScreen(bool on)
        {
            // Returning on no change keeps a second "on" from overwriting the saved window state
            // with the full-screen bounds.
            if (on == _fullScreen)
                return;
            _fullScreen = on;
            // The chrome is hidden before the bounds change, so the resize that follows lays the
            // page out in the whole screen.
            menuStrip1.Visible = !on;
            imageListPanel.Visible = !on;
            bottomPanel.Visible = !on;
            rightPanel.Visible = !on;
            UpdateEditToolPanelVisibility();
            if (on)
            {
                // The previous state is saved so leaving full screen can restore it. When the
                // window is maximized or minimized, RestoreBounds holds the normal-size bounds, so
                // those are kept instead of the maximized ones.
                _fullScreenPrevState = WindowState;
                _fullScreenPrevBorder = FormBorderStyle;
                _fullScreenPrevBounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                _fullScreenPrevMinSize = MinimumSize;
                _fullScreenPrevTopMost = TopMost;
                // The window is set to Normal before the border and bounds change, because a
                // maximized window would not take the explicit screen bounds.
                WindowState = FormWindowState.Normal;
                FormBorderStyle = FormBorderStyle.None;
                // The designer's minimum size is taller than some screens, so it is cleared here.
                MinimumSize = Size.Empty;
                // Screen.FromControl picks the monitor that holds the window, so full screen
                // covers that monitor.
                Bounds = Screen.FromControl(this).Bounds;
                TopMost = true;
                // The hint label and its timer are created on the first entry only and reused
                // later.
                if (_fullScreenHint == null)
                {
                    _fullScreenHint = new Label
                    {
                        AutoSize = true,
                        BackColor = Color.FromArgb(48, 48, 48),
                        ForeColor = Color.White,
                        Padding = new Padding(12, 6, 12, 6),
                        Text = "Press Esc or F11 to exit full screen / Nhấn Esc hoặc F11 để thoát toàn màn hình"
                    };
                    Controls.Add(_fullScreenHint);
                    _fullScreenHintTimer = new System.Windows.Forms.Timer { Interval = 3000 };
                    _fullScreenHintTimer.Tick += (s, ev) => { _fullScreenHintTimer.Stop(); _fullScreenHint.Visible = false; };
                }
                // The hint is centred horizontally 24 px below the top; for example, a 1920 px
                // client width and a 500 px label give x = 710.
                _fullScreenHint.Location = new Point((ClientSize.Width - _fullScreenHint.Width) / 2, 24);
                _fullScreenHint.Visible = true;
                _fullScreenHint.BringToFront();
                // Stopping before starting restarts the three-second countdown when the hint is
                // shown again.
                _fullScreenHintTimer.Stop();
                _fullScreenHintTimer.Start();
            }
            else
            {
                // Window state is restored last, so a window that was maximized gets its normal
                // bounds back first and then maximizes over them.
                FormBorderStyle = _fullScreenPrevBorder;
                TopMost = _fullScreenPrevTopMost;
                MinimumSize = _fullScreenPrevMinSize;
                Bounds = _fullScreenPrevBounds;
                WindowState = _fullScreenPrevState;
                // TopMost was forced on in full screen, so the pin icon is re-synced with the
                // restored value.
                lblAlwaysOnTop.Text = TopMost ? "🔒" : "🔓";
                // The timer and hint exist here because leaving full screen needs an earlier
                // entry, and that entry creates them.
                _fullScreenHintTimer.Stop();
                _fullScreenHint.Visible = false;
            }
            RefreshMenuEnabledState();
            // Activating the form gives it the keyboard back after the border and bounds changes.
            Activate();
        }

        /// <summary>
        /// FullScreenPageWheelFilter calls this for every wheel message in the application. A
        /// wheel step pages as PageUp or PageDown does, under the same guards, and true swallows
        /// the message.
        /// </summary>
        private bool TryHandleFullScreenPageWheel(int delta)
        {
            // Ctrl+wheel is left to zoom.
            if (delta == 0 || (Control.ModifierKeys & Keys.Control) != 0)
                return false;
            // A positive delta (wheel rolled away) maps to PageUp and the previous page; a
            // negative delta maps to PageDown and the next page.
            return TryHandleFullScreenPageKeys(delta > 0 ? Keys.Prior : Keys.Next);
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            if (e != null &&
                (_mainTextActive || (_fullScreen && _pageDisplayMode != PageDisplayMode.Continuous)))
            {
                Keys k = e.KeyCode;
                // In the Keys enum, PageUp through Down covers PageUp, PageDown, End, Home and the
                // four arrows. Marking them as input keys makes them reach the key handlers
                // instead of moving focus between controls.
                if ((k >= Keys.PageUp && k <= Keys.Down)
                    || k == Keys.Delete)
                {
                    e.IsInputKey = true;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Handled together with SuppressKeyPress keeps the paging key from also raising
            // KeyPress.
            if (e != null && TryHandleFullScreenPageKeys(e.KeyData))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            base.OnKeyDown(e);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Dialog keys that bypass the other paths still get the full-screen paging check.
            if (TryHandleFullScreenPageKeys(keyData))
                return true;
            // Delete erases the selection here only when text is not being typed, so Delete in the
            // text editor never clears the page.
            if (keyData == Keys.Delete && !_mainTextActive && TryEraseSelectionWithDeleteKey())
                return true;
            return base.ProcessDialogKey(keyData);
        }

        protected override bool ProcessDialogChar(char charCode)
        {
            // Under Mono the menu strip takes a plain letter as its mnemonic, without Alt, so while
            // text is typed on the page the letter is left for MainForm_KeyPress.
            return !_mainTextActive && base.ProcessDialogChar(charCode);
        }

        // ─────────────────────────────────────────────────────
        // MainForm_FormClosing
        // ─────────────────────────────────────────────────────
        void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Holding Ctrl skips both prompts, but not the release steps below.
            // Prompts appear only for user-initiated closes. Shutdown, task manager or
            // programmatic exits close without asking.
            if (!ModifierKeys.HasFlag(Keys.Control) && e.CloseReason == CloseReason.UserClosing)
            {
                // Choosing Yes saves first; if the document is still dirty afterwards, the save
                // did not complete and closing is cancelled.
                if (_documentDirty)
                {
                    DialogResult save = ShowConfirm(
                        "Save changes before closing?\n\nLưu thay đổi trước khi đóng?",
                        MessageBoxButtons.YesNoCancel,
                        MessageBoxDefaultButton.Button1);
                    if (save == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                    if (save == DialogResult.Yes)
                    {
                        SaveDocument();
                        if (_documentDirty)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
                // The exit confirmation is asked even after a successful save; answering No keeps
                // the app open.
                var result = ShowConfirm("Do you want to close this app?\r\n\r\nBạn muốn thoát khỏi phần mềm này?",
                                          MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1);
                if (result == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // The teardown below runs for every close that was not cancelled, including closes
            // with Ctrl held and closes the user did not start. Each timer is stopped before it is
            // disposed.
            _mainTextCursorTimer?.Stop();
            _mainTextCursorTimer?.Dispose();
            _docViewLoadTimer?.Stop();
            _docViewLoadTimer?.Dispose();
            _fullScreenHintTimer?.Stop();
            _fullScreenHintTimer?.Dispose();
            _scrollGuardTimer?.Stop();
            _scrollGuardTimer?.Dispose();
            _scrollGuardTimer = null;
            DisposeDocViewCache();
            RememberRecentPage();

            // Release pooled / transient resources to avoid leaks on close
            _mainInsertImageBitmap?.Dispose();
            _mainInsertImageOriginal?.Dispose();
            _mainBrushUndoSnapshot?.Dispose();
            // Removing the filter stops application-wide wheel messages from reaching this form
            // after it is gone.
            if (_fullScreenWheelFilter != null)
            {
                Application.RemoveMessageFilter(_fullScreenWheelFilter);
                _fullScreenWheelFilter = null;
            }

            ClearUndoRedoStacks();
            // The canvas is moved off the custom brush cursor before that cursor is disposed, so
            // it is not left using a released cursor.
            if (pbMain != null && _mainBrushCursor != null && pbMain.Cursor == _mainBrushCursor)
                pbMain.Cursor = Cursors.Default;
            DisposeBrushCursor();
            CleanupPdfTempFolder();            // giải phóng PDF tạm
        }

        // ─────────────────────────────────────────────────────
        // wbMarketing_Navigating
        // ─────────────────────────────────────────────────────
        private void wbMarketing_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            // Empty, about: and javascript: navigations stay in the browser, and so does any
            // address beginning with the startup page. Any other navigation is cancelled, and only
            // http, https and mailto addresses are handed to the shell to open outside; other
            // schemes are dropped.
            string url = e.Url != null ? e.Url.ToString() : "";
            if (string.IsNullOrEmpty(url) || url.StartsWith("about:", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                return;
            if (string.Equals(url, "https://companion.example/mktg/common/current/index2.php", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("https://companion.example/mktg/common/current/index2.php", StringComparison.OrdinalIgnoreCase))
                return;
            e.Cancel = true;
            if (e.Url == null ||
                !(e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps || e.Url.Scheme == Uri.UriSchemeMailto))
                return;
            // A failure to launch the external handler is ignored, so a bad link does not
            // interrupt the app.
            try { System.Diagnostics.Process.Start(url); } catch { }
        }
        private void lblAlwaysOnTop_Click(object sender, EventArgs e)
        {
            TopMost = !TopMost;
            // The pin icon shows the new TopMost state, matching the update made when full screen
            // ends.
            lblAlwaysOnTop.Text = TopMost ? "🔒" : "🔓";
        }

        private void lblHelp_Click(object sender, EventArgs e)
        {
            // The help dialog opens modally over this form and is disposed once it closes.
            using (ScreenCaptureWinForms.QuickHelpForm dlg = new ScreenCaptureWinForms.QuickHelpForm())
                dlg.ShowDialog(this);

        }
    }
}
