/*
 * Shows a dialog where the user picks where to move one or more pages: every page file becomes a
 * tile in a scrolling grid, the pages being moved are greyed and crossed out, and any other tile
 * can be chosen as the destination. The constructor builds all tiles at once with grey
 * placeholders. OnLoad then starts a thread-pool pass that renders each page into a thumbnail and
 * hands it to its tile through BeginInvoke. A shared CancellationTokenSource, cancelled on close
 * and on dispose, stops that pass and makes late thumbnails get disposed instead of shown. A move
 * button records DestinationIndex and MoveBefore and closes with OK; otherwise DestinationIndex
 * stays -1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace drasaTro
{
    internal class MovePageDialog : Form
    {
        // ── Tile dimensions in the panel (logical pixels) ──────────────────
        private const int TILE_W = 140;
        /// <summary>
        /// The 30 px between TILE_H and THUMB_H (170 − 140) is the strip under the thumbnail that
        /// holds the page label.
        /// </summary>
        private const int TILE_H = 170;
        private const int THUMB_H = 140;
        private const int TILE_GAP = 8;
        private const int TILES_PER_ROW = 8;

        private readonly string[] _pagePaths;
        /// <summary>
        /// Duplicate indices collapse in the set, and an index outside the page range simply
        /// matches no tile.
        /// </summary>
        private readonly HashSet<int> _sourceIndices;   // 0-based
        private readonly List<TilePanel> _tiles = new List<TilePanel>();

        /// <summary>
        /// Shared with the background thumbnail loader, which reads this instance to know when to
        /// stop.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// The chosen destination tile; null until the first valid click, and never a source tile
        /// because Tile_Clicked rejects those.
        /// </summary>
        private TilePanel _selected;

        // ── Designer fields ────────────────────────────────────────────────
        private System.ComponentModel.IContainer components = null;
        private FlowLayoutPanel flowPanel;
        private Panel pnlButtons;
        private Button btnMoveBefore;
        private Button btnMoveAfter;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>0-based index of the selected destination page. -1 if cancelled.</summary>
        public int DestinationIndex { get; private set; } = -1;

        /// <summary>True = place before the dest page; false = place after.</summary>
        public bool MoveBefore { get; private set; }

        /// <summary>Single-source constructor: 1-based page number of the page to move.</summary>
        public MovePageDialog(string[] pagePaths, int firstSelectedPageIndex)
            : this(pagePaths, new[] { firstSelectedPageIndex - 1 })
        {
        }

        /// <summary>Multi-select constructor: sourceIndices are 0-based.</summary>
        public MovePageDialog(string[] pagePaths, int[] sourceIndices)
        {
            _pagePaths = pagePaths ?? throw new ArgumentNullException(nameof(pagePaths));
            // A null array yields an empty set, so no tile is marked as a source. The single-page
            // constructor subtracts one first, so page 3 arrives here as index 2.
            _sourceIndices = new HashSet<int>(sourceIndices ?? Array.Empty<int>());
            // Must run before BuildTiles and UpdateButtons, which use flowPanel and the move
            // buttons it creates.
            InitializeComponent();
            BuildTiles();
            UpdateButtons();
        }

        // ── Build tile grid ────────────────────────────────────────────────
        private void BuildTiles()
        {
            // Suspending layout lets the panel lay out once after all tiles are added instead of
            // after each one.
            flowPanel.SuspendLayout();
            flowPanel.Controls.Clear();
            _tiles.Clear();

            for (int i = 0; i < _pagePaths.Length; i++)
            {
                // i is the page's 0-based position; it becomes OriginalIndex and later
                // DestinationIndex.
                var tile = new TilePanel(i, _pagePaths[i],
                                         _sourceIndices.Contains(i),
                                         TILE_W, TILE_H, THUMB_H);
                tile.TileClicked += Tile_Clicked;
                _tiles.Add(tile);
                flowPanel.Controls.Add(tile);
            }

            flowPanel.ResumeLayout();
        }

        private void Tile_Clicked(TilePanel tile)
        {
            // Source pages can't be picked, so a page is never moved relative to itself.
            if (tile.IsSource) return;
            // Clicking the already-selected tile again leaves it selected.
            if (_selected != null && _selected != tile)
                _selected.SetSelected(false);
            tile.SetSelected(true);
            _selected = tile;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            bool hasSelection = _selected != null;
            btnMoveBefore.Visible = hasSelection;
            btnMoveAfter.Visible = hasSelection;
            // btnOK stays hidden; InitializeComponent also wires its Click to btnMoveBefore_Click.
            btnOK.Visible = false;  // no separate OK — clicking tile + button does it
        }

        private void btnMoveBefore_Click(object sender, EventArgs e)
        {
            if (_selected == null)
                return;
            // Picking the tile labelled "Page 5" gives DestinationIndex 4.
            DestinationIndex = _selected.OriginalIndex;  // 0-based
            MoveBefore = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnMoveAfter_Click(object sender, EventArgs e)
        {
            if (_selected == null)
                return;
            DestinationIndex = _selected.OriginalIndex;
            MoveBefore = false;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        // ── Async thumbnail loading ────────────────────────────────────────
        private void LoadThumbnailsAsync()
        {
            // The worker walks its own copy of the list, so changes to _tiles on the UI thread
            // don't affect its enumeration.
            var tiles = new List<TilePanel>(_tiles);
            var cts = _cts;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                foreach (var tile in tiles)
                {
                    // Checked before each page; returning ends the whole pass and leaves the
                    // remaining tiles with placeholders.
                    if (cts.IsCancellationRequested) return;

                    Bitmap thumb = null;
                    try
                    {
                        // The full-size page is disposed at the end of this block; only the small
                        // canvas is kept.
                        using (var img = new Bitmap(tile.FilePath))
                        {
                            // Fits the page inside TILE_W by THUMB_H while keeping its aspect ratio.
                            // For a 1240×1754 page, scale = min(0.1129, 0.0798) = 0.0798, giving
                            // 98×140, drawn at x = (140 − 98) / 2 = 21, y = 0.
                            float scale = Math.Min((float)TILE_W / img.Width, (float)THUMB_H / img.Height);
                            // Math.Max keeps an extremely wide or tall page from scaling to a
                            // zero-pixel side.
                            int w = Math.Max(1, (int)(img.Width * scale));
                            int h = Math.Max(1, (int)(img.Height * scale));
                            var canvas = new Bitmap(TILE_W, THUMB_H);
                            using (var g = Graphics.FromImage(canvas))
                            {
                                g.Clear(Color.White);
                                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                g.DrawImage(img, (TILE_W - w) / 2, (THUMB_H - h) / 2, w, h);
                            }
                            thumb = canvas;
                        }
                    }
                    catch
                    {
                        // Unrenderable page — leave grey placeholder.
                    }

                    // Checked again after the slow decode: if the dialog closed meanwhile, the
                    // bitmap is freed here instead of being handed to the UI.
                    if (cts.IsCancellationRequested)
                    {
                        thumb?.Dispose();
                        return;
                    }

                    var capTile = tile;
                    var capThumb = thumb;
                    // BeginInvoke needs a window handle; without one, no update is queued for this
                    // tile.
                    if (IsHandleCreated)
                    {
                        try
                        {
                            BeginInvoke((Action)(() =>
                            {
                                // Re-checked on the UI thread because cancellation may happen
                                // between queueing and running. On success the tile owns the
                                // bitmap and disposes it with itself. A null thumbnail from a
                                // failed render keeps the grey placeholder.
                                if (!cts.IsCancellationRequested)
                                    capTile.SetThumbnail(capThumb);
                                else
                                    capThumb?.Dispose();
                            }));
                        }
                        catch (InvalidOperationException)
                        {
                            // The dialog closed and lost its handle after the check above.
                            capThumb?.Dispose();
                            // With the handle gone no later tile can be updated, so the pass
                            // stops.
                            return;
                        }
                    }
                }
            });
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Started here rather than in the constructor because Load runs after the window
            // handle exists, which the loader's IsHandleCreated check needs.
            LoadThumbnailsAsync();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stop thumbnail background work once the dialog closes.
            _cts.Cancel();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Also cancels here, covering a dialog that is disposed without ever being closed.
                _cts?.Cancel();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        // ── TilePanel — one clickable thumbnail tile in the grid ───────────
        private class TilePanel : Panel
        {
            /// <summary>
            /// Null until the loader delivers a thumbnail; OnPaint draws it and Dispose frees it.
            /// </summary>
            private Bitmap _thumb;
            private bool _selected;
            private readonly int _tileW;
            private readonly int _tileH;
            private readonly int _thumbH;

            public int OriginalIndex { get; }
            public string FilePath { get; }
            public bool IsSource { get; }

            public event Action<TilePanel> TileClicked;

            public TilePanel(int idx, string path, bool isSource,
                             int tileW, int tileH, int thumbH)
            {
                OriginalIndex = idx;
                FilePath = path;
                IsSource = isSource;
                _tileW = tileW;
                _tileH = tileH;
                _thumbH = thumbH;
                Size = new Size(tileW, tileH);
                BackColor = Color.White;
                // Only pickable tiles show the hand cursor.
                Cursor = isSource ? Cursors.Default : Cursors.Hand;
                DoubleBuffered = true;
                // Four pixels on each side gives an 8 px gap between neighbouring tiles.
                Margin = new Padding(4);
            }

            public void SetThumbnail(Bitmap bmp)
            {
                _thumb = bmp;
                Invalidate();
            }

            public void SetSelected(bool sel)
            {
                _selected = sel;
                Invalidate();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _thumb?.Dispose();
                base.Dispose(disposing);
            }

            protected override void OnMouseClick(MouseEventArgs e)
            {
                base.OnMouseClick(e);
                // Only left clicks select a tile.
                if (e.Button == MouseButtons.Left)
                    TileClicked?.Invoke(this);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                var g = e.Graphics;
                // Source grey takes priority over selection; the selected blue also fills the
                // label strip.
                g.Clear(IsSource ? Color.FromArgb(220, 220, 220)
                       : _selected ? Color.SteelBlue : Color.White);

                // Thumbnail
                var thumbRect = new Rectangle(0, 0, _tileW, _thumbH);
                if (_thumb != null)
                    g.DrawImage(_thumb, thumbRect);
                else
                {
                    using (var brush = new SolidBrush(Color.FromArgb(200, 200, 205)))
                        g.FillRectangle(brush, thumbRect);
                }

                // Darken for source pages
                if (IsSource)
                {
                    // An alpha of 130 lets the thumbnail show faintly through the grey wash.
                    using (var brush = new SolidBrush(Color.FromArgb(130, 180, 180, 180)))
                        g.FillRectangle(brush, thumbRect);

                    // Diagonal X
                    using (var p = new Pen(Color.Black, 3f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    {
                        // The cross is inset 6 px from each thumbnail corner.
                        g.DrawLine(p, 6, 6, _tileW - 6, _thumbH - 6);
                        g.DrawLine(p, _tileW - 6, 6, 6, _thumbH - 6);
                    }
                }

                // Border
                using (var pen = new Pen(_selected ? Color.White : Color.LightGray, 1f))
                    g.DrawRectangle(pen, 0, 0, _tileW - 1, _thumbH - 1);

                // Page number label
                var label = $"Page {OriginalIndex + 1}";
                var labelColor = _selected ? Color.White
                               : IsSource ? Color.Gray : Color.Black;
                // The label strip spans 0..140 horizontally and 140..170 vertically, 30 px high.
                var labelRect = new Rectangle(0, _thumbH, _tileW, _tileH - _thumbH);
                using (var fmt = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisCharacter
                })
                using (var brush = new SolidBrush(labelColor))
                    g.DrawString(label, Font, brush, labelRect, fmt);

                // Selection ring (blue border on all four sides)
                if (_selected)
                {
                    // The 2 px pen starts at (1,1) with the size reduced by 3, so the ring runs
                    // around the whole tile, label included, and stays inside its bounds.
                    using (var pen = new Pen(Color.DodgerBlue, 2f))
                        g.DrawRectangle(pen, 1, 1, _tileW - 3, _tileH - 3);
                }
            }
        }

        /// <summary>
        /// The grid is anchored on all sides so it grows with the window, the button strip stays at
        /// the bottom, and Cancel stays at its right edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnMoveBefore = new System.Windows.Forms.Button();
            this.btnMoveAfter = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowPanel
            // 
            this.flowPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.flowPanel.AutoScroll = true;
            this.flowPanel.BackColor = System.Drawing.Color.FromArgb(245, 245, 248);
            this.flowPanel.Location = new System.Drawing.Point(8, 8);
            this.flowPanel.Name = "flowPanel";
            this.flowPanel.Padding = new System.Windows.Forms.Padding(4);
            this.flowPanel.Size = new System.Drawing.Size(1220, 542);
            this.flowPanel.TabIndex = 0;
            // 
            // btnMoveBefore
            // 
            this.btnMoveBefore.Location = new System.Drawing.Point(8, 10);
            this.btnMoveBefore.Name = "btnMoveBefore";
            this.btnMoveBefore.Size = new System.Drawing.Size(170, 34);
            this.btnMoveBefore.TabIndex = 0;
            this.btnMoveBefore.Text = "Move before this page";
            this.btnMoveBefore.Visible = false;
            this.btnMoveBefore.Click += new System.EventHandler(this.btnMoveBefore_Click);
            // 
            // btnMoveAfter
            // 
            this.btnMoveAfter.Location = new System.Drawing.Point(186, 10);
            this.btnMoveAfter.Name = "btnMoveAfter";
            this.btnMoveAfter.Size = new System.Drawing.Size(160, 34);
            this.btnMoveAfter.TabIndex = 1;
            this.btnMoveAfter.Text = "Move after this page";
            this.btnMoveAfter.Visible = false;
            this.btnMoveAfter.Click += new System.EventHandler(this.btnMoveAfter_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(354, 10);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 34);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.Visible = false;
            this.btnOK.Click += new System.EventHandler(this.btnMoveBefore_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.Location = new System.Drawing.Point(1148, 10);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 34);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pnlButtons
            // 
            this.pnlButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlButtons.Controls.Add(this.btnMoveBefore);
            this.pnlButtons.Controls.Add(this.btnMoveAfter);
            this.pnlButtons.Controls.Add(this.btnOK);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Location = new System.Drawing.Point(0, 562);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(1236, 54);
            this.pnlButtons.TabIndex = 1;
            // 
            // MovePageDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1236, 622);
            this.Controls.Add(this.flowPanel);
            this.Controls.Add(this.pnlButtons);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.Name = "MovePageDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Move page to…";
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
