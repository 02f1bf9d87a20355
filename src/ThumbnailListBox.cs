/*
 * Shows a list of image files as fixed-height rows, each a square thumbnail centered above a
 * label, with all drawing done by this control's own paint code rather than per-item draw events.
 * SetFiles replaces the rows, cancels any load still running through a shared cancellation source,
 * and queues one thread-pool job per file that decodes and scales the image and posts the finished
 * bitmap back to the UI thread. Row height follows the client width, and painting, hit testing and
 * scroll clamping all compute row positions from TopIndex and that one height. In PDF mode rows
 * get a checkbox and extra menu entries, and clicks, checkboxes and menu entries only raise events
 * or change in-memory flags on the items. The scroll position is captured and restored around
 * selection changes and list rebuilds so the view does not jump.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace drasaTro
{
    /// <summary>
    /// Owner-draw ListBox that shows a large thumbnail image with the filename underneath.
    /// File loading/rendering happens on a background thread so the UI stays responsive.
    /// Checkboxes appear for PDF files; checking them enables batch ops (Delete, Move Selected Pages).
    /// Right-clicking an item shows the standard page context menu.
    /// This control performs NO file system operations — it only reports the requested
    /// page actions through its events; the owning form carries them out.
    /// </summary>
    internal class ThumbnailListBox : ListBox
    {
        // ── Layout ────────────────────────────────────────────────────────────
        private const int ITEM_PADDING = 4;

        /// <summary>Height reserved for the filename label under the thumbnail.</summary>
        private const int TEXT_HEIGHT = 20;

        /// <summary>
        /// The floor keeps the thumbnail visible when the control is narrow; the ceiling, together
        /// with TEXT_HEIGHT and the 12 px margin, makes a row come to 223 + 20 + 12 = 255 px at
        /// most.
        /// </summary>
        private const int MIN_THUMB = 40; // never shrink below this
        private const int MAX_THUMB = 255 - TEXT_HEIGHT - 12; // a list box row is at most 255 px
        /// <summary>
        /// GetCheckboxRect uses both of these for drawing and for click tests, so the painted box
        /// and the clickable area always agree.
        /// </summary>
        private const int CB_SIZE = 16;
        private const int CB_OFFSET = 6;

        /// <summary>
        /// Example: client width 200 gives a 192 px thumbnail; any width under 48 still gives 40,
        /// and any width over 231 gives 223.
        /// </summary>
        private int ThumbSize
            => Math.Max(MIN_THUMB, Math.Min(MAX_THUMB, ClientSize.Width - 8));

        /// <summary>
        /// At client width 200 this is 192 + 20 + 12 = 224 px. Every row shares this height, which
        /// is what lets arithmetic like Y / ItemHeight + TopIndex find the row under a point.
        /// </summary>
        private int DynItemHeight
            => ThumbSize + TEXT_HEIGHT + 12;
        // ─────────────────────────────────────────────────────────────────────

        /// <summary>
        /// Page actions requested from the context menu or the checkboxes.
        /// </summary>
        public event EventHandler<ThumbnailActionEventArgs> ItemRotateRight;
        /// <summary>
        /// Apart from ItemSelectToggle, which a checkbox click also raises, these events are raised
        /// only from the fallback menu built by BuildLegacyContextMenu.
        /// </summary>
        public event EventHandler<ThumbnailActionEventArgs> ItemRotateLeft;
        public event EventHandler<ThumbnailActionEventArgs> ItemRotate180;
        public event EventHandler<ThumbnailActionEventArgs> ItemMarkDelete;
        public event EventHandler<ThumbnailActionEventArgs> ItemUnmarkDelete;
        public event EventHandler<ThumbnailActionEventArgs> ItemDeskewRight;
        public event EventHandler<ThumbnailActionEventArgs> ItemDeskewLeft;
        public event EventHandler<ThumbnailActionEventArgs> ItemEdit;
        public event EventHandler<ThumbnailActionEventArgs> ItemExtract;
        public event EventHandler<ThumbnailActionEventArgs> ItemSelectToggle;
        public event EventHandler<ThumbnailActionEventArgs> ItemMoveTo;
        public event EventHandler<ThumbnailActionEventArgs> ItemMoveUp;
        public event EventHandler<ThumbnailActionEventArgs> ItemMoveDown;
        public event EventHandler<ThumbnailActionEventArgs> ItemClearBgColor;

        /// <summary>
        /// Optional: when set, a right-click shows the menu returned by this
        /// delegate instead of the built-in fallback menu.
        /// </summary>
        public Func<int, ContextMenuStrip> BuildPageContextMenu { get; set; }

        /// <summary>
        /// Read directly by painting, mouse handling and the fallback menu; it switches on
        /// checkboxes, "Page NNN" labels and the PDF-only menu entries.
        /// </summary>
        private bool _isPdf;
        public bool IsPdf
        {
            get => _isPdf;
            // Repaints at once because labels and checkbox visibility depend on this flag.
            set { _isPdf = value; Invalidate(); }
        }

        // ── Debug log ─────────────────────────────────────────────────────────
        // Set DEBUG = true and point DebugOutput at any TextBox (multiline recommended).
        // Every selection/scroll event is appended with a timestamp.
        // Set DEBUG = false (or leave DebugOutput null) to disable at runtime.
        public static bool DEBUG;
        /// <summary>
        /// DEBUG is static, so one switch covers every instance, while each instance writes to its
        /// own DebugOutput box.
        /// </summary>
        public System.Windows.Forms.TextBox DebugOutput { get; set; }

        private void DbgLog(string msg)
        {
            if (!DEBUG) return;
            // Reads the property once so the null check, the disposed check and the write all use
            // the same box.
            var tb = DebugOutput;
            if (tb == null || tb.IsDisposed) return;
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + "  " + msg;
            // When called from a thread other than the box's own, the append is posted to the
            // box's thread instead of touching the control directly.
            if (tb.InvokeRequired)
                tb.BeginInvoke((Action)(() => AppendDebug(tb, line)));
            else
                AppendDebug(tb, line);
        }

        private static void AppendDebug(System.Windows.Forms.TextBox tb, string line)
        {
            tb.AppendText(line + Environment.NewLine);
            // Once the box passes 500 lines, everything up to the first line break after the
            // midpoint of the text is dropped, so about the older half goes and the cut lands on a
            // line boundary. A box holding 40,000 characters is cut at the first '\n' at or after
            // index 20,000.
            if (tb.Lines.Length > 500)
            {
                int cut = tb.Text.IndexOf('\n', tb.Text.Length / 2);
                if (cut > 0) tb.Text = tb.Text.Substring(cut + 1);
            }
            // Moves the caret to the end and scrolls there so the newest line stays in view.
            tb.SelectionStart = tb.Text.Length;
            tb.ScrollToCaret();
        }
        // ─────────────────────────────────────────────────────────────────────

        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Remembers the last selected row so OnSelectedIndexChanged can repaint the row that lost
        /// the highlight; -1 means no row.
        /// </summary>
        private int _prevSelectedIndex = -1;
        private ContextMenuStrip _contextMenu; // the last menu shown, disposed when the next one is built

        // ── Constructor ───────────────────────────────────────────────────────

        public ThumbnailListBox()
        {
            // UserPaint routes all painting through OnPaint, and with AllPaintingInWmPaint and
            // double buffering each paint is drawn into one buffer.
            SetStyle(ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.UserPaint, true);

            // Fixed draw mode gives every row the same ItemHeight, which GetItemBounds and the
            // mouse hit tests rely on; with IntegralHeight off the last row may show partly cut
            // off instead of the control shrinking to whole rows.
            DrawMode = DrawMode.OwnerDrawFixed;
            IntegralHeight = false;
            ScrollAlwaysVisible = false;
            HorizontalScrollbar = false;
            Font = new Font("Segoe UI", 8f);
            // Sets the initial row height from the current width.
            UpdateItemHeight();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A width change alters ThumbSize, so the row height is recomputed; existing bitmaps
            // are not rebuilt but are scaled into the new thumbnail rectangle when drawn.
            UpdateItemHeight();
            Invalidate();
        }

        private void UpdateItemHeight()
        {
            int h = DynItemHeight;
            // Assigns only when the height actually differs, so repeated resizes at the same width
            // leave ItemHeight untouched.
            if (ItemHeight != h)
                ItemHeight = h;
        }

        /// <summary>
        /// Intercepts Windows scroll messages so that arrow / Page / Home / End keys
        /// behave predictably instead of requiring multiple key-presses due to the
        /// IntegralHeight boundary issue.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_ERASEBKGND = 0x0014;
            if (m.Msg == WM_ERASEBKGND)
                return;                               // background is painted in OnPaint

            const int WM_VSCROLL = 0x0115;

            if (m.Msg == WM_VSCROLL)
            {
                // The top row before the scroll is kept only for the log line.
                int topBefore = TopIndex;
                // The low word of wParam is the scroll request code; the high word is not used
                // here.
                int wParamLow = m.WParam.ToInt32() & 0xFFFF;

                // The system performs the scroll first; the code below only adjusts its result.
                base.WndProc(ref m);

                int topAfter = TopIndex;

                // SB_PAGEUP (2) / SB_PAGEDOWN (3): move one more row so a page
                // scroll never stops on a partially shown item.
                if (wParamLow == 2 || wParamLow == 3)
                {
                    // Counts the rows that fit completely. Example: client height 600 and row
                    // height 224 give 2, so with 10 items the top row can go no further than index
                    // 8; page down from a result of 3 then lands on 4, and page up from 3 lands on
                    // 2.
                    int fullVisibleCount = ClientSize.Height / ItemHeight;
                    int maxTopIndex = Math.Max(0, Items.Count - fullVisibleCount);

                    if (wParamLow == 3 && topAfter < maxTopIndex)
                        TopIndex = Math.Min(topAfter + 1, maxTopIndex);
                    else if (wParamLow == 2 && topAfter > 0)
                        TopIndex = Math.Max(topAfter - 1, 0);

                    // Re-reads TopIndex so the log shows where the list actually ended up.
                    topAfter = TopIndex;
                    Invalidate();
                }

                DbgLog(string.Format("WM_VSCROLL  wParam=0x{0:X4}  TopIndex {1}→{2}  Items={3}  ItemH={4}  ClientH={5}",
                    m.WParam.ToInt32(), topBefore, topAfter, Items.Count, ItemHeight, ClientSize.Height));
                // base.WndProc already ran above, so it must not run a second time.
                return;
            }

            base.WndProc(ref m);
        }

        // ── GetItemBounds ─────────────────────────────────────────────────────

        private Rectangle GetItemBounds(int index)
        {
            // Rows are stacked down from the current top row. Example: TopIndex 3, row height 224
            // and index 5 give a rectangle starting at y = 448; rows above the top get a negative
            // y.
            int fromTop = index - TopIndex;
            return new Rectangle(0, fromTop * ItemHeight,
                ClientSize.Width, ItemHeight);
        }

        // ── Paint ─────────────────────────────────────────────────────────────

        protected override void OnPaint(PaintEventArgs e)
        {
            // An empty list still clears the whole surface, since the erase message is ignored in
            // WndProc.
            if (Items.Count == 0) { e.Graphics.Clear(BackColor); return; }

            var g = e.Graphics;
            g.Clear(BackColor);
            // Smooths scaling when a stored bitmap is drawn into a thumbnail rectangle of a
            // different size, for example after a resize.
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            int first = TopIndex;
            int itemH = ItemHeight;
            // Visits rows from TopIndex through one partly shown row. Example: client height 500
            // and row height 224 give ceil(2.23) = 3, so rows TopIndex to TopIndex + 3 are
            // visited, capped at the last item.
            int last = Math.Min(Items.Count - 1,
                first + (int)Math.Ceiling((double)ClientSize.Height / itemH));

            for (int idx = first; idx <= last; idx++)
            {
                var b = GetItemBounds(idx);
                // Only rows touching the invalidated area are drawn, so an InvalidateItem call
                // redraws that one row.
                if (e.ClipRectangle.IntersectsWith(b))
                {
                    bool selected = idx == SelectedIndex;
                    var st = selected
                        ? DrawItemState.Selected
                        : DrawItemState.Default;
                    // Focus is shown only on the selected row and only while the control holds
                    // keyboard focus.
                    if (Focused && selected)
                        st |= DrawItemState.Focus;
                    DrawSingleItem(g, idx, b, st);
                }
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            int prev = _prevSelectedIndex;
            int cur = SelectedIndex;
            _prevSelectedIndex = cur;

            // Repaints the row that lost the selection and the row that gained it; an index of -1
            // on either side is ignored by InvalidateItem's range check.
            if (prev != cur)
                InvalidateItem(prev);

            InvalidateItem(cur);
            DbgLog($"SelectedIndexChanged  SelectedIndex={cur}  TopIndex={TopIndex}  prev={prev}");
            base.OnSelectedIndexChanged(e);
        }

        /// <summary>
        /// No-op override.  In OwnerDrawFixed mode with no DrawItem handler registered,
        /// Windows may still send WM_DRAWITEM to the owner as a fallback before our
        /// WM_REFLECT handler fires in base.WndProc.  Leaving this empty guarantees no
        /// double-draw regardless of the message path taken.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
        }

        // ── Item painting ─────────────────────────────────────────────────────

        private void DrawSingleItem(Graphics g, int index, Rectangle bounds,
            DrawItemState state)
        {
            var item = (ThumbnailItem)Items[index];
            bool selected = (state & DrawItemState.Selected) != 0;
            // Read once so the thumbnail box, label position and checkbox all use one size for the
            // whole row.
            int thumbSize = ThumbSize;

            // Row background (alternating stripes)
            using (var bg = new SolidBrush(selected
                ? SystemColors.Highlight
                : index % 2 == 0 ? Color.White : Color.FromArgb(245, 245, 250)))
                g.FillRectangle(bg, bounds);

            // Thumbnail
            int thumbX = bounds.Left + (bounds.Width - thumbSize) / 2;
            // The thumbnail is centered horizontally with ITEM_PADDING above it. Example: row
            // width 200 and thumbnail 192 put its left edge at x = 4.
            int thumbY = bounds.Top + ITEM_PADDING;
            var thumbRect = new Rectangle(thumbX, thumbY, thumbSize, thumbSize);

            // Thumbnail is null until its load finishes, after a load failed, and while
            // RefreshThumbnail reloads it; a gray box with an ellipsis is drawn instead.
            if (item.Thumbnail != null)
            {
                g.DrawImage(item.Thumbnail, thumbRect);
            }
            else
            {
                using (var placeholder = new SolidBrush(Color.FromArgb(210, 210, 215)))
                    g.FillRectangle(placeholder, thumbRect);
                using (var sf = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                })
                using (var brush = new SolidBrush(Color.Gray))
                    g.DrawString("…", Font, brush, thumbRect, sf);
            }

            // Delete mark: grey veil with a cross
            if (item.MarkedDelete)
            {
                // Alpha 160 lets the page show faintly through the veil; the cross runs corner to
                // corner, 4 px inside the thumbnail.
                using (var veil = new SolidBrush(Color.FromArgb(160, 200, 200, 200)))
                    g.FillRectangle(veil, thumbRect);
                using (var pen = new Pen(Color.Black, 4f))
                {
                    pen.StartCap = LineCap.Round;
                    pen.EndCap = LineCap.Round;
                    g.DrawLine(pen, thumbRect.Left + 4, thumbRect.Top + 4, thumbRect.Right - 4, thumbRect.Bottom - 4);
                    g.DrawLine(pen, thumbRect.Right - 4, thumbRect.Top + 4, thumbRect.Left + 4, thumbRect.Bottom - 4);
                }
            }

            // The border goes on last, over the image and veil; in a selected row it takes the
            // highlight text color to stand out on the highlight background.
            using (var border = new Pen(selected ? SystemColors.HighlightText : Color.LightGray))
                g.DrawRectangle(border, thumbRect);

            // Label
            int textTop = thumbY + thumbSize + 2;
            // The label strip starts 2 px under the thumbnail and ends ITEM_PADDING above the row
            // bottom; long names are cut with an ellipsis.
            var textRect = new Rectangle(bounds.Left + ITEM_PADDING, textTop,
                bounds.Width - 8, bounds.Bottom - textTop - ITEM_PADDING);
            Color textColor = selected ? SystemColors.HighlightText : SystemColors.ControlText;
            using (var sf = new StringFormat
            {
                Trimming = StringTrimming.EllipsisCharacter,
                Alignment = StringAlignment.Center
            })
            using (var brush = new SolidBrush(textColor))
                g.DrawString(item.GetDisplayLabel(_isPdf), Font, brush, textRect, sf);

            // Checkbox (PDF pages only)
            if (_isPdf)
            {
                // Drawn after the thumbnail, so at narrow widths the box sits on top of the
                // image's top-left corner.
                Rectangle cb = GetCheckboxRect(bounds);
                ButtonState cbState = item.PageChecked ? ButtonState.Checked : ButtonState.Normal;
                ControlPaint.DrawCheckBox(g, cb, cbState | ButtonState.Flat);
            }

            if ((state & DrawItemState.Focus) != 0)
                ControlPaint.DrawFocusRectangle(g, bounds);
        }

        private void InvalidateItem(int index)
        {
            // Rows outside the visible range need no repaint, so calls with -1 or off-screen
            // indices do nothing.
            if (index < 0 || index >= Items.Count) return;
            int first = TopIndex;
            // Same visible range as OnPaint, including the partly shown row.
            int last = first + (int)Math.Ceiling((double)ClientSize.Height / ItemHeight);
            if (index >= first && index <= last)
                Invalidate(GetItemBounds(index));
        }

        // ── Checkbox geometry ─────────────────────────────────────────────────

        private static Rectangle GetCheckboxRect(Rectangle itemBounds)
        {
            // Placed relative to the row rectangle, so the result moves with TopIndex through
            // GetItemBounds.
            return new Rectangle(
                itemBounds.Left + CB_OFFSET,
                itemBounds.Top + CB_OFFSET,
                CB_SIZE, CB_SIZE);
        }

        // ── Mouse handling ────────────────────────────────────────────────────

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Integer division maps a y position to a row. Example: y 300, row height 224 and
                // TopIndex 4 give 1 + 4 = 5. A click below the last item gives an index past the
                // end and falls through to base.
                int idx = e.Y / ItemHeight + TopIndex;
                if (DEBUG)
                    DbgLog($"MouseDown   e.Y={e.Y}  ItemH={ItemHeight}  TopIndex={TopIndex}  → calcIdx={idx}  SelIdx={SelectedIndex}  Items={Items.Count}");
                if (idx >= 0 && idx < Items.Count)
                {
                    if (_isPdf)
                    {
                        Rectangle cb = GetCheckboxRect(GetItemBounds(idx));
                        // A checkbox hit flips the flag and raises ItemSelectToggle without
                        // changing the selection; returning before base keeps the list box from
                        // acting on the click.
                        if (cb.Contains(e.Location))
                        {
                            DbgLog($"MouseDown   checkbox hit idx={idx}");
                            var item = (ThumbnailItem)Items[idx];
                            item.PageChecked = !item.PageChecked;
                            InvalidateItem(idx);
                            ItemSelectToggle?.Invoke(this,
                                new ThumbnailActionEventArgs(idx, item.FilePath, item.PageChecked));
                            Focus();
                            return;
                        }
                    }

                    // For a row click the selection is set here, and base is not called.
                    Focus();

                    // Setting SelectedIndex may make Windows reposition TopIndex
                    // (EnsureVisible). Capture what TopIndex SHOULD be and restore it
                    // afterwards, so one click = exactly one scroll event at most.
                    int desiredTop = TopIndex;

                    DbgLog($"MouseDown   setting SelectedIndex={idx}  (desiredTop={desiredTop})");
                    SelectedIndex = idx;

                    // Restore on next message-loop idle turn — guarantees our value
                    // overwrites whatever scrolling was posted in the meantime.
                    int capturedTop = desiredTop;
                    // Restores TopIndex once the message queue has processed what setting
                    // SelectedIndex posted, clamped the same way as in SetFiles so the list never
                    // scrolls past its last full page.
                    BeginInvoke((Action)(() =>
                    {
                        // Guards the division when ItemHeight is zero.
                        int fullVisible = ItemHeight > 0 ? ClientSize.Height / ItemHeight : 1;
                        int maxTop = Math.Max(0, Items.Count - fullVisible);
                        int restored = Math.Min(capturedTop, maxTop);

                        DbgLog($"BeginInvoke restore  TopIndex {TopIndex}→{restored}  SelIdx={SelectedIndex}");

                        if (TopIndex != restored)
                        {
                            TopIndex = restored;
                            Invalidate();
                        }
                    }));
                    return;
                }
                DbgLog($"MouseDown   idx={idx} out of range — falling through to base");
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Swallows the mouse-up of a checkbox click and shows the context menu on
        /// right-click.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The release of a checkbox click is consumed so nothing follows the toggle done in
            // OnMouseDown.
            if (e.Button == MouseButtons.Left && _isPdf)
            {
                int idx = e.Y / ItemHeight + TopIndex;
                if (idx >= 0 && idx < Items.Count)
                {
                    Rectangle cb = GetCheckboxRect(GetItemBounds(idx));
                    if (cb.Contains(e.Location))
                    {
                        return;
                    }
                }
            }

            // Left-button releases never reach base; other buttons do, and a right-button release
            // over a row opens the menu at the cursor.
            if (e.Button != MouseButtons.Left)
            {
                base.OnMouseUp(e);
                if (e.Button == MouseButtons.Right)
                {
                    int idx = e.Y / ItemHeight + TopIndex;
                    if (idx >= 0 && idx < Items.Count)
                        ShowContextMenu(idx, e.Location);
                }
            }
        }

        // ── Keyboard ──────────────────────────────────────────────────────────

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only logs the state before and after; key navigation itself is left to the list box.
            DbgLog($"KeyDown  Key={e.KeyCode}  SelIdx={SelectedIndex}  TopIndex={TopIndex}  Items={Items.Count}");
            base.OnKeyDown(e);
            DbgLog($"KeyDown  after-base  SelIdx={SelectedIndex}  TopIndex={TopIndex}");
        }

        // ── Context menu ──────────────────────────────────────────────────────

        private void ShowContextMenu(int idx, Point location)
        {
            // Preferred path: the owner installs its own menu builder here.
            var cms = (BuildPageContextMenu != null)
                ? BuildPageContextMenu(idx)
                : BuildLegacyContextMenu(idx);
            // A builder that returns null suppresses the menu for that row, and the previously
            // shown menu is kept.
            if (cms == null) return;
            // The control owns the shown menu from here on: the old one is disposed when it is
            // replaced, and the last one in Dispose.
            _contextMenu?.Dispose();
            _contextMenu = cms;
            cms.Show(this, location);
        }

        /// <summary>
        /// Fallback; only runs when nobody installed BuildPageContextMenu
        /// (kept so the control still works standalone).
        /// </summary>
        private ContextMenuStrip BuildLegacyContextMenu(int idx)
        {
            // The index and item are captured by the entry handlers below, so an entry acts on the
            // row that was right-clicked even if the selection moves before the click.
            var item = (ThumbnailItem)Items[idx];
            var cms = new ContextMenuStrip();
            // Decided when the menu is built: more than one checked page switches the extract and
            // move entries to their selected-pages wording. The same events are raised either way.
            bool multiChecked = GetCheckedPageIndices().Length > 1;

            // Arg runs inside each handler, so IsChecked reports the checked state at the moment
            // the entry is clicked.
            Add(cms, "CLEAR page background color", () => ItemClearBgColor?.Invoke(this, Arg(idx, item)));
            cms.Items.Add(new ToolStripSeparator());
            Add(cms, "Rotate page right 90°", () => ItemRotateRight?.Invoke(this, Arg(idx, item)));
            Add(cms, "Rotate page left 90°", () => ItemRotateLeft?.Invoke(this, Arg(idx, item)));
            Add(cms, "Rotate page 180°", () => ItemRotate180?.Invoke(this, Arg(idx, item)));
            // PDF mode adds the delete-mark entry, offering mark or unmark according to the item's
            // current flag.
            if (_isPdf)
            {
                cms.Items.Add(new ToolStripSeparator());
                if (!item.MarkedDelete)
                    Add(cms, "Mark page delete", () => ItemMarkDelete?.Invoke(this, Arg(idx, item)));
                else
                    Add(cms, "Unmark page delete", () => ItemUnmarkDelete?.Invoke(this, Arg(idx, item)));
            }
            cms.Items.Add(new ToolStripSeparator());
            Add(cms, "Rotate page right 1°", () => ItemDeskewRight?.Invoke(this, Arg(idx, item)));
            Add(cms, "Rotate page left 1°", () => ItemDeskewLeft?.Invoke(this, Arg(idx, item)));
            cms.Items.Add(new ToolStripSeparator());
            Add(cms, "Edit page content", () => ItemEdit?.Invoke(this, Arg(idx, item)));
            if (_isPdf)
            {
                cms.Items.Add(new ToolStripSeparator());
                // Does the same as a checkbox click: flip the flag, repaint the row, and raise
                // ItemSelectToggle with the new state.
                Add(cms, item.PageChecked ? "Deselect page" : "Select page",
                    () =>
                    {
                        item.PageChecked = !item.PageChecked;
                        InvalidateItem(idx);
                        ItemSelectToggle?.Invoke(this, new ThumbnailActionEventArgs(idx, item.FilePath, item.PageChecked));
                    });
                cms.Items.Add(new ToolStripSeparator());
                if (multiChecked)
                {
                    Add(cms, "Extract selected pages… (*)", () => ItemExtract?.Invoke(this, Arg(idx, item)));
                    cms.Items.Add(new ToolStripSeparator());
                    Add(cms, "Move selected pages up", () => ItemMoveUp?.Invoke(this, Arg(idx, item)));
                    Add(cms, "Move selected pages down", () => ItemMoveDown?.Invoke(this, Arg(idx, item)));
                    Add(cms, "Move selected pages to…", () => ItemMoveTo?.Invoke(this, Arg(idx, item)));
                }
                else
                {
                    Add(cms, "Extract this page… (*)", () => ItemExtract?.Invoke(this, Arg(idx, item)));
                    cms.Items.Add(new ToolStripSeparator());
                    Add(cms, "Move this page up", () => ItemMoveUp?.Invoke(this, Arg(idx, item)));
                    Add(cms, "Move this page down", () => ItemMoveDown?.Invoke(this, Arg(idx, item)));
                    Add(cms, "Move this page to…", () => ItemMoveTo?.Invoke(this, Arg(idx, item)));
                }
            }
            return cms;
        }

        private static ThumbnailActionEventArgs Arg(int idx, ThumbnailItem item)
            => new ThumbnailActionEventArgs(idx, item.FilePath, item.PageChecked);

        private static void Add(ContextMenuStrip cms, string text, Action action)
        {
            var mi = new ToolStripMenuItem(text);
            // Wraps the action in a Click handler that ignores the sender and event arguments.
            mi.Click += (s, e) => action();
            cms.Items.Add(mi);
        }

        // ── Checkbox state (called by MainForm) ───────────────────────────────

        public bool TogglePageChecked(int index)
        {
            // Out-of-range indices change nothing and report false. Unlike a checkbox click, no
            // ItemSelectToggle event is raised; the new state is returned to the caller instead.
            if (index < 0 || index >= Items.Count) return false;
            var item = (ThumbnailItem)Items[index];
            item.PageChecked = !item.PageChecked;
            InvalidateItem(index);
            return item.PageChecked;
        }

        public bool IsPageChecked(int index)
        {
            if (index < 0 || index >= Items.Count) return false;
            return ((ThumbnailItem)Items[index]).PageChecked;
        }

        public void SetAllPagesChecked(bool isChecked)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var item = (ThumbnailItem)Items[i];
                // Only rows whose flag actually changes are repainted.
                if (item.PageChecked != isChecked)
                {
                    item.PageChecked = isChecked;
                    InvalidateItem(i);
                }
            }
        }

        // ── Public API ────────────────────────────────────────────────────────

        /// <summary>
        /// True when the list already holds exactly these files in this order.
        /// </summary>
        public bool MatchesFiles(string[] paths)
        {
            // A null or empty array matches only an empty list. Paths are compared position by
            // position with ordinal case-insensitive comparison, so a differently cased path still
            // matches while the same files in another order do not.
            if (paths == null || paths.Length == 0) return Items.Count == 0;
            if (Items.Count != paths.Length) return false;
            for (int i = 0; i < paths.Length; i++)
            {
                // A row that is not a ThumbnailItem yields null and counts as a mismatch.
                var item = Items[i] as ThumbnailItem;
                if (item == null ||
                    !string.Equals(item.FilePath, paths[i], StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        public string SelectedFilePath
            => (SelectedItem as ThumbnailItem)?.FilePath;

        public void SetFiles(string[] paths, int selectedIndex = -1)
        {
            // Cancel in-flight load BEFORE clearing
            _cts.Cancel();
            // Cancelling first makes jobs still queued or running from the previous load discard
            // their bitmaps; the new source gives this load its own token.
            _cts.Dispose();
            _cts = new CancellationTokenSource();

            // Bitmaps of the old rows are disposed before the rows are cleared.
            foreach (ThumbnailItem old in Items)
                old.Thumbnail?.Dispose();

            // Remember where the user was reading.
            int savedTop = TopIndex;

            // BeginUpdate and EndUpdate hold off repainting while the rows are replaced and the
            // selection is set.
            BeginUpdate();
            Items.Clear();

            if (paths != null)
                foreach (string p in paths)
                    Items.Add(new ThumbnailItem(p));

            // An out-of-range selectedIndex leaves nothing selected.
            if (selectedIndex >= 0 && selectedIndex < Items.Count)
                SelectedIndex = selectedIndex;
            EndUpdate();

            // Restore scroll position (clamped so it never shows empty space).
            int fullVisible = ItemHeight > 0 ? ClientSize.Height / ItemHeight : 1;
            // Example: saved top 7, a new list of 5 items and 2 full rows visible give maxTop 3,
            // so the list opens with row 3 at the top.
            int maxTop = Math.Max(0, Items.Count - fullVisible);
            TopIndex = Math.Min(savedTop, maxTop);

            DbgLog($"SetFiles  selectedIndex={selectedIndex}  preserveTop={savedTop}  maxTop={maxTop}  finalTop={TopIndex}");

            Invalidate();

            // A null array leaves the list empty and starts no load; an empty array starts a load
            // with nothing to queue.
            if (paths != null)
                StartAsyncLoading(_cts.Token);
        }

        /// <summary>
        /// Change the selected item without rebuilding the thumbnail list,
        /// keeping the current scroll position where possible.
        /// </summary>
        public void SetSelectedIndex(int selectedIndex)
        {
            // Out-of-range or already selected indices return without touching the selection or
            // the scroll position.
            if (selectedIndex < 0 || selectedIndex >= Items.Count) return;
            if (SelectedIndex == selectedIndex) return;

            int savedTop = TopIndex;
            // Setting SelectedIndex may scroll the list; the saved top is put back afterwards,
            // clamped to the last full page.
            SelectedIndex = selectedIndex;

            int fullVisible = ItemHeight > 0 ? ClientSize.Height / ItemHeight : 1;
            int maxTop = Math.Max(0, Items.Count - fullVisible);
            int clamped = Math.Min(savedTop, maxTop);
            if (TopIndex != clamped) TopIndex = clamped;

            DbgLog($"SetSelectedIndex  →{selectedIndex}  TopIndex={TopIndex}");
        }

        /// <summary>
        /// Scroll the list just enough to bring <paramref name="index"/> into view.
        /// Use after programmatic scrolling where TopIndex alone may leave the item
        /// straddling the bottom edge.
        /// </summary>
        public void EnsureIndexVisible(int index)
        {
            if (index < 0 || index >= Items.Count) return;

            // At least one row counts as visible even when the client area is shorter than one
            // row.
            int fullVisible = ItemHeight > 0 ? Math.Max(1, ClientSize.Height / ItemHeight) : 1;
            int maxTop = Math.Max(0, Items.Count - fullVisible);

            // Scrolls only when needed. Example: TopIndex 2, 3 full rows and 10 items: index 1
            // makes row 1 the top; index 7 gives 7 - 3 + 1 = 5, so row 7 becomes the last full
            // row; indices 2 to 4 leave the top unchanged.
            int target = TopIndex;
            if (index < TopIndex)
                target = index;
            else if (index >= TopIndex + fullVisible)
                target = Math.Min(index - fullVisible + 1, maxTop);

            int clamped = Math.Max(0, Math.Min(target, maxTop));

            if (TopIndex != clamped)
                TopIndex = clamped;

            // Repaints even when TopIndex did not move.
            Invalidate();
            DbgLog($"EnsureIndexVisible  index={index}  TopIndex={TopIndex}");
        }

        public void SelectByPath(string path)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // The first case-insensitive match wins; a path not in the list leaves the
                // selection as it is.
                if (((ThumbnailItem)Items[i]).FilePath.Equals(path, StringComparison.OrdinalIgnoreCase))
                {
                    SelectedIndex = i;
                    return;
                }
            }
        }

        // ── Delete marks ──────────────────────────────────────────────────────

        public void MarkDeleteItem(int index)
        {
            // A delete mark is only a flag on the in-memory item, shown as a veil and cross;
            // out-of-range indices are ignored.
            if (index < 0 || index >= Items.Count) return;
            ((ThumbnailItem)Items[index]).MarkedDelete = true;
            InvalidateItem(index);
        }

        public void UnmarkDeleteItem(int index)
        {
            if (index < 0 || index >= Items.Count) return;
            ((ThumbnailItem)Items[index]).MarkedDelete = false;
            InvalidateItem(index);
        }

        public bool IsItemMarkedDelete(int index)
        {
            if (index < 0 || index >= Items.Count) return false;
            return ((ThumbnailItem)Items[index]).MarkedDelete;
        }

        /// <summary>
        /// Indices come back in ascending row order.
        /// </summary>
        public int[] GetMarkedDeleteIndices()
        {
            var result = new List<int>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (((ThumbnailItem)Items[i]).MarkedDelete)
                    result.Add(i);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Ascending row order; the fallback menu counts these to choose between single-page and
        /// multi-page wording.
        /// </summary>
        public int[] GetCheckedPageIndices()
        {
            var result = new List<int>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (((ThumbnailItem)Items[i]).PageChecked)
                    result.Add(i);
            }
            return result.ToArray();
        }

        /// <summary>Refresh the thumbnail bitmap for the item at <paramref name="index"/>
        /// by reloading it from disk on a background thread.</summary>
        public void RefreshThumbnail(int index)
        {
            if (index < 0 || index >= Items.Count) return;
            var item = (ThumbnailItem)Items[index];

            // Dispose old bitmap so the file handle is released
            item.Thumbnail?.Dispose();
            // Cleared so the row shows the placeholder until the reload finishes.
            item.Thumbnail = null;
            InvalidateItem(index);

            // Size and token are taken now on the UI thread; a later SetFiles cancels this token
            // and the reload's result is then thrown away.
            int snapThumb = ThumbSize;
            CancellationToken ct = _cts.Token;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Cancellation is checked before decoding, after decoding and again on the UI
                // thread, since SetFiles can run at any point in between.
                if (ct.IsCancellationRequested) return;
                Bitmap thumb = null;
                try
                {
                    // Any file or decode error leaves thumb null, so the placeholder stays.
                    using (var src = new Bitmap(item.FilePath))
                        thumb = MakeThumbnail(src, snapThumb);
                }
                catch { /* keep blank */ }

                if (ct.IsCancellationRequested) { thumb?.Dispose(); return; }

                // Without a window handle there is no thread to post to, so nothing is posted.
                if (IsHandleCreated)
                {
                    BeginInvoke((Action)delegate
                    {
                        if (ct.IsCancellationRequested) { thumb?.Dispose(); return; }
                        // Disposes any bitmap the item received in the meantime before storing the
                        // new one; the repaint uses the index passed when the call was made.
                        item.Thumbnail?.Dispose();
                        item.Thumbnail = thumb;
                        InvalidateItem(index);
                    });
                }
            });
        }

        // ── Async background loader ───────────────────────────────────────────

        private void StartAsyncLoading(CancellationToken ct)
        {
            // Copies the rows into a separate list so the jobs hold the item objects that were
            // loaded now.
            var snapshot = new List<ThumbnailItem>();
            foreach (ThumbnailItem item in Items)
                snapshot.Add(item);

            // ThumbSize reads the control's size, so it is taken once here on the UI thread and
            // passed to every job.
            int snapThumb = ThumbSize;

            foreach (ThumbnailItem item in snapshot)
            {
                if (ct.IsCancellationRequested) return;

                ThumbnailItem capture = item;
                // One thread-pool job per file, all queued at once; they may finish in any order
                // and each posts its own result.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if (ct.IsCancellationRequested) return;
                    Bitmap thumb = null;
                    try
                    {
                        using (var src = new Bitmap(capture.FilePath))
                            thumb = MakeThumbnail(src, snapThumb);
                    }
                    catch { /* keep blank thumbnail */ }

                    if (ct.IsCancellationRequested) { thumb?.Dispose(); return; }

                    if (IsHandleCreated)
                    {
                        BeginInvoke((Action)delegate
                        {
                            if (ct.IsCancellationRequested)
                            {
                                thumb?.Dispose();
                                return;
                            }
                            // Disposes any bitmap already on the item, such as one set by
                            // RefreshThumbnail, before replacing it.
                            capture.Thumbnail?.Dispose();
                            capture.Thumbnail = thumb;
                            // Finds the row by object, so the repaint hits wherever the item sits
                            // now; -1 means the item is no longer in the list.
                            int ci = Items.IndexOf(capture);
                            if (ci >= 0) InvalidateItem(ci);
                        });
                    }
                });
            }
        }

        // ── Create a consistently-sized thumbnail ─────────────────────────────

        private static Bitmap MakeThumbnail(Bitmap src, int size)
        {
            // Fits the source inside the square while keeping its aspect ratio, centered on white.
            // Example: 800 x 600 into 192 gives ratio 0.24 and a 192 x 144 image drawn 24 px from
            // the top.
            float ratio = Math.Min((float)size / src.Width, (float)size / src.Height);
            // Clamped to 1 px so a very thin source still gives a drawable width and height.
            int w = Math.Max(1, (int)(src.Width * ratio));
            int h = Math.Max(1, (int)(src.Height * ratio));

            // The result is always size x size and belongs to the caller, which stores it on the
            // item.
            var canvas = new Bitmap(size, size);
            using (var g = Graphics.FromImage(canvas))
            {
                g.Clear(Color.White);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(src, (size - w) / 2, (size - h) / 2, w, h);
            }
            return canvas;
        }

        // ── Cleanup ───────────────────────────────────────────────────────────

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling makes queued jobs and pending UI callbacks see the token as cancelled
                // and drop their bitmaps.
                _cts.Cancel();
                _cts.Dispose();
                foreach (ThumbnailItem item in Items)
                    item.Thumbnail?.Dispose();
                _contextMenu?.Dispose();
            }
            base.Dispose(disposing);
        }

        // ── Inner types ───────────────────────────────────────────────────────

        private sealed class ThumbnailItem
        {
            public string FilePath { get; }
            public string FileName => Path.GetFileName(FilePath);
            public string GetDisplayLabel(bool isPdf)
            {
                if (isPdf)
                {
                    string nameNoExt = Path.GetFileNameWithoutExtension(FilePath);
                    // A name of "Page-" followed by an integer is relabeled: "Page-7.png" becomes
                    // "Page 007" and "Page-1234" becomes "Page 1234"; any other name, or any name
                    // outside PDF mode, shows the plain file name.
                    if (nameNoExt.StartsWith("Page-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (int.TryParse(nameNoExt.Substring(5), out int num))
                            return string.Format("Page {0:D3}", num);
                    }
                }
                return Path.GetFileName(FilePath);
            }
            /// <summary>
            /// Set and replaced on the UI thread by the loaders; null until a load succeeds.
            /// </summary>
            public Bitmap Thumbnail { get; set; }
            public bool PageChecked { get; set; }
            public bool MarkedDelete { get; set; }

            public ThumbnailItem(string path)
            {
                FilePath = path;
            }
        }
    }

    /// <summary>
    /// Carries the row index, file path and checked flag for the page-action events raised by
    /// ThumbnailListBox.
    /// </summary>
    internal class ThumbnailActionEventArgs : EventArgs
    {
        public int ItemIndex { get; }
        public string FilePath { get; }
        public bool IsChecked { get; }
        /// <summary>
        /// IsChecked stays false when the caller leaves it out.
        /// </summary>
        public ThumbnailActionEventArgs(int index, string path, bool isChecked = false)
        {
            ItemIndex = index;
            FilePath = path;
            IsChecked = isChecked;
        }
    }
}
