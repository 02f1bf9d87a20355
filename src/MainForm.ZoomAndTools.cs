/*
 * Sizes and places the page bitmap in pbMain inside mainImageScrollPanel, and runs the on-page
 * edit tools that work on that bitmap. _mainZoomActual holds one of two views: a fitted view,
 * where the box fills the panel and the page is scaled into it, and a 100% view, where the box
 * matches the image, is centred when smaller and scrolls when larger; zoom to width is a one-off
 * scaled layout built on top of fit. _inMainZoomLayout is set around the layouts done here so the
 * resize handlers do not lay out again midway, and a timer-driven scroll hold can pin the 100%
 * view for a short time. The tool buttons set _mainEditTool, and the mouse handlers call the
 * rectangle fill, brush stroke and text box routines here; the fill and brush draw into
 * originalImage, record undo points and flush the page to the working file. Zoom and brush cursors
 * are built as in-memory .cur data.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace drasaTro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Lays out pbMain at 100% for the current panel size: the box is centred on any axis where
        /// the image fits, and a scroll range is set for any axis where it does not. The caller
        /// sizes pbMain to the image first. With preserveExistingScroll, the offset from before the
        /// layout is put back. Otherwise the view is scrolled to centre scrollToImagePx, or the
        /// image centre when it is null. It returns at once when the image, box or panel is null or
        /// a layout is already running.
        /// </summary>
        private void LayoutPbMainAtActualZoom(Point? scrollToImagePx, bool preserveExistingScroll = false)
        {
            if (originalImage == null || pbMain == null || mainImageScrollPanel == null)
            {
                return;
            }
            // Setting AutoScrollMinSize and moving the box can raise resize events that lead back
            // here, so nested calls return without touching the layout.
            if (_inMainZoomLayout)
            {
                return;
            }
            _inMainZoomLayout = true;
            // Captured before the reset below, which sets the scroll to zero.
            Point savedScroll = (preserveExistingScroll ? CaptureMainScroll() : Point.Empty);
            try
            {
                Size imageSize = originalImage.Size;
                // The scroll range and box position are cleared first, so the client size read
                // next has no scrollbars from the previous layout in it.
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
                // The bars this layout will need are predicted from the bare client size, at 17 px
                // per bar. Example: client 800x600 and image 1000x500 need only a horizontal bar,
                // so the height used is 583. The width does not fit and the height does, so the
                // box goes to (0, 41), since (583 - 500) / 2 = 41.
                Size clientSize = mainImageScrollPanel.ClientSize;
                bool needsHorizontalBar = imageSize.Width > clientSize.Width;
                if (imageSize.Height > clientSize.Height)
                {
                    clientSize.Width = Math.Max(1, clientSize.Width - 17);
                }
                if (needsHorizontalBar)
                {
                    clientSize.Height = Math.Max(1, clientSize.Height - 17);
                }
                bool fitsWidth = imageSize.Width <= clientSize.Width;
                bool fitsHeight = imageSize.Height <= clientSize.Height;
                int offsetX = (fitsWidth ? Math.Max(0, (clientSize.Width - imageSize.Width) / 2) : 0);
                int offsetY = (fitsHeight ? Math.Max(0, (clientSize.Height - imageSize.Height) / 2) : 0);
                mainImageScrollPanel.SuspendLayout();
                try
                {
                    pbMain.Location = new Point(offsetX, offsetY);
                    // On a fitting axis the minimum scroll size includes the centring offset, so
                    // the offset is not cut off. For the example above it becomes 1000 by 541,
                    // which gives horizontal scrolling without a vertical bar.
                    if (!fitsWidth || !fitsHeight)
                    {
                        mainImageScrollPanel.AutoScrollMinSize = new Size(fitsWidth ? offsetX + imageSize.Width : imageSize.Width, fitsHeight ? offsetY + imageSize.Height : imageSize.Height);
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
                // After ResumeLayout the panel shows its real scrollbars, so the client size is
                // read again and the offsets are worked out again. This corrects any difference
                // between the predicted bars and the ones that actually appeared.
                clientSize = mainImageScrollPanel.ClientSize;
                fitsWidth = imageSize.Width <= clientSize.Width;
                fitsHeight = imageSize.Height <= clientSize.Height;
                offsetX = (fitsWidth ? Math.Max(0, (clientSize.Width - imageSize.Width) / 2) : 0);
                offsetY = (fitsHeight ? Math.Max(0, (clientSize.Height - imageSize.Height) / 2) : 0);
                if (pbMain.Location.X != offsetX || pbMain.Location.Y != offsetY)
                {
                    pbMain.Location = new Point(offsetX, offsetY);
                }
                // The saved offset is restored as it was; RestoreMainScroll only keeps it from
                // going negative.
                if (preserveExistingScroll)
                {
                    RestoreMainScroll(savedScroll);
                    return;
                }
                if (!fitsWidth || !fitsHeight)
                {
                    // The target image pixel is put in the middle of the view where possible,
                    // clamped to the scroll range. Example: image 2000 wide, client 800 and target
                    // X 1500 give 1500 - 400 = 1100, within the maximum of 1200; target X 100
                    // gives -300, which is clamped to 0.
                    Point target = scrollToImagePx ?? new Point(imageSize.Width / 2, imageSize.Height / 2);
                    int maxScrollX = Math.Max(0, imageSize.Width - clientSize.Width);
                    int maxScrollY = Math.Max(0, imageSize.Height - clientSize.Height);
                    int scrollX = (fitsWidth ? 0 : Math.Max(0, Math.Min(maxScrollX, target.X - clientSize.Width / 2)));
                    int scrollY = (fitsHeight ? 0 : Math.Max(0, Math.Min(maxScrollY, target.Y - clientSize.Height / 2)));
                    // The scroll was reset to zero above, so a zero target needs no second
                    // assignment. AutoScrollPosition is set with positive offsets.
                    if (scrollX != 0 || scrollY != 0)
                    {
                        mainImageScrollPanel.AutoScrollPosition = new Point(scrollX, scrollY);
                    }
                }
            }
            finally
            {
                _inMainZoomLayout = false;
            }
        }

        /// <summary>
        /// Switches to the fitted view: the box takes the panel's client size and there is no
        /// scroll range. Any scroll hold is dropped, because it holds an offset from the 100%
        /// layout.
        /// </summary>
        private void ApplyMainZoomFit()
        {
            _mainZoomActual = false;
            ReleaseScrollHold();
            // The flag keeps the resize handlers from reacting to the box and scroll changes made
            // below.
            _inMainZoomLayout = true;
            try
            {
                mainImageScrollPanel.SuspendLayout();
                try
                {
                    mainImageScrollPanel.AutoScrollMinSize = Size.Empty;
                    mainImageScrollPanel.AutoScrollPosition = Point.Empty;
                    pbMain.Location = Point.Empty;
                    pbMain.Size = mainImageScrollPanel.ClientSize;
                }
                finally
                {
                    mainImageScrollPanel.ResumeLayout(true);
                }
                // Once the box fits, scrollbars left from a larger view go away and the client
                // area grows, so the size is read again. SizeMode Zoom then scales the page into
                // the box.
                pbMain.Size = mainImageScrollPanel.ClientSize;
            }
            finally
            {
                _inMainZoomLayout = false;
            }
            // selRect is in display pixels, so it no longer matches the page after a zoom change.
            ClearSelection();
            RefreshMainToolHighlights();
        }

        /// <summary>
        /// Switches to the 100% view, centring scrollToImagePx when it is given; without an image
        /// it does nothing.
        /// </summary>
        private void ApplyMainZoomActual(Point? scrollToImagePx = null)
        {
            if (originalImage == null)
            {
                return;
            }
            // Editing happens in the single-page view at 100%.
            if (_pageDisplayMode != PageDisplayMode.SinglePage)
                SetPageDisplayMode(PageDisplayMode.SinglePage);
            // View > Actual size and Ctrl+1 also come here at 100%. Without a target point the
            // view is left as it is instead of jumping back to the centre.
            if (_mainZoomActual && scrollToImagePx == null)
            {
                return;
            }
            _mainZoomActual = true;
            // A pending scroll hold would pull the new layout back to an offset taken under the
            // old one, so it is released before the layout.
            ReleaseScrollHold();
            // LayoutPbMainAtActualZoom only places the box, so it is given the image's size here.
            // At that size display and image pixels coincide for every mapping helper.
            pbMain.Size = originalImage.Size;
            LayoutPbMainAtActualZoom(scrollToImagePx);
            // The selection is cleared for the same reason as in ApplyMainZoomFit, and the toolbar
            // is refreshed so the edit tools appear.
            ClearSelection();
            RefreshMainToolHighlights();
        }

        private void ApplyMainZoomToWidth()
        {
            // Zoom to width is a scaled view like fit, so it starts from the fitted layout with
            // its scrollbars gone. No mode is kept for it, so a later resize returns to fit.
            ApplyMainZoomFit();
            // The flag keeps the resize handlers from laying the box out again while its size is
            // changed here.
            _inMainZoomLayout = true;
            try
            {
                // A page that is taller than the panel at full width brings a vertical scrollbar,
                // so the bar's width is left out. Example: client 800x600, image 1240x1754 and a
                // 17 px bar give width 783 and height 783*1754/1240 = 1108.
                Size client = mainImageScrollPanel.ClientSize;
                int w = client.Width;
                // The products are taken as long so large client and image sizes cannot overflow
                // int. The test asks whether the image, scaled to the full client width, would be
                // taller than the client, that is, whether it is proportionally taller than the
                // panel.
                if ((long)w * originalImage.Height > (long)client.Height * originalImage.Width)
                {
                    w = Math.Max(1, w - SystemInformation.VerticalScrollBarWidth);
                }
                int h = Math.Max(1, (int)Math.Round((double)w * originalImage.Height / originalImage.Width));
                pbMain.Size = new Size(w, h);
            }
            finally
            {
                _inMainZoomLayout = false;
            }
            // Repaints the page at the new scale; the size stays at least 1 on each side.
            pbMain.Invalidate();
        }

        /// <summary>
        /// Leaves 100% from the toolbar. Each commit is chosen by the tool that is still set, so
        /// _mainEditTool is cleared only after them, and only then is the page fitted.
        /// </summary>
        private void ApplyMainZoomFitFromToolbar()
        {
            // The edit tools work only at 100%, so the active one is ended before the page is
            // fitted. Pending text and a placed image are kept, as a click outside them does.
            if (_mainTextActive || _mainTextCreating)
            {
                CommitMainTextEntry();
            }
            if (_mainEditTool == MainEditTool.InsertImage)
            {
                CommitMainInsertImage();
            }
            if (_mainEditTool == MainEditTool.Brush)
            {
                ExitBrushTool(false);
            }
            _mainErasing = false;
            _mainEditTool = MainEditTool.None;
            ApplyMainZoomFit();
        }

        private void btnMainZoomToggle_Click(object sender, EventArgs e)
        {
            // The button's text names the mode a click switches to.
            if (_mainZoomActual)
            {
                ApplyMainZoomFitFromToolbar();
            }
            else
            {
                ApplyMainZoomActual(null);
            }
        }

        /// <summary>
        /// AutoScrollPosition reads back negative offsets but is set with positive ones, so the
        /// offset is returned negated, ready to be set again.
        /// </summary>
        private Point CaptureMainScroll()
        {
            return new Point(-mainImageScrollPanel.AutoScrollPosition.X, -mainImageScrollPanel.AutoScrollPosition.Y);
        }

        private void RestoreMainScroll(Point scroll)
        {
            // The flag tells AdoptUserMainScroll that this scroll is ours, not the user's.
            _restoringMainScroll = true;
            try
            {
                mainImageScrollPanel.AutoScrollPosition = new Point(Math.Max(0, scroll.X), Math.Max(0, scroll.Y));
            }
            finally
            {
                _restoringMainScroll = false;
            }
        }

        private void RestoreMainScrollDeferred(Point scroll)
        {
            // Posted so it runs after the refreshes of the current message, which can move the
            // scroll. BeginInvoke needs a window handle, so without one it is restored at once.
            if (IsHandleCreated)
            {
                // IsDisposed is checked because the form may close before the posted call runs.
                BeginInvoke((Action)(() =>
                {
                    if (!IsDisposed)
                    {
                        RestoreMainScroll(scroll);
                    }
                }));
            }
            else
            {
                RestoreMainScroll(scroll);
            }
        }

        private void AdoptUserMainScroll()
        {
            // While a hold is armed, a scroll by the user becomes the held position, so the guard
            // timer does not pull the view back.
            if (_holdMainScroll && !_restoringMainScroll)
            {
                _heldMainScroll = CaptureMainScroll();
            }
        }

        /// <summary>
        /// Pins the scroll offset for a short time so the refreshes that follow cannot move the
        /// view. Calling it again while a hold is armed replaces the held offset and restarts the
        /// count.
        /// </summary>
        private void ArmScrollHold(Point scroll)
        {
            _heldMainScroll = scroll;
            _holdMainScroll = true;
            // 30 ticks of 50 ms hold the position for about 1.5 s after an insert.
            _scrollGuardTicks = 30;
            // The timer is created once and reused by every later hold.
            if (_scrollGuardTimer == null)
            {
                _scrollGuardTimer = new Timer { Interval = 50 };
                // Each tick puts back the held position if something else moved the scroll, and
                // the last tick releases the hold.
                _scrollGuardTimer.Tick += (s, ev) =>
                {
                    // Ticks count down from 30, so the 30th tick releases the hold. A tick that
                    // arrives after a release elsewhere only stops the timer again.
                    if (!_holdMainScroll || --_scrollGuardTicks <= 0)
                    {
                        ReleaseScrollHold();
                    }
                    else if (!_inMainZoomLayout && CaptureMainScroll() != _heldMainScroll)
                    {
                        RestoreMainScroll(_heldMainScroll);
                    }
                };
            }
            // Stop then Start restarts the interval, so the first check comes a full 50 ms after
            // arming.
            _scrollGuardTimer.Stop();
            _scrollGuardTimer.Start();
        }

        /// <summary>
        /// Ends any hold at once. The timer is null until the first hold is armed, hence the
        /// null-conditional stop.
        /// </summary>
        private void ReleaseScrollHold()
        {
            _holdMainScroll = false;
            _scrollGuardTicks = 0;
            _scrollGuardTimer?.Stop();
        }

        private void SuppressPageZoomToggle(int milliseconds)
        {
            // Environment.TickCount wraps, so the deadline may be negative. At least 1 ms is added
            // because 0 means no suppression.
            _suppressZoomToggleTick = Environment.TickCount + Math.Max(1, milliseconds);
        }

        /// <summary>
        /// True while a deadline set by SuppressPageZoomToggle has not passed. Example near the
        /// wrap: TickCount at int.MaxValue - 100 plus 500 ms gives a deadline of int.MinValue +
        /// 399. The difference then works out to -500, still negative, so the toggle stays
        /// suppressed until the deadline. This relies on integer arithmetic wrapping without
        /// overflow checks.
        /// </summary>
        private bool ShouldSuppressPageZoomToggle()
        {
            if (_suppressZoomToggleTick == 0)
            {
                return false;
            }
            // Subtracting and comparing with zero still works when TickCount wraps. The first
            // check after the deadline switches the suppression off.
            if (Environment.TickCount - _suppressZoomToggleTick >= 0)
            {
                _suppressZoomToggleTick = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps pbMain in step with the view mode when the form is resized. In a scaled view the
        /// box simply fills the panel again. At 100% the box is laid out again and the user's
        /// scroll offset is kept. Nothing is done while a zoom layout is running, since that layout
        /// sets the sizes itself.
        /// </summary>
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
            if (!_mainZoomActual)
            {
                pbMain.Size = mainImageScrollPanel.ClientSize;
                pbMain.Location = Point.Empty;
            }
            else if (originalImage != null)
            {
                LayoutPbMainAtActualZoom(null, preserveExistingScroll: true);
            }
        }

        private void MainImageScrollPanel_Resize(object sender, EventArgs e)
        {
            // The same layout as OnResize, for when the panel changes size on its own, for example
            // when a docked neighbour is shown or hidden.
            if (_inMainZoomLayout)
            {
                return;
            }
            if (!_mainZoomActual)
            {
                pbMain.Size = mainImageScrollPanel.ClientSize;
                pbMain.Location = Point.Empty;
            }
            else if (originalImage != null)
            {
                LayoutPbMainAtActualZoom(null, preserveExistingScroll: true);
            }
            // A held scroll is put back at once, since the new layout may have moved it before the
            // guard timer's next tick.
            if (_holdMainScroll)
            {
                RestoreMainScroll(_heldMainScroll);
            }
        }

        /// <summary>
        /// Brings the toolbar in line with the image and zoom state. The single zoom button shows
        /// whenever a page is loaded, and the toolbar label shows only in the fitted view. Each
        /// call hides the separate 100% button and the colour pick buttons; the colour panels are
        /// clicked instead. The edit tools and text formatting controls show only with an image at
        /// 100%, and the active tool's button is highlighted.
        /// </summary>
        private void RefreshMainToolHighlights()
        {
            Color controlColor = SystemColors.Control;
            bool hasImage = originalImage != null;
            bool showEditTools = hasImage && _mainZoomActual;
            btnMainZoomFit.Visible = hasImage;
            btnMainZoomActual.Visible = false;
            if (lblToolbar != null)
            {
                lblToolbar.Visible = hasImage && !_mainZoomActual;
            }
            UpdateSaveButtonState();
            btnMainZoomFit.Text = (_mainZoomActual ? "Zoom Fit" : "Zoom 100%");
            btnMainZoomFit.BackColor = controlColor;
            btnMainEraseTool.Visible = showEditTools;
            btnMainBrushTool.Visible = showEditTools;
            btnMainTextTool.Visible = showEditTools;
            btnMainInsertImage.Visible = showEditTools;
            if (btnMakeTransparent != null)
            {
                // The transparency button follows whether a placed insert image exists, whatever
                // the zoom. Its icon is set only while it is missing.
                btnMakeTransparent.Visible = HasPlacedInsertImage();
            }
            if (btnMakeTransparent != null && btnMakeTransparent.Image == null)
            {
                btnMakeTransparent.Image = drasaTro.UiResources.MakeTransparent24;
            }
            cmbMainFontFamily.Visible = showEditTools;
            nudMainFontSize.Visible = showEditTools;
            btnMainBold.Visible = showEditTools;
            btnMainItalic.Visible = showEditTools;
            btnMainUnderline.Visible = showEditTools;
            btnMainPickBgColor.Visible = false;
            btnMainPickFontColor.Visible = false;
            panelMainBgColor.Visible = showEditTools;
            panelMainBrushColor.Visible = showEditTools;
            panelMainFontColor.Visible = showEditTools;
            btnMainEyedropBg.Visible = showEditTools;
            btnMainEyedropBrush.Visible = showEditTools;
            btnMainEyedropFont.Visible = showEditTools;
            btnMainEraseTool.BackColor = (_mainEditTool == MainEditTool.Erase ? Color.LightSteelBlue : controlColor);
            btnMainBrushTool.BackColor = (_mainEditTool == MainEditTool.Brush ? Color.LightSteelBlue : controlColor);
            btnMainTextTool.BackColor = (_mainEditTool == MainEditTool.Text ? Color.LightSteelBlue : controlColor);
            btnMainInsertImage.BackColor = (_mainEditTool == MainEditTool.InsertImage ? Color.LightSteelBlue : controlColor);
            btnMainEyedropBg.BackColor = (_mainEditTool == MainEditTool.EyedropBg ? Color.LightSteelBlue : controlColor);
            btnMainEyedropBrush.BackColor = (_mainEditTool == MainEditTool.EyedropBrush ? Color.LightSteelBlue : controlColor);
            btnMainEyedropFont.BackColor = (_mainEditTool == MainEditTool.EyedropFont ? Color.LightSteelBlue : controlColor);
            // The edit-tool cursor applies only while the tools are shown; otherwise the zoom
            // cursor is used, even if a tool is still set.
            if (_mainEditTool != MainEditTool.None && showEditTools)
            {
                ApplyActiveEditToolCursor();
            }
            else
            {
                UpdatePbMainZoomCursor();
            }
            RefreshMenuEnabledState();
        }

        /// <summary>
        /// Picks pbMain's cursor from the active tool: the brush cursor, an I-beam for text, a move
        /// cursor once an insert image is placed, and a cross for erase, the eyedroppers and an
        /// insert image not yet placed. With no image or no tool, the zoom cursor is used.
        /// </summary>
        private void ApplyActiveEditToolCursor()
        {
            if (originalImage == null)
            {
                UpdatePbMainZoomCursor();
            }
            else if (_mainEditTool == MainEditTool.Brush)
            {
                pbMain.Cursor = EnsureBrushCursor();
            }
            else if (_mainEditTool == MainEditTool.Text)
            {
                pbMain.Cursor = Cursors.IBeam;
            }
            else if (_mainEditTool == MainEditTool.InsertImage && _mainInsertImagePlaced)
            {
                pbMain.Cursor = Cursors.SizeAll;
            }
            else if (_mainEditTool != MainEditTool.None)
            {
                pbMain.Cursor = Cursors.Cross;
            }
            else
            {
                UpdatePbMainZoomCursor();
            }
        }

        private void btnMainEraseTool_Click(object sender, EventArgs e)
        {
            ToggleMainEditTool(MainEditTool.Erase);
        }

        private void btnMainBrushTool_Click(object sender, EventArgs e)
        {
            ToggleMainEditTool(MainEditTool.Brush);
        }

        private void btnMainTextTool_Click(object sender, EventArgs e)
        {
            ToggleMainEditTool(MainEditTool.Text);
        }

        private void btnMainEyedropBg_Click(object sender, EventArgs e)
        {
            ToggleMainEditTool(MainEditTool.EyedropBg);
        }

        private void btnMainEyedropBrush_Click(object sender, EventArgs e)
        {
            ToggleMainEditTool(MainEditTool.EyedropBrush);
        }

        private void btnMainEyedropFont_Click(object sender, EventArgs e)
        {
            ToggleMainEditTool(MainEditTool.EyedropFont);
        }

        /// <summary>
        /// A second click on the active tool turns it off. Any other click leaves the current tool
        /// and arms this one; the mouse handlers then do the tool's work.
        /// </summary>
        private void ToggleMainEditTool(MainEditTool tool)
        {
            // Whether this click turns the tool off is decided before LeaveCurrentEditTool, which
            // can reset _mainEditTool: leaving the brush sets it to None.
            bool turnOff = _mainEditTool == tool;
            LeaveCurrentEditTool();
            _mainEditTool = (turnOff ? MainEditTool.None : tool);
            // The hover flag set on entering the button or menu item is cleared, so the new tool's
            // hint, such as the eyedropper's, shows at once.
            _statusShowingMenuTip = false;
            RefreshMainToolHighlights();
            RefreshStatusSuggestion();
        }

        /// <summary>
        /// Ends whatever the current tool is doing so another tool, or none, can take over. It
        /// changes _mainEditTool only through ExitBrushTool.
        /// </summary>
        private void LeaveCurrentEditTool()
        {
            if (_mainEditTool == MainEditTool.Brush)
            {
                ExitBrushTool(false);
            }
            // As with a click outside the box, the text being typed is accepted.
            if (_mainTextActive)
            {
                CommitMainTextEntry();
            }
            if (_mainEditTool == MainEditTool.InsertImage)
            {
                // As with a click outside it, a placed image is committed. An image not placed
                // yet, or lying wholly off the page, is not committed and is dropped here.
                CommitMainInsertImage();
                _mainInsertImagePlaced = false;
                ClearInsertImageBitmaps();
                _mainInsertImageSourcePath = null;
                _mainInsertFolderSlot = 0;
            }
        }

        private void panelMainBgColor_Click(object sender, EventArgs e)
        {
            // The colour is written straight into the field through ref, so the next rectangle
            // fill uses it.
            PickMainColor(ref _mainBgColor, panelMainBgColor);
        }

        private void panelMainBrushColor_Click(object sender, EventArgs e)
        {
            PickMainColor(ref _mainBrushColor, panelMainBrushColor);
        }

        private void panelMainFontColor_Click(object sender, EventArgs e)
        {
            // A live text entry is drawn in the font colour, so it is repainted.
            if (PickMainColor(ref _mainFontColor, panelMainFontColor) && _mainTextActive)
            {
                pbMain.Invalidate();
            }
        }

        /// <summary>Lets the user choose a colour, shown in its preview panel; false on Cancel.</summary>
        private bool PickMainColor(ref Color color, Panel preview)
        {
            using (ColorDialog colorDialog = new ColorDialog())
            {
                colorDialog.Color = color;
                colorDialog.FullOpen = true;
                if (colorDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }
                color = colorDialog.Color;
                preview.BackColor = color;
                return true;
            }
        }

        /// <summary>
        /// The pick buttons, hidden by RefreshMainToolHighlights, share the colour panels'
        /// handlers.
        /// </summary>
        private void btnMainPickBgColor_Click(object sender, EventArgs e)
        {
            panelMainBgColor_Click(sender, e);
        }

        private void btnMainPickFontColor_Click(object sender, EventArgs e)
        {
            panelMainFontColor_Click(sender, e);
        }

        /// <summary>
        /// The magnifier shows what a click on the page does: "+" goes to 100% and "-" back to the
        /// fitted view. Both cursors are static and shared, so each is built once and never
        /// disposed. If building one fails, the hand cursor is kept in its place, so the build is
        /// not tried again on every mouse move.
        /// </summary>
        private void UpdatePbMainZoomCursor()
        {
            if (originalImage == null)
            {
                pbMain.Cursor = Cursors.Default;
                return;
            }
            // Each of the two cursors is cached in its own field, and the current zoom state picks
            // which one.
            Cursor cursor = (_mainZoomActual ? _zoomOutCursor : _zoomInCursor);
            if (cursor == null)
            {
                try
                {
                    using (Bitmap bitmap = new Bitmap(32, 32, PixelFormat.Format32bppArgb))
                    {
                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        {
                            graphics.Clear(Color.Transparent);
                            using (Pen pen = new Pen(Color.Black, 2f))
                            {
                                // The lens is centred on 12,12, the hotspot, with the handle
                                // running to the lower right.
                                graphics.FillEllipse(Brushes.White, 4, 4, 16, 16);
                                graphics.DrawEllipse(pen, 4, 4, 16, 16);
                                // The horizontal bar is the minus; in the fitted view a vertical
                                // bar turns it into a plus.
                                graphics.DrawLine(pen, 8, 12, 16, 12);
                                if (!_mainZoomActual)
                                {
                                    graphics.DrawLine(pen, 12, 8, 12, 16);
                                }
                                pen.Width = 4f;
                                graphics.DrawLine(pen, 19, 19, 28, 28);
                            }
                        }
                        // The cursor is built from the bitmap before the using block disposes the
                        // bitmap.
                        cursor = CursorFromBitmap(bitmap, 12, 12);
                    }
                }
                catch
                {
                    cursor = Cursors.Hand;
                }
                if (_mainZoomActual)
                {
                    _zoomOutCursor = cursor;
                }
                else
                {
                    _zoomInCursor = cursor;
                }
            }
            pbMain.Cursor = cursor;
        }

        /// <summary>
        /// Builds a new Font from the style toggles, the family box and the size box; the caller
        /// disposes it. Points are turned into pixels at 96 per inch, and the font is made in pixel
        /// units, so text drawn into the image has the same pixel size whatever the Graphics' DPI:
        /// 12 pt gives 16 px. Arial is used when nothing, or a non-string item, is selected. If the
        /// constructor throws, for example for a style the family cannot show, plain Arial at the
        /// same size is returned.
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
            string family = cmbMainFontFamily.SelectedItem as string ?? "Arial";
            float points = (float)nudMainFontSize.Value;
            float pixels = Math.Max(1f, points * 96f / 72f);
            try
            {
                return new System.Drawing.Font(family, pixels, fontStyle, GraphicsUnit.Pixel);
            }
            catch
            {
                return new System.Drawing.Font("Arial", pixels, FontStyle.Regular, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Turns two corner points in any order into a rectangle of non-negative size. Example:
        /// (10, 20) and (4, 30) give X 4, Y 20, width 6, height 10. Equal X values give width 0.
        /// </summary>
        private static Rectangle GetNormRect(Point a, Point b)
        {
            int x = Math.Min(a.X, b.X);
            int y = Math.Min(a.Y, b.Y);
            int width = Math.Abs(a.X - b.X);
            int height = Math.Abs(a.Y - b.Y);
            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Fills the rectangle dragged from _mainEraseStart to _mainEraseEnd with the background
        /// colour, clipped to the image. A drag wholly off the image, or one with no area, does
        /// nothing and records no undo point. Otherwise the undo point is captured before drawing.
        /// The box is then given the edited bitmap and repainted, the page is written to the
        /// working file and the document is marked changed.
        /// </summary>
        private void CommitMainRectFill()
        {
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
            // A failure to write the working file is ignored here; the fill stays in memory and
            // the document is still marked dirty.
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
        /// Starts a stroke at an image point. Any leftover stroke state is dropped without undoing
        /// it. A full copy of the page is kept as the before-image for undo and for cancelling, and
        /// a dot is drawn at the start so a click without a drag still paints.
        /// </summary>
        private void BeginBrushStroke(Point imagePt)
        {
            if (originalImage == null)
            {
                return;
            }
            CancelBrushStrokeState(restoreImage: false);
            _mainBrushUndoSnapshot = new Bitmap(originalImage);
            _mainBrushing = true;
            _mainBrushLastPt = imagePt;
            DrawBrushSegment(imagePt, imagePt);
            pbMain.Invalidate();
        }

        /// <summary>
        /// Extends the stroke with a segment from the last point once the point has moved by at
        /// least a pixel; repeated events at the same point draw nothing.
        /// </summary>
        private void ContinueBrushStroke(Point imagePt)
        {
            if (!_mainBrushing || originalImage == null)
            {
                return;
            }
            int dx = imagePt.X - _mainBrushLastPt.X;
            int dy = imagePt.Y - _mainBrushLastPt.Y;
            if (dx * dx + dy * dy >= 1)
            {
                DrawBrushSegment(_mainBrushLastPt, imagePt);
                _mainBrushLastPt = imagePt;
                pbMain.Invalidate();
            }
        }

        /// <summary>
        /// Draws one piece of the stroke straight into originalImage with antialiasing, after both
        /// ends are moved 3 px up. Round caps and joins let consecutive segments meet without
        /// notches. A segment whose ends coincide is drawn as a filled ellipse.
        /// </summary>
        private void DrawBrushSegment(Point from, Point to)
        {
            if (originalImage == null)
            {
                return;
            }
            from = new Point(from.X, from.Y - 3);
            to = new Point(to.X, to.Y - 3);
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
                        if (from == to)
                        {
                            float radius = 10f;
                            graphics.FillEllipse(solidBrush, from.X - radius, from.Y - radius, MainBrushPenWidth, MainBrushPenWidth);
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

        /// <summary>
        /// Ends a stroke. The before-image is handed to the undo history, the page is flushed to
        /// the working file and the document is marked changed. Then the brush hint and cursor are
        /// shown again.
        /// </summary>
        private void FinishBrushStroke()
        {
            if (_mainBrushUndoSnapshot != null)
            {
                Bitmap bitmap = _mainBrushUndoSnapshot;
                // The field is cleared before the call so a later CancelBrushStrokeState cannot
                // restore or dispose this bitmap.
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

        /// <summary>
        /// Leaves the brush tool. With cancelStroke, the page is set back to the snapshot of a
        /// stroke in progress; otherwise what is painted stays. The brush cursor is taken off
        /// pbMain before it is disposed, so the box never keeps a disposed cursor. Then the
        /// toolbar, status and page are refreshed.
        /// </summary>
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
            if (_mainEditTool == MainEditTool.Brush)
            {
                _mainEditTool = MainEditTool.None;
            }
            if (pbMain != null && _mainBrushCursor != null && (object)pbMain.Cursor == _mainBrushCursor)
            {
                pbMain.Cursor = Cursors.Default;
            }
            DisposeBrushCursor();
            RefreshMainToolHighlights();
            RefreshStatusSuggestion();
            pbMain.Invalidate();
        }

        private string GetBrushModeStatusTip()
        {
            return "Color brush: drag to paint a thick freeform line in the brush/redact color. Ctrl+Z undoes a stroke. Esc: exits brush mode. / Bút tô màu: kéo để vẽ tự do các nét khá lớn bằng màu cọ/che. Ctrl+Z hoàn tác một nét. Esc: thoát chế độ bút tô màu.";
        }

        /// <summary>
        /// Drops the stroke state. The snapshot is drawn back over the page only when restoreImage
        /// is set and a stroke with a snapshot is running; the snapshot is disposed in every case.
        /// </summary>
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

        /// <summary>
        /// Drops the cached brush cursor, taking it off pbMain first, so the next EnsureBrushCursor
        /// builds it again.
        /// </summary>
        private void RebuildBrushCursor()
        {
            if (pbMain != null && _mainBrushCursor != null && (object)pbMain.Cursor == _mainBrushCursor)
            {
                pbMain.Cursor = Cursors.Default;
            }
            DisposeBrushCursor();
        }

        /// <summary>
        /// Returns the cached brush cursor or builds it on first use. The source is the brush
        /// button's image, else the brush resource, treated as missing if loading throws, else a
        /// drawn fallback. Near-white pixels, with every channel above 200, and pixels with alpha
        /// under 16 become transparent; all others become fully opaque. The result is centred on a
        /// 32x32 canvas, so a 24x24 icon lands at (4, 4) and a larger one is scaled to at most 32
        /// per side. The hotspot 16, 28 is near the bottom middle. Any failure uses the fallback,
        /// and Cross stands in for null.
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
                using (Bitmap source = new Bitmap(image))
                {
                    using (Bitmap masked = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
                    {
                        for (int i = 0; i < source.Height; i++)
                        {
                            for (int j = 0; j < source.Width; j++)
                            {
                                System.Drawing.Color pixel = source.GetPixel(j, i);
                                bool nearWhite = pixel.R > 200 && pixel.G > 200 && pixel.B > 200;
                                if (!nearWhite && pixel.A >= 16)
                                {
                                    masked.SetPixel(j, i, Color.FromArgb(255, pixel.R, pixel.G, pixel.B));
                                }
                                else
                                {
                                    masked.SetPixel(j, i, Color.Transparent);
                                }
                            }
                        }
                        using (Bitmap canvas = new Bitmap(32, 32, PixelFormat.Format32bppArgb))
                        {
                            using (Graphics graphics = Graphics.FromImage(canvas))
                            {
                                graphics.Clear(Color.Transparent);
                                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                                // Nearest-neighbour sampling with a half-pixel offset keeps the
                                // icon's pixel edges sharp when it is copied onto the canvas.
                                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                                int w = Math.Min(32, masked.Width);
                                int h = Math.Min(32, masked.Height);
                                int x = (32 - w) / 2;
                                int y = (32 - h) / 2;
                                graphics.DrawImage(masked,
                                    new Rectangle(x, y, w, h),
    new Rectangle(0, 0, masked.Width, masked.Height),
    GraphicsUnit.Pixel);
                            }
                            _mainBrushCursor = CursorFromBitmap(canvas, 16, 28);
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

        /// <summary>
        /// Draws a simple dark brush: a grey four-sided body and a darker tip ending at (2, 30),
        /// which is also the hotspot. Returns null if building fails.
        /// </summary>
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
                        return CursorFromBitmap(bitmap, 2, 30);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the bitmap as a one-image .cur file in memory and loads the cursor from it, so no
        /// user32 call is needed (Mono has none). The cursor keeps its own copy of the pixels, and
        /// the caller still owns and disposes the bitmap.
        /// </summary>
        private static Cursor CursorFromBitmap(Bitmap bitmap, int hotspotX, int hotspotY)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            // Mask rows hold one bit per pixel and are padded to whole 4-byte words.
            int maskStride = (width + 31) / 32 * 4;
            // Bytes after the BITMAPINFOHEADER: 4 per pixel of colour plus the mask. For 32x32 the
            // mask stride is (32 + 31) / 32 * 4 = 4, so the data is 4096 + 128 = 4224 bytes, and
            // the directory entry records 40 + 4224 = 4264.
            int pixelBytes = width * height * 4 + maskStride * height;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
                {
                    // Header: reserved, type 2 (cursor), one image.
                    writer.Write((short)0);
                    writer.Write((short)2);
                    writer.Write((short)1);
                    // Directory entry: size, no palette, reserved, hotspot, data length and offset
                    // (6 + 16 bytes of headers before it).
                    writer.Write((byte)width);
                    writer.Write((byte)height);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((short)hotspotX);
                    writer.Write((short)hotspotY);
                    writer.Write(40 + pixelBytes);
                    writer.Write(22);
                    // BITMAPINFOHEADER. The height counts the colour rows and the mask rows
                    // together, so it is twice the image height.
                    writer.Write(40);
                    writer.Write(width);
                    writer.Write(height * 2);
                    writer.Write((short)1);
                    writer.Write((short)32);
                    // Compression 0 means uncompressed. The image size follows, then resolution
                    // and colour counts left at zero.
                    writer.Write(0);
                    writer.Write(pixelBytes);
                    writer.Write(0);
                    writer.Write(0);
                    writer.Write(0);
                    writer.Write(0);
                    // Colour rows as BGRA, bottom row first.
                    for (int y = height - 1; y >= 0; y--)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            Color pixel = bitmap.GetPixel(x, y);
                            writer.Write(pixel.B);
                            writer.Write(pixel.G);
                            writer.Write(pixel.R);
                            writer.Write(pixel.A);
                        }
                    }
                    // Mask rows, bottom row first. A set bit lets the screen show through, so it
                    // marks the mostly transparent pixels.
                    for (int y = height - 1; y >= 0; y--)
                    {
                        byte[] row = new byte[maskStride];
                        for (int x = 0; x < width; x++)
                        {
                            // Bits run from the most significant bit, left to right. Example: a
                            // transparent pixel at x = 10 sets 0x80 >> 2 = 0x20 in byte 1.
                            if (bitmap.GetPixel(x, y).A < 128)
                            {
                                row[x / 8] |= (byte)(0x80 >> (x % 8));
                            }
                        }
                        writer.Write(row);
                    }
                    writer.Flush();
                    // The stream is rewound so Cursor reads it from the start, and it is read
                    // before the using blocks close it.
                    stream.Position = 0;
                    return new Cursor(stream);
                }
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

        /// <summary>
        /// Handles a press with the text tool. Presses are ignored while a new box is being dragged
        /// out. With a box being edited, a press on one of its eight handles starts a resize, one
        /// on its border band starts a move, one inside keeps typing, and one elsewhere accepts the
        /// text without starting a new box. With no box, the press starts dragging out a new one.
        /// Hit tests use display points so grab areas keep their screen size at any zoom, while the
        /// drag start is kept in image pixels.
        /// </summary>
        private void HandleTextToolMouseDown(Point imagePt, Point displayPt)
        {
            if (_mainTextCreating)
            {
                return;
            }
            if (_mainTextActive)
            {
                int handle = HitTestTextBoxHandle(displayPt);
                if (handle >= 0)
                {
                    _mainTextResizeHandle = handle;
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
                _mainTextRect = new Rectangle(imagePt, Size.Empty);
                pbMain.Invalidate();
            }
        }

        /// <summary>
        /// Follows the mouse with the text tool. A box being created stretches from its start to
        /// the pointer. A resize or move applies only while the left button is held, and a move is
        /// worked out from the rectangle saved at the press plus the total movement. Without a
        /// drag, the cursor shows what a press would do at the pointer.
        /// </summary>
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
                int handle = HitTestTextBoxHandle(e.Location);
                if (handle >= 0)
                {
                    pbMain.Cursor = CursorForHandle(handle);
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

        /// <summary>
        /// Finishes creating or dragging a box. A new box under 8 px on either side, as from a
        /// click without a drag, takes the default size at the start point. It is then clamped onto
        /// the page and typing begins.
        /// </summary>
        private void HandleTextToolMouseUp(MouseEventArgs e)
        {
            if (_mainTextCreating)
            {
                _mainTextCreating = false;
                Point point = MainDisplayToImage(e.Location);
                Rectangle normRect = GetNormRect(_mainTextCreateStart, point);
                if (normRect.Width < 8 || normRect.Height < 8)
                {
                    normRect = new Rectangle(_mainTextCreateStart, GetDefaultTextBoxSize());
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

        /// <summary>
        /// Sizes a box for a plain click from the current font: twelve line heights wide but at
        /// least 180 px, and three lines plus 10 px tall, with lines of at least 16 px. A 16 px
        /// line gives 192 by 58.
        /// </summary>
        private Size GetDefaultTextBoxSize()
        {
            using (System.Drawing.Font font = BuildMainCurrentFont())
            {
                int lineHeight = Math.Max(16, (int)Math.Ceiling(font.GetHeight()));
                return new Size(Math.Max(180, lineHeight * 12), lineHeight * 3 + 10);
            }
        }

        /// <summary>
        /// Keeps _mainTextRect on the page and at least 12 px each way. Size is limited first, so
        /// the shift that follows can always bring the box inside; on an image under 12 px the
        /// image size wins. Example: on a 1000x800 page, a 100-wide box at X 950 is moved to X 900.
        /// </summary>
        private void ClampTextRectToImage()
        {
            if (originalImage == null)
            {
                return;
            }
            int width = originalImage.Width;
            int height = originalImage.Height;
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

        /// <summary>
        /// Maps an image rectangle to display pixels through its two corners and orders the
        /// results, so the rectangle always has non-negative size.
        /// </summary>
        private Rectangle MainImageRectToDisplay(Rectangle r)
        {
            Point topLeft = MainImageToDisplay(new Point(r.Left, r.Top));
            Point bottomRight = MainImageToDisplay(new Point(r.Right, r.Bottom));
            return Rectangle.FromLTRB(Math.Min(topLeft.X, bottomRight.X), Math.Min(topLeft.Y, bottomRight.Y), Math.Max(topLeft.X, bottomRight.X), Math.Max(topLeft.Y, bottomRight.Y));
        }

        /// <summary>
        /// Returns the eight 8x8 grab squares centred on the corners and side midpoints of the box
        /// in display pixels. Their order is top-left, top, top-right, left, right, bottom-left,
        /// bottom, bottom-right, and ApplyTextBoxResize switches on these indexes. Returns null for
        /// an empty box.
        /// </summary>
        private Rectangle[] GetTextBoxHandlesDisplay()
        {
            if (_mainTextRect.Width <= 0 || _mainTextRect.Height <= 0)
            {
                return null;
            }
            Rectangle rectangle = MainImageRectToDisplay(_mainTextRect);
            int size = 8;
            int half = size / 2;
            int left = rectangle.Left;
            int top = rectangle.Top;
            int right = rectangle.Right;
            int bottom = rectangle.Bottom;
            int midX = (left + right) / 2;
            int midY = (top + bottom) / 2;
            return new Rectangle[8]
            {
                new Rectangle(left - half, top - half, size, size),
                new Rectangle(midX - half, top - half, size, size),
                new Rectangle(right - half, top - half, size, size),
                new Rectangle(left - half, midY - half, size, size),
                new Rectangle(right - half, midY - half, size, size),
                new Rectangle(left - half, bottom - half, size, size),
                new Rectangle(midX - half, bottom - half, size, size),
                new Rectangle(right - half, bottom - half, size, size)
            };
        }

        /// <summary>
        /// Returns the first handle whose square, grown by 3 px to 14x14, holds the point, or -1.
        /// In a small box where squares overlap, the lower index wins.
        /// </summary>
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
                rect.Inflate(3, 3);
                if (rect.Contains(displayPt))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// True for a point in the band 6 px either side of the box's border. Example: a display
        /// box at (10, 10) sized 100x40 has the outer area (4, 4, 112, 52) and the interior (16,
        /// 16, 88, 28). A box 12 px or less across on either axis has no interior, so anywhere in
        /// the outer area counts.
        /// </summary>
        private bool IsOnTextBoxMoveEdge(Point displayPt)
        {
            Rectangle rectangle = MainImageRectToDisplay(_mainTextRect);
            if (rectangle.Width <= 0 || rectangle.Height <= 0)
            {
                return false;
            }
            Rectangle rect = rectangle;
            rect.Inflate(6, 6);
            if (!rect.Contains(displayPt))
            {
                return false;
            }
            Rectangle interior = rectangle;
            interior.Inflate(-6, -6);
            if (interior.Width < 1 || interior.Height < 1)
            {
                return true;
            }
            return !interior.Contains(displayPt);
        }

        /// <summary>
        /// Resizes from the rectangle saved at the press by the total movement; a corner handle
        /// moves two sides and a side handle one. If the box would drop under 12 px, the dragged
        /// side is held 12 px from the opposite one. Example: dragging the bottom-right handle 200
        /// px left on a 100 px box gives width -100, so the right side is set to left + 12.
        /// </summary>
        private void ApplyTextBoxResize(Point imagePt)
        {
            int dx = imagePt.X - _mainTextDragStart.X;
            int dy = imagePt.Y - _mainTextDragStart.Y;
            int left = _mainTextRectStart.Left;
            int top = _mainTextRectStart.Top;
            int right = _mainTextRectStart.Right;
            int bottom = _mainTextRectStart.Bottom;
            switch (_mainTextResizeHandle)
            {
                case 0:
                    left += dx;
                    top += dy;
                    break;
                case 1:
                    top += dy;
                    break;
                case 2:
                    right += dx;
                    top += dy;
                    break;
                case 3:
                    left += dx;
                    break;
                case 4:
                    right += dx;
                    break;
                case 5:
                    left += dx;
                    bottom += dy;
                    break;
                case 6:
                    bottom += dy;
                    break;
                case 7:
                    right += dx;
                    bottom += dy;
                    break;
            }
            if (right - left < 12)
            {
                if (_mainTextResizeHandle == 0 || _mainTextResizeHandle == 3 || _mainTextResizeHandle == 5)
                {
                    left = right - 12;
                }
                else
                {
                    right = left + 12;
                }
            }
            if (bottom - top < 12)
            {
                if (_mainTextResizeHandle == 0 || _mainTextResizeHandle == 1 || _mainTextResizeHandle == 2)
                {
                    top = bottom - 12;
                }
                else
                {
                    bottom = top + 12;
                }
            }
            _mainTextRect = Rectangle.FromLTRB(left, top, right, bottom);
            ClampTextRectToImage();
            pbMain.Invalidate();
        }

        /// <summary>
        /// A typographic format with no extra padding that lays text from the top-left, shows only
        /// whole lines and trims nothing; the caller disposes it.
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

        /// <summary>
        /// Draws the live text into a rectangle on g, inset by MainTextBoxPad, in the current font
        /// and font colour. The caret is a '|' inserted at the caret index, clamped to the text
        /// length, and appears only when showCaret is set and the blink flag is on. The Graphics'
        /// page unit and text hint are changed for drawing and then put back, since g belongs to
        /// the caller.
        /// </summary>
        private void DrawMainTextInRect(Graphics g, Rectangle displayOrImageRect, bool showCaret)
        {
            if (g == null || displayOrImageRect.Width <= 0 || displayOrImageRect.Height <= 0)
            {
                return;
            }
            GraphicsUnit pageUnit = g.PageUnit;
            System.Drawing.Text.TextRenderingHint textRenderingHint = g.TextRenderingHint;
            using (System.Drawing.Font font = BuildMainCurrentFont())
            {
                using (SolidBrush solidBrush = new SolidBrush(_mainFontColor))
                {
                    using (StringFormat format = CreateMainTextFormat())
                    {
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        g.PageUnit = GraphicsUnit.Pixel;
                        string text = _mainLiveText.ToString();
                        int caret = Math.Max(0, Math.Min(_mainTextCaret, text.Length));
                        string shownText = (showCaret && _mainTextCursorOn ? text.Insert(caret, "|") : text);
                        RectangleF layoutRectangle = new RectangleF(displayOrImageRect.X + MainTextBoxPad, displayOrImageRect.Y + MainTextBoxPad, Math.Max(1f, displayOrImageRect.Width - MainTextBoxPad * 2f), Math.Max(1f, displayOrImageRect.Height - MainTextBoxPad * 2f));
                        g.DrawString(shownText, font, solidBrush, layoutRectangle, format);
                    }
                }
            }
            g.PageUnit = pageUnit;
            g.TextRenderingHint = textRenderingHint;
        }

        /// <summary>
        /// Types into the live text box: printable characters go in at the caret, and Esc drops the
        /// entry. Nothing is done unless a text entry is active.
        /// </summary>
        private void MainForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!_mainTextActive)
            {
                return;
            }
            char keyChar = e.KeyChar;
            if (keyChar != '\u001b')
            {
                // Enter and Backspace are marked handled without inserting anything. Other control
                // characters below space are left unhandled.
                if (keyChar == '\r' || keyChar == '\b')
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
