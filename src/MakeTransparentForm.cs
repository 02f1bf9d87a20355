/*
 * Lets the user make a background color transparent in a copy of an image, on one of two tabs. On
 * the manual tab, each left click on a zoomed preview picks that pixel's color and sets alpha to 0
 * on matching pixels, within the tolerance slider. With "outer only" checked, only matching
 * regions connected to the border are cleared. On the auto tab, a background task runs the same
 * routine once with white at tolerance 2. A one-second timer counts the wait, and a generation
 * counter drops results that arrive after a newer run or after closing. The OK buttons hand back a
 * copy through ResultBitmap, and the chosen tab and option are kept through vxFormUtil.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace drasaTro
{
    public partial class MakeTransparentForm : Form
    {
        /// <summary>
        /// Private copy of the caller's image, left unmodified; it is the source for ResetPreview
        /// and for every auto run, and is disposed in OnFormClosed.
        /// </summary>
        private readonly Bitmap _original;
        /// <summary>
        /// Current manual result; every successful click replaces it with a new bitmap and disposes
        /// the previous one, so removals accumulate.
        /// </summary>
        private Bitmap _preview;

        /// <summary>
        /// Result of the last successful auto run; stays null until one completes.
        /// </summary>
        private Bitmap _previewAuto;

        /// <summary>
        /// Seconds shown in the auto status text; the Tick handler caps it at 99 so it always fits
        /// two digits.
        /// </summary>
        private int _autoWaitSeconds;
        /// <summary>
        /// True while a background task is pending, so re-entering the auto tab does not start a
        /// second one.
        /// </summary>
        private bool _autoProcessRunning;
        /// <summary>
        /// Once true, re-entering the auto tab just redisplays _previewAuto instead of recomputing.
        /// </summary>
        private bool _autoProcessDone;

        private const string RegLastTabKey = "insertImagePreviewTabIndex";
        private const string RegMatchOuterOnlyKey = "insertImagePreviewMatchOuterOnly";

        // Incremented for each automatic run and when this form is closed so stale background work is ignored.
        private int _autoProcessGeneration;

        /// <summary>
        /// Assigned only by the OK handlers, always as a fresh copy, so it outlives the form's
        /// bitmaps disposed in OnFormClosed.
        /// </summary>
        public Bitmap ResultBitmap { get; private set; }
        /// <summary>
        /// Also updated by ApplyZoom, so the auto OK path returns the zoom slider's ratio as last
        /// applied rather than 1.
        /// </summary>
        public float ResultZoomRatio { get; private set; } = 1f;

        /// <summary>
        /// WireEvents runs before RestoreSettingsFromRegistry, so a restored checked state raises
        /// CheckedChanged and is written straight back.
        /// </summary>
        public MakeTransparentForm(Bitmap image)
        {
            InitializeComponent();
            _original = new Bitmap(image);
            _preview = new Bitmap(_original);
            WireEvents();
            RestoreSettingsFromRegistry();
        }

        private void WireEvents()
        {
            trackZoom.Scroll += trackZoom_Scroll;
            trackTolerance.Scroll += trackTolerance_Scroll;
            btnReset.Click += btnReset_Click;
            pbPreview.MouseClick += pbPreview_MouseClick;
            btnOk.Click += btnOk_Click;
            btnCancel.Click += btnCancel_Click;
            btnOkAuto.Click += btnOkAuto_Click;
            btnCancelAuto.Click += btnCancelAuto_Click;
            timerAutoTransparent.Tick += timerAutoTransparent_Tick;
            tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged;
            chkMatchOuterOnly.CheckedChanged += chkMatchOuterOnly_CheckedChanged;
        }

        /// <summary>
        /// Only the exact string "1" checks the option. An unparsable or out-of-range tab index
        /// falls back to 0, which is the auto tab because it is added to tabControl1 first.
        /// </summary>
        private void RestoreSettingsFromRegistry()
        {
            string matchOuterOnly = vxFormUtil.ReadOneItemFromRegistry(RegMatchOuterOnlyKey, "0");
            chkMatchOuterOnly.Checked = string.Equals(matchOuterOnly, "1", StringComparison.Ordinal);

            int tabIndex;
            if (!int.TryParse(
                    vxFormUtil.ReadOneItemFromRegistry(RegLastTabKey, "0"),
                    out tabIndex) ||
                tabIndex < 0 ||
                tabIndex >= tabControl1.TabCount)
            {
                tabIndex = 0;
            }

            tabControl1.SelectedIndex = tabIndex;
        }

        private void SaveLastTabToRegistry()
        {
            try
            {
                vxFormUtil.WriteOneItemToRegistry(
                    RegLastTabKey,
                    tabControl1.SelectedIndex.ToString());
            }
            catch
            {
                // Ignore registry write failures; tab state is non-critical.
            }
        }

        private void SaveMatchOuterOnlyToRegistry()
        {
            try
            {
                vxFormUtil.WriteOneItemToRegistry(
                    RegMatchOuterOnlyKey,
                    chkMatchOuterOnly.Checked ? "1" : "0");
            }
            catch
            {
                // Ignore registry write failures; option state is non-critical.
            }
        }

        private void chkMatchOuterOnly_CheckedChanged(object sender, EventArgs e)
        {
            SaveMatchOuterOnlyToRegistry();
        }

        /// <summary>
        /// StretchImage makes the picture box size alone decide the displayed zoom, which is what
        /// ApplyZoom sets. If the restored tab is the auto tab, its processing starts as soon as
        /// the form loads.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            pbPreview.Image = _preview;
            pbPreview.SizeMode = PictureBoxSizeMode.StretchImage;
            ApplyZoom();
            lblToleranceValue.Text = trackTolerance.Value + "%";
            lblZoomValue.Text = trackZoom.Value + "%";

            if (tabControl1.SelectedTab == tabAutoTransparent)
            {
                BeginAutoTransparentProcess();
            }
            else
            {
                ResetAutoUiIdle();
            }
        }

        /// <summary>
        /// Leaving the auto tab only stops the timer. A running task still finishes, and because
        /// the generation is unchanged, its result is stored for the next visit.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            SaveLastTabToRegistry();

            if (tabControl1.SelectedTab == tabAutoTransparent)
            {
                BeginAutoTransparentProcess();
            }
            else
            {
                StopAutoTimerOnly();
            }
        }

        private void ResetAutoUiIdle()
        {
            StopAutoTimerOnly();
            lblProcessStatus.Text = "Status";
            btnOkAuto.Visible = false;
            btnCancelAuto.Visible = false;
        }

        private void StopAutoTimerOnly()
        {
            timerAutoTransparent.Stop();
        }

        /// <summary>
        /// There are three cases. A finished result is simply shown again; a pending run is left
        /// alone; otherwise a new background run starts with the original shown at half size until
        /// the result arrives.
        /// </summary>
        private void BeginAutoTransparentProcess()
        {
            if (_autoProcessDone && _previewAuto != null)
            {
                pbPreviewAuto.Image = _previewAuto;
                lblProcessStatus.Text = "Transparent image is ready";
                btnOkAuto.Visible = true;
                btnCancelAuto.Visible = true;
                StopAutoTimerOnly();
                return;
            }

            if (_autoProcessRunning)
            {
                return;
            }

            _autoProcessRunning = true;
            _autoProcessDone = false;
            _autoWaitSeconds = 0;

            btnOkAuto.Visible = false;
            btnCancelAuto.Visible = false;
            lblProcessStatus.Text = "Making transparent image, please wait (00)";

            pbPreviewAuto.SizeMode = PictureBoxSizeMode.StretchImage;
            pbPreviewAuto.Image = _original;
            pbPreviewAuto.SizeMode = PictureBoxSizeMode.StretchImage;
            // Half-size preview overrides the designer's 480x480; for example, an 800x600 image
            // gives a 400x300 box, never below 1x1.
            int previewW = Math.Max(1, (int)Math.Round(_original.Width * 0.5D));
            int previewH = Math.Max(1, (int)Math.Round(_original.Height * 0.5D));
            pbPreviewAuto.Size = new Size(previewW, previewH);
            pbPreviewAuto.Invalidate();

            // Stop before Start restarts the one-second interval from zero.
            timerAutoTransparent.Stop();
            timerAutoTransparent.Start();

            // Captured so the UI callback can tell whether this run is still the latest one.
            int generation = ++_autoProcessGeneration;
            Color pick = Color.White;
            // The task reads its own copy, never _original, which the UI thread disposes when the
            // form closes.
            Bitmap sourceCopy = new Bitmap(_original);

            Task.Run(() =>
            {
                Bitmap transparent = null;
                try
                {
                    // Tolerance 2 gives a squared threshold of about 312, so (250,250,250) with
                    // distance² 75 is cleared but (240,240,240) with 675 is not.
                    transparent = MakeTransparentBitmap(sourceCopy, pick, 2, matchOuterOnly: false);
                }
                catch
                {
                    transparent?.Dispose();
                    transparent = null;
                }
                finally
                {
                    sourceCopy.Dispose();
                }

                try
                {
                    // BeginInvoke would throw once the handle is gone; that throw is caught below
                    // and the bitmap disposed.
                    if (IsDisposed)
                    {
                        transparent?.Dispose();
                        return;
                    }

                    BeginInvoke((Action)(() =>
                    {
                        // Runs on the UI thread. A closed form or a newer generation means nobody
                        // will use this bitmap, so it is disposed here.
                        if (IsDisposed || generation != _autoProcessGeneration)
                        {
                            transparent?.Dispose();
                            return;
                        }

                        _autoProcessRunning = false;

                        // On failure only Cancel is offered; _autoProcessDone stays false, so
                        // returning to the tab retries.
                        if (transparent == null)
                        {
                            timerAutoTransparent.Stop();
                            lblProcessStatus.Text = "Failed to make transparent image.";
                            btnCancelAuto.Visible = true;
                            return;
                        }

                        _previewAuto?.Dispose();
                        _previewAuto = transparent;
                        pbPreviewAuto.Image = _previewAuto;
                        pbPreviewAuto.Invalidate();

                        timerAutoTransparent.Stop();
                        _autoProcessDone = true;
                        lblProcessStatus.Text = "Transparent image is ready";
                        btnOkAuto.Visible = true;
                        btnCancelAuto.Visible = true;
                    }));
                }
                catch
                {
                    transparent?.Dispose();
                }
            });
        }

        /// <summary>
        /// Fires every 1000 ms while a run is pending; stopped on success, failure, tab change and
        /// close.
        /// </summary>
        private void timerAutoTransparent_Tick(object sender, EventArgs e)
        {
            _autoWaitSeconds++;
            if (_autoWaitSeconds > 99)
            {
                _autoWaitSeconds = 99;
            }

            lblProcessStatus.Text =
                "Making transparent image, please wait (" +
                _autoWaitSeconds.ToString("00") +
                ")";
        }

        /// <summary>
        /// Slider range 10–100 maps to a scale factor 0.1–1.0; for example, at 50 a 640x480 preview
        /// becomes 320x240. Each side is kept at 1 pixel or more.
        /// </summary>
        private void ApplyZoom()
        {
            if (_preview == null)
            {
                return;
            }

            float z = trackZoom.Value / 100f;
            int w = Math.Max(1, (int)Math.Round(_preview.Width * z));
            int h = Math.Max(1, (int)Math.Round(_preview.Height * z));
            pbPreview.Size = new Size(w, h);
            ResultZoomRatio = z;
            lblZoomValue.Text = trackZoom.Value + "%";
        }

        private void trackZoom_Scroll(object sender, EventArgs e)
        {
            ApplyZoom();
        }

        /// <summary>
        /// Changing tolerance discards earlier removals and restarts from the original; the new
        /// value applies from the next click.
        /// </summary>
        private void trackTolerance_Scroll(object sender, EventArgs e)
        {
            lblToleranceValue.Text = trackTolerance.Value + "%";
            // Re-render preview using new tolerance is left to user click.
            ResetPreview();
        }

        /// <summary>
        /// Setting Value in code does not raise Scroll, so the label is updated by hand; unchecking
        /// does raise CheckedChanged and saves the option.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            trackTolerance.Value = 0;
            lblToleranceValue.Text = "0%";
            chkMatchOuterOnly.Checked = false;
            ResetPreview();
        }

        /// <summary>
        /// Replaces the manual result with a fresh copy of _original and re-applies zoom to its
        /// size.
        /// </summary>
        private void ResetPreview()
        {
            _preview?.Dispose();
            _preview = new Bitmap(_original);
            pbPreview.Image = _preview;
            ApplyZoom();
        }

        /// <summary>
        /// Maps the click back to image pixels by dividing by zoom; at 50%, a click at (100,40)
        /// picks pixel (200,80). Clicks outside the image are ignored.
        /// </summary>
        private void pbPreview_MouseClick(object sender, MouseEventArgs e)
        {
            if (_preview == null || e.Button != MouseButtons.Left)
            {
                return;
            }

            float zoom = trackZoom.Value / 100f;
            int x = (int)(e.X / zoom);
            int y = (int)(e.Y / zoom);
            if (x < 0 || x >= _preview.Width || y < 0 || y >= _preview.Height)
            {
                return;
            }

            // Picked from the current preview, so pixels cleared earlier still carry their RGB and
            // can be picked again; ColorsMatch ignores alpha.
            Color pick = _preview.GetPixel(x, y);
            // Runs synchronously on the UI thread, unlike the auto tab.
            Bitmap updated = MakeTransparentBitmap(_preview, pick, trackTolerance.Value, chkMatchOuterOnly.Checked);
            if (updated == null)
            {
                return;
            }

            _preview.Dispose();
            _preview = updated;
            pbPreview.Image = _preview;
            pbPreview.Invalidate();
        }

        /// <summary>
        /// Returns a new bitmap and leaves source unchanged. Matching pixels keep their RGB and get
        /// alpha 0; a null source yields null.
        /// </summary>
        private static Bitmap MakeTransparentBitmap(Bitmap source, Color target, int tolerancePercent, bool matchOuterOnly)
        {
            if (source == null)
            {
                return null;
            }

            Bitmap result = new Bitmap(source);

            // The outer-only mode is a breadth-first flood fill. It is seeded from matching border
            // pixels and spreads to the four direct neighbours that also match. Matching areas
            // enclosed by non-matching pixels stay opaque.
            if (matchOuterOnly)
            {
                int w = source.Width;
                int h = source.Height;
                bool[,] visited = new bool[w, h];
                Queue<Point> pending = new Queue<Point>();

                // Seed from border pixels that match target color.
                for (int x = 0; x < w; x++)
                {
                    if (!visited[x, 0] && ColorsMatch(source.GetPixel(x, 0), target, tolerancePercent))
                    {
                        // Marking visited when enqueuing, not when dequeuing, means each pixel is
                        // queued at most once, including corners seen by both border loops.
                        visited[x, 0] = true;
                        pending.Enqueue(new Point(x, 0));
                    }

                    if (!visited[x, h - 1] && ColorsMatch(source.GetPixel(x, h - 1), target, tolerancePercent))
                    {
                        visited[x, h - 1] = true;
                        pending.Enqueue(new Point(x, h - 1));
                    }
                }

                for (int y = 0; y < h; y++)
                {
                    if (!visited[0, y] && ColorsMatch(source.GetPixel(0, y), target, tolerancePercent))
                    {
                        visited[0, y] = true;
                        pending.Enqueue(new Point(0, y));
                    }

                    if (!visited[w - 1, y] && ColorsMatch(source.GetPixel(w - 1, y), target, tolerancePercent))
                    {
                        visited[w - 1, y] = true;
                        pending.Enqueue(new Point(w - 1, y));
                    }
                }

                while (pending.Count > 0)
                {
                    Point p = pending.Dequeue();
                    Color src = source.GetPixel(p.X, p.Y);
                    result.SetPixel(p.X, p.Y, Color.FromArgb(0, src.R, src.G, src.B));

                    int nx;
                    int ny;

                    nx = p.X - 1; ny = p.Y;
                    if (nx >= 0 && !visited[nx, ny] &&
                        ColorsMatch(source.GetPixel(nx, ny), target, tolerancePercent))
                    {
                        visited[nx, ny] = true;
                        pending.Enqueue(new Point(nx, ny));
                    }

                    nx = p.X + 1; ny = p.Y;
                    if (nx < w && !visited[nx, ny] &&
                        ColorsMatch(source.GetPixel(nx, ny), target, tolerancePercent))
                    {
                        visited[nx, ny] = true;
                        pending.Enqueue(new Point(nx, ny));
                    }

                    nx = p.X; ny = p.Y - 1;
                    if (ny >= 0 && !visited[nx, ny] &&
                        ColorsMatch(source.GetPixel(nx, ny), target, tolerancePercent))
                    {
                        visited[nx, ny] = true;
                        pending.Enqueue(new Point(nx, ny));
                    }

                    nx = p.X; ny = p.Y + 1;
                    if (ny < h && !visited[nx, ny] &&
                        ColorsMatch(source.GetPixel(nx, ny), target, tolerancePercent))
                    {
                        visited[nx, ny] = true;
                        pending.Enqueue(new Point(nx, ny));
                    }
                }
            }
            else
            {
                // Without outer-only, every matching pixel anywhere in the image is cleared.
                for (int y = 0; y < source.Height; y++)
                {
                    for (int x = 0; x < source.Width; x++)
                    {
                        Color c = source.GetPixel(x, y);
                        if (ColorsMatch(c, target, tolerancePercent))
                        {
                            result.SetPixel(x, y, Color.FromArgb(0, c.R, c.G, c.B));
                        }
                    }
                }
            }

            return result;
        }

        private static bool ColorsMatch(Color a, Color b, int tolerancePercent)
        {
            // Squared Euclidean distance in RGB, compared against the maximum squared distance (3 * 255 * 255)
            int dr = a.R - b.R;
            int dg = a.G - b.G;
            int db = a.B - b.B;
            int distSq = dr * dr + dg * dg + db * db;

            // The slider's maximum of 50 maps to tolerance 1.0, whose threshold 195075 equals the
            // largest possible distance, so every color matches. At 10, the threshold is 0.04 ×
            // 195075 = 7803, about a distance of 88.
            double tolerance = tolerancePercent / 50.0;
            double toleranceSq = tolerance * tolerance * 195075.0;
            return distSq <= toleranceSq;
        }

        /// <summary>
        /// Copies _preview because OnFormClosed disposes it. The settings are saved here and again
        /// in OnFormClosed, which Close triggers.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            ResultBitmap = new Bitmap(_preview);
            ResultZoomRatio = trackZoom.Value / 100f;
            SaveLastTabToRegistry();
            SaveMatchOuterOnlyToRegistry();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            SaveLastTabToRegistry();
            SaveMatchOuterOnlyToRegistry();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Ignored until an auto result exists. ResultZoomRatio is left as ApplyZoom last set it.
        /// </summary>
        private void btnOkAuto_Click(object sender, EventArgs e)
        {
            if (_previewAuto == null)
            {
                return;
            }

            ResultBitmap = new Bitmap(_previewAuto);
            SaveLastTabToRegistry();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancelAuto_Click(object sender, EventArgs e)
        {
            SaveLastTabToRegistry();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// The generation bump makes any pending auto callback dispose its result instead of
        /// touching the closed form. The bitmaps are disposed after base handling.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timerAutoTransparent.Stop();
            _autoProcessGeneration++;

            // Persist selected tab and option as the form closes.
            SaveLastTabToRegistry();
            SaveMatchOuterOnlyToRegistry();
            base.OnFormClosed(e);
            _preview?.Dispose();
            _previewAuto?.Dispose();
            _original?.Dispose();
        }
    }
}
