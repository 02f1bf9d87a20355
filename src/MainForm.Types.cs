/*
 * Defines helper types for the main form: undo entries that restore pages from snapshot files,
 * message filters that see mouse and key messages before normal dispatch, small records and enums
 * for tools and layout, and two standalone controls. The undo entries hold no page data
 * themselves; they call form methods such as RestorePageFileFromSnapshot, InsertSnapshotPageAt and
 * RemovePagesByIndices with snapshot paths or indices they stored. Several entries only capture
 * the "after" state on their first Undo, so Redo gives the intended result only after at least one
 * Undo. Each entry owns its snapshot files and deletes them in Dispose, ignoring delete failures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace drasaTro
{
    public partial class MainForm : Form
    {
        // 単一の HttpClient インスタンスを再利用
        private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

        /// <summary>リボン「フォント」プルダウン用の定番セットを OS にインストール済みのファミリー名で並べる</summary>
        private static readonly string[] PopularOfficeFonts = new string[] {
            "Arial",
            "Arial Unicode MS",
            "Calibri",
            "Cambria",
            "Candara",
            "Consolas",
            "Constantia",
            "Corbel",
            "Courier New",
            "Georgia",
            "Lucida Sans Unicode",
            "Microsoft Sans Serif",
            "Palatino Linotype",
            "Segoe UI",
            "Tahoma",
            "Times New Roman",
            "Trebuchet MS",
            "Verdana"};

        /// <summary>コンテンツ割り（セクション ON・ドラッグ待ち）の分割矩形線色</summary>
        private static readonly Color DivideRectIdleColor = Color.FromArgb(120, 190, 255);

        /// <summary>ドラッグ中の分割矩形線色</summary>
        private static readonly Color DivideRectActiveColor = Color.Blue;

        /// <summary>
        /// Four integer thresholds grouped as one value; Default builds a new struct on every read,
        /// so a caller can change its copy without affecting other callers.
        /// </summary>
        private struct BwInvertOptions
        {
            public int CrushBlackBelow;
            public int HardThreshold;
            public int WhiteLiftAbove;
            public int BilevelWhiteMin;

            public static BwInvertOptions Default
            {
                get
                {
                    return new BwInvertOptions {
                        CrushBlackBelow = 48,
                        HardThreshold = -1,
                        WhiteLiftAbove = 255,
                        BilevelWhiteMin = 96
                    };
                }
            }
        }

        /// <summary>マウスホイールをフォームへ転送し、誤って pbPreview が中途半端なズームになるのを防ぐ</summary>
        private sealed class DocViewHost : Panel
        {
            /// <summary>
            /// Receives the raw wheel delta; when it is null the wheel event is simply dropped.
            /// </summary>
            public Action<int> WheelDelta;

            public DocViewHost()
                : base()
            {
                // Double buffering avoids flicker, and ResizeRedraw makes the whole panel repaint
                // on every resize instead of only the newly exposed strip.
                DoubleBuffered = true;
                ResizeRedraw = true;
            }

            /// <summary>
            /// Base is not called, so the panel neither scrolls itself nor raises its own
            /// MouseWheel event; the delta only goes to the WheelDelta callback.
            /// </summary>
            protected override void OnMouseWheel(MouseEventArgs e)
            {
                this.WheelDelta?.Invoke(e.Delta);
            }
        }

        /// <summary>
        /// A recently opened file, with the page index to return to when it is reopened.
        /// </summary>
        private sealed class RecentFileEntry
        {
            public string Path;
            public int PageIndex;
        }

        /// <summary>
        /// After Arm, drops left-button messages application-wide for a limited time; returning
        /// true from PreFilterMessage means the message is never dispatched.
        /// </summary>
        private sealed class DialogClickThroughFilter : IMessageFilter
        {
            private const int WM_NCLBUTTONDOWN = 0x00A1;
            private const int WM_LBUTTONDOWN = 0x0201;
            private const int WM_LBUTTONUP = 0x0202;
            private const int WM_LBUTTONDBLCLK = 0x0203;

            private int _untilTick;
            private bool _armed;
            private bool _eatDown;

            /// <summary>
            /// Re-arming replaces the previous deadline and mode rather than extending them.
            /// </summary>
            public void Arm(int durationMs, bool eatMouseDown)
            {
                // Math.Max keeps the window at least 1 ms, so Arm(0) or a negative value still
                // arms briefly. Example: Arm(200, false) at tick 1000 sets the deadline to 1200.
                _untilTick = Environment.TickCount + Math.Max(1, durationMs);
                _armed = true;
                _eatDown = eatMouseDown;
            }

            public bool PreFilterMessage(ref Message m)
            {
                if (!_armed) return false;
                // Subtracting instead of comparing ticks directly stays correct when
                // Environment.TickCount wraps from int.MaxValue to negative. With deadline 1200:
                // tick 1150 gives -50 and filtering continues; tick 1200 gives 0 and the filter
                // disarms.
                if (Environment.TickCount - _untilTick >= 0)
                {
                    // Expiry is noticed only when the next message arrives; until then the filter
                    // just stays armed.
                    _armed = false;
                    return false;
                }

                // Button-up and double-click are always swallowed while armed, so a press that
                // began elsewhere does not complete as a click here.
                if (m.Msg == WM_LBUTTONUP || m.Msg == WM_LBUTTONDBLCLK)
                {
                    return true;
                }

                // Presses, including those on title bars and borders (non-client), are dropped
                // only when Arm was called with eatMouseDown set.
                if (_eatDown)
                {
                    if (m.Msg == WM_LBUTTONDOWN || m.Msg == WM_NCLBUTTONDOWN)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Routes every wheel message, and key presses made without modifiers, to the form's
        /// full-screen page handlers; the form decides whether each one is consumed.
        /// </summary>
        private sealed class FullScreenPageWheelFilter : IMessageFilter
        {
            private const int WM_KEYDOWN = 0x0100;
            private const int WM_MOUSEWHEEL = 0x020A;

            private readonly MainForm _form;

            public FullScreenPageWheelFilter(MainForm form)
            {
                _form = form;
            }

            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == WM_MOUSEWHEEL)
                {
                    // The signed wheel delta sits in the high word of WParam; the cast to short
                    // restores its sign. Example: WParam 0xFF880000 gives 0xFF88, which becomes
                    // -120.
                    int delta = (short)((m.WParam.ToInt64() >> 16) & 0xFFFF);
                    return _form.TryHandleFullScreenPageWheel(delta);
                }

                if (m.Msg == WM_KEYDOWN)
                {
                    // Any held Ctrl, Shift or Alt lets the key pass unchanged, so shortcuts keep
                    // working.
                    if (Control.ModifierKeys != Keys.None)
                    {
                        return false;
                    }
                    // For WM_KEYDOWN the low word of WParam is the virtual-key code, which maps
                    // directly onto the Keys enum.
                    Keys key = (Keys)(m.WParam.ToInt32() & 0xFFFF);
                    return _form.TryHandleFullScreenPageKeys(key);
                }

                return false;
            }
        }

        /// <summary>
        /// Contract for one undo step: Undo and Redo take the form whose pages they act on, and
        /// Dispose deletes any snapshot files the entry owns.
        /// </summary>
        private abstract class UndoEntry : IDisposable
        {
            public abstract void Undo(MainForm form);
            public abstract void Redo(MainForm form);
            public abstract void Dispose();
        }

        /// <summary>
        /// Undoes an edit to one page's image. The before snapshot is supplied at creation; the
        /// after snapshot is taken from the page file on the first Undo.
        /// </summary>
        private sealed class PageContentUndoEntry : UndoEntry
        {
            private readonly int _pageIndex;
            private readonly string _beforePath;
            private string _afterPath;

            public PageContentUndoEntry(int pageIndex, string beforePath)
            {
                this._pageIndex = pageIndex;
                this._beforePath = beforePath;
            }

            public override void Undo(MainForm form)
            {
                // If the index is no longer inside the current page list, the step does nothing
                // instead of throwing.
                if (form.pageFiles != null && this._pageIndex >= 0 && this._pageIndex < form.pageFiles.Length)
                {
                    // Only the first Undo captures the edited state; later Undo/Redo cycles reuse
                    // that same snapshot file.
                    if (this._afterPath == null)
                    {
                        this._afterPath = form.CreateUndoSnapshotFromFile(form.pageFiles[this._pageIndex]);
                    }
                    form.RestorePageFileFromSnapshot(this._pageIndex, this._beforePath);
                }
            }

            public override void Redo(MainForm form)
            {
                if (form.pageFiles != null && this._pageIndex >= 0 && this._pageIndex < form.pageFiles.Length)
                {
                    // If Redo runs before any Undo, no after snapshot exists yet and the page is
                    // set back to the before state.
                    form.RestorePageFileFromSnapshot(this._pageIndex, this._afterPath ?? this._beforePath);
                }
            }

            /// <summary>
            /// Each file is deleted in its own try so that a failure on the first does not leave
            /// the second behind.
            /// </summary>
            public override void Dispose()
            {
                try
                {
                    if (!string.IsNullOrEmpty(this._beforePath) && File.Exists(this._beforePath)) File.Delete(this._beforePath);
                }
                catch
                {
                }
                try
                {
                    if (!string.IsNullOrEmpty(this._afterPath) && File.Exists(this._afterPath)) File.Delete(this._afterPath);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Undoes a page deletion: Undo puts the snapshot back at the old index, Redo deletes that
        /// index again. The snapshot file stays until Dispose, so the cycle can repeat.
        /// </summary>
        private sealed class DeletePageUndoEntry : UndoEntry
        {
            private readonly int _index;
            private readonly string _snapshotPath;

            public DeletePageUndoEntry(int index, string snapshotPath)
            {
                this._index = index;
                this._snapshotPath = snapshotPath;
            }

            public override void Undo(MainForm form)
            {
                form.InsertSnapshotPageAt(this._index, this._snapshotPath);
            }

            public override void Redo(MainForm form)
            {
                form.DeleteCurrentPage(this._index);
            }

            public override void Dispose()
            {
                try
                {
                    if (!string.IsNullOrEmpty(this._snapshotPath) && File.Exists(this._snapshotPath)) File.Delete(this._snapshotPath);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Undoes a page insertion. It holds only the range at creation; the inserted pages are
        /// snapshotted when Undo removes them.
        /// </summary>
        private sealed class InsertPagesUndoEntry : UndoEntry
        {
            private readonly int _insertAt;
            private readonly int _count;
            private string[] _removedSnaps;

            public InsertPagesUndoEntry(int insertAt, int count)
            {
                this._insertAt = insertAt;
                this._count = count;
            }

            public override void Undo(MainForm form)
            {
                if (form.pageFiles == null || _count <= 0) return;
                // The whole range must still exist. Example: insertAt 3 with count 2 needs at
                // least 5 pages, or the step is skipped.
                if (_insertAt < 0 || _insertAt + _count > form.pageFiles.Length) return;
                // Pages are snapshotted before removal, because Redo has no other copy of them.
                // Snapshots of an earlier undo are deleted first, as Redo copied them already.
                Dispose();
                _removedSnaps = new string[_count];
                for (int k = 0; k < _count; k++)
                {
                    _removedSnaps[k] = form.CreateUndoSnapshotFromFile(form.pageFiles[_insertAt + k]);
                }
                form.RemovePagesByIndices(Enumerable.Range(_insertAt, _count).ToArray());
            }

            /// <summary>
            /// Copies each snapshot to a new GUID-named .jpg in the session folder so the inserted
            /// pages get their own files and the snapshots stay available for the next Undo.
            /// </summary>
            public override void Redo(MainForm form)
            {
                if (_removedSnaps == null || _removedSnaps.Length == 0) return;
                if (!form.EnsurePageSessionFolder()) return;
                List<string> paths = new List<string>();
                foreach (string src in _removedSnaps)
                {
                    // Snapshots that are missing are skipped, so fewer than the original count of
                    // pages may come back.
                    if (string.IsNullOrEmpty(src) || !File.Exists(src)) continue;
                    string dest = Path.Combine(form._pdfTempFolder, Guid.NewGuid().ToString("N") + ".jpg");
                    File.Copy(src, dest, true);
                    paths.Add(dest);
                }
                if (paths.Count == 0) return;
                // Clamps the target index to the page count. Example: insertAt 5 with only 3 pages
                // left gives pageIndex 3.
                form.pageIndex = Math.Min(this._insertAt, form.pageFiles == null ? 0 : form.pageFiles.Length);
                form.ApplyInsertedPages(paths, true, false);
            }

            public override void Dispose()
            {
                if (_removedSnaps == null) return;
                foreach (string p in _removedSnaps)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(p) && File.Exists(p)) File.Delete(p);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Undoes removal of several pages. The indices and snapshots are parallel arrays matched
        /// by position; null arrays become empty.
        /// </summary>
        private sealed class RemovePagesUndoEntry : UndoEntry
        {
            private readonly int[] _indicesAsc;
            private readonly string[] _snapshots;

            public RemovePagesUndoEntry(int[] indicesAsc, string[] snapshots)
            {
                this._indicesAsc = indicesAsc ?? new int[0];
                this._snapshots = snapshots ?? new string[0];
            }

            public override void Undo(MainForm form)
            {
                // Ascending, so each page goes back at its old index once the lower ones are back.
                for (int i = 0; i < this._indicesAsc.Length; i++)
                {
                    // Indices without a matching snapshot are skipped rather than causing an index
                    // error.
                    if (i < this._snapshots.Length)
                    {
                        form.InsertSnapshotPageAt(this._indicesAsc[i], this._snapshots[i]);
                    }
                }
            }

            public override void Redo(MainForm form)
            {
                // Redo removes the same index set again.
                form.RemovePagesByIndices(this._indicesAsc);
            }

            public override void Dispose()
            {
                foreach (string p in _snapshots)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(p) && File.Exists(p)) File.Delete(p);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Swapping two pages is its own inverse, so Undo and Redo make the same call.
        /// </summary>
        private sealed class SwapPagesUndoEntry : UndoEntry
        {
            private readonly int _a;
            private readonly int _b;

            public SwapPagesUndoEntry(int a, int b)
            {
                this._a = a;
                this._b = b;
            }

            public override void Undo(MainForm form)
            {
                form.SwapPagesByIndex(this._a, this._b);
            }

            public override void Redo(MainForm form)
            {
                form.SwapPagesByIndex(this._a, this._b);
            }

            public override void Dispose()
            {
            }
        }

        /// <summary>
        /// Undoes a reordering of all pages using one snapshot per page in the old order. The new
        /// order and focused page are captured on the first Undo; _focusAfter stays -1 until then.
        /// </summary>
        private sealed class PageOrderUndoEntry : UndoEntry
        {
            private readonly string[] _beforeOrder;
            private string[] _afterOrder;
            private readonly int _focusBefore;
            private int _focusAfter = -1;

            public PageOrderUndoEntry(string[] beforeOrder, int focusBefore)
            {
                this._beforeOrder = beforeOrder ?? new string[0];
                this._focusBefore = focusBefore;
            }

            public override void Undo(MainForm form)
            {
                if (this._afterOrder == null)
                {
                    this._afterOrder = form.SnapshotAllPagesInOrder();
                    this._focusAfter = form.pageIndex;
                }
                // The before snapshots are reused, not consumed, so repeated Undo calls restore
                // the same state.
                form.RestoreAllPagesFromSnapshots(this._beforeOrder, this._focusBefore);
            }

            public override void Redo(MainForm form)
            {
                // Before any Undo, Redo falls back to the old order and old focus.
                form.RestoreAllPagesFromSnapshots(this._afterOrder ?? this._beforeOrder, this._focusAfter >= 0 ? this._focusAfter : this._focusBefore);
            }

            /// <summary>
            /// Both snapshot sets are owned by this entry; a failed delete is ignored and the loop
            /// continues.
            /// </summary>
            public override void Dispose()
            {
                foreach (string p in _beforeOrder)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(p) && File.Exists(p)) File.Delete(p);
                    }
                    catch
                    {
                    }
                }
                if (this._afterOrder != null)
                {
                    foreach (string p in this._afterOrder)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(p) && File.Exists(p)) File.Delete(p);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Value type, so HasValue marks whether a rectangle is actually set; the default struct
        /// has it false with all coordinates zero.
        /// </summary>
        private struct DivideCropRect
        {
            public bool HasValue;
            public int X;
            public int Y;
            public int W;
            public int H;
            public float Angle;
            public Rectangle Bounds
            {
                get
                {
                    return new Rectangle(this.X, this.Y, this.W, this.H);
                }
            }
            public PointF Center
            {
                get
                {
                    // Halves as floats so odd sizes keep the half pixel. Example: X 10, W 5 gives
                    // a center X of 12.5.
                    return new PointF(this.X + this.W / 2.0F, this.Y + this.H / 2.0F);
                }
            }
        }

        /// <summary>単一ページ表示での「コンテンツ割」の実行（左ページ保存＋右ページ挿入）を1ステップで戻す。</summary>
        private sealed class DivideUndoEntry : UndoEntry
        {
            private readonly int _pageIndex;
            private readonly string _beforeCurrent;
            private readonly string _afterCurrent;
            private readonly string _rightSnap;

            public DivideUndoEntry(int pageIndex, string beforeCurrent, string afterCurrent, string rightSnap)
            {
                this._pageIndex = pageIndex;
                this._beforeCurrent = beforeCurrent;
                this._afterCurrent = afterCurrent;
                this._rightSnap = rightSnap;
            }

            public override void Undo(MainForm form)
            {
                // Removes the right half inserted after the page first, then restores the page to
                // its undivided image.
                if (form.pageFiles == null) return;
                int newIdx = this._pageIndex + 1;
                // If the following page no longer exists, only the restore is done.
                if (newIdx < form.pageFiles.Length)
                {
                    form.RemovePagesByIndices(new int[] { newIdx });
                }
                form.RestorePageFileFromSnapshot(this._pageIndex, this._beforeCurrent);
            }

            /// <summary>
            /// Rewrites the left half, reinserts the right half after it when its snapshot still
            /// exists, then reloads around the divided page.
            /// </summary>
            public override void Redo(MainForm form)
            {
                form.RestorePageFileFromSnapshot(this._pageIndex, this._afterCurrent);
                if (!string.IsNullOrEmpty(this._rightSnap) && File.Exists(this._rightSnap))
                {
                    form.InsertSnapshotPageAt(this._pageIndex + 1, this._rightSnap);
                }
                if (form.pageFiles != null && this._pageIndex >= 0 && this._pageIndex < form.pageFiles.Length)
                {
                    form.ReloadPagesAfterStructuralUndo(this._pageIndex);
                }
            }

            public override void Dispose()
            {
                try
                {
                    if (!string.IsNullOrEmpty(this._beforeCurrent) && File.Exists(this._beforeCurrent)) File.Delete(this._beforeCurrent);
                }
                catch
                {
                }
                try
                {
                    if (!string.IsNullOrEmpty(this._afterCurrent) && File.Exists(this._afterCurrent)) File.Delete(this._afterCurrent);
                }
                catch
                {
                }
                try
                {
                    if (!string.IsNullOrEmpty(this._rightSnap) && File.Exists(this._rightSnap)) File.Delete(this._rightSnap);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// An image file path with its placement and size; the units come from whoever fills it.
        /// </summary>
        private struct InsertFileSizeEntry
        {
            public string FullPath;
            public int Top;
            public int Left;
            public int W;
            public int H;
        }

        private enum MainEditTool
        {
            None = 0,
            Erase = 1,
            Brush = 2,
            Text = 3,
            InsertImage = 4,
            EyedropBg = 5,
            EyedropBrush = 6,
            EyedropFont = 7,
        }

        /// <summary>
        /// Drag modes: moving the whole image, or resizing from one of three corner handles; there
        /// is no top-left mode.
        /// </summary>
        private enum MainInsertImageDragMode
        {
            None = 0,
            Move = 1,
            TopRight = 2,
            BottomRight = 3,
            BottomLeft = 4,
        }

        private enum PageDisplayMode
        {
            SinglePage = 0,
            Continuous = 1,
            TwoPages = 2,
        }

        private enum SelRectTransform
        {
            Rotate1CW = 0,
            Rotate1CCW = 1,
            Rotate90CW = 2,
            Rotate90CCW = 3,
            Rotate180 = 4,
            FlipH = 5,
            FlipV = 6,
        }
    }

    /// <summary>
    /// UserPaint makes WinForms call OnPaint below instead of drawing the native bar, and double
    /// buffering avoids flicker while the value changes.
    /// </summary>
    internal sealed class PercentProgressBar : ProgressBar
    {
        public PercentProgressBar()
        {
            base.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // ゴシック系の細い Font だと 14px 前後の縦寸で行高と衝突し 7pt と区別しにくいため 16px に広げる
            Height = 16;
            // The control creates its own Font instance rather than inheriting the parent's.
            Font = new Font("Segoe UI", 7.0F, FontStyle.Bold, GraphicsUnit.Point);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = ClientRectangle;
            // Too small to hold a border and a fill, so nothing is drawn at all.
            if (r.Width < 2 || r.Height < 2) return;

            using (SolidBrush bgBrush = new SolidBrush(Color.FromArgb(230, 230, 230)))
            {
                e.Graphics.FillRectangle(bgBrush, r);
            }
            using (Pen borderPen = new Pen(Color.FromArgb(180, 180, 180)))
            {
                e.Graphics.DrawRectangle(borderPen, 0, 0, r.Width - 1, r.Height - 1);
            }

            // Converts the value to a whole percentage. Example: Minimum 0, Maximum 200, Value 75
            // gives 37.5, which Math.Round's default banker's rounding turns into 38. A zero range
            // shows 0%.
            int range = Maximum - Minimum;
            int pct = 0;
            if (range > 0)
            {
                pct = (int)Math.Round(100.0 * (Value - Minimum) / range);
            }
            // Clamps to 0–100 in case the value lies outside Minimum..Maximum.
            if (pct < 0) pct = 0;
            if (pct > 100) pct = 100;

            // The fill sits inside the 1-pixel border, so it is 2 pixels narrower and shorter than
            // the client area.
            Rectangle fillRect = new Rectangle(1, 1, r.Width - 2, r.Height - 2);
            if (fillRect.Width > 0 && pct > 0)
            {
                // Example: a 100-pixel-wide control gives a 98-pixel fill area; at 38% that is
                // 37.24, rounded to 37 pixels.
                int fw = (int)Math.Round(fillRect.Width * (pct / 100.0));
                if (fw > 0)
                {
                    if (fw > fillRect.Width) fw = fillRect.Width;
                    using (SolidBrush fillBrush = new SolidBrush(Color.FromArgb(0, 120, 215)))
                    {
                        e.Graphics.FillRectangle(fillBrush, fillRect.X, fillRect.Y, fw, fillRect.Height);
                    }
                }
            }

            string label = pct.ToString() + "%";
            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;

            // 太めゴシック＋白フチ＋黒文字。既定の 8pt Tahoma が行高と近いため Windows の自動切り詰めで「7%」に見えてしまう問題への対処
            int[] outlineOffsets = { -1, 1, 0 };
            // Draws the label in white at the eight one-pixel offsets around the center, then the
            // black text on top, giving a white outline that reads over both the blue fill and the
            // grey background.
            foreach (int ox in outlineOffsets)
            {
                foreach (int oy in outlineOffsets)
                {
                    if (ox == 0 && oy == 0) continue;
                    Rectangle rectLayer = r;
                    rectLayer.Offset(ox, oy);
                    TextRenderer.DrawText(e.Graphics, label, Font, rectLayer, Color.White, flags);
                }
            }
            TextRenderer.DrawText(e.Graphics, label, Font, r, Color.Black, flags);
        }
    }

    /// <summary>右ドキュメント領域の ScrollableControl。
    /// クリック時に WinForms の <see cref="ScrollableControl.ScrollToControl" /> が子を可視へ引き戻し横スクロールが 0 に戻るのを防ぐ。</summary>
    internal sealed class MainImageScrollPanel : Panel
    {
        public MainImageScrollPanel()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// Returning the current display location as the new scroll position means the panel does
        /// not scroll at all when a child gets focus.
        /// </summary>
        protected override Point ScrollToControl(Control activeControl)
        {
            return DisplayRectangle.Location;
        }
    }
}
