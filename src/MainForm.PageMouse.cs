/*
 * Handles mouse input and painting for the main page picture box. Mouse-down records what the
 * press started: an edit-tool action, a divide-mode action, a resize, move or clear of the
 * selection, a right-drag selection, or a pan origin. Mouse-move and mouse-up read those flags to
 * continue and finish the gesture. So the three handlers depend on running in down, move, up
 * order, and flags such as _leftClickConsumed, _pbMainSawLeftDown and _rectDragConfirmed carry
 * state between them. The page is drawn scaled and centred, so helpers convert between box pixels
 * and image pixels. Paint then draws the deleted-page mark, tool previews, divide overlays and the
 * selection rectangle on top.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Windows.Forms;
using PdfiumViewer;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace drasaTro
{
    public partial class MainForm : Form
    {
        // ── Coordinate helpers ──────────────────────────────────────────────

        Rectangle GetImageRenderRect()
        {
            // With no image loaded, the whole box counts as the render area. Otherwise the image
            // is fitted inside the box at its own aspect ratio and centred on the axis that has
            // room to spare.
            if (originalImage == null) return new Rectangle(0, 0, pbMain.Width, pbMain.Height);
            float iAspect = (float)originalImage.Width / originalImage.Height;
            float bAspect = (float)pbMain.Width / pbMain.Height;
            int drawW, drawH, drawX = 0, drawY = 0;
            // A wider image fills the full width and is centred vertically; a taller one fills the
            // height and is centred horizontally. Example: a 1000x500 image (aspect 2) in an
            // 800x800 box (aspect 1) takes this branch, giving width 800, height 400, drawY 200,
            // so the rectangle is (0,200,800,400).
            if (iAspect > bAspect) { drawW = pbMain.Width; drawH = (int)(pbMain.Width / iAspect); drawY = (pbMain.Height - drawH) / 2; }
            else { drawH = pbMain.Height; drawW = (int)(pbMain.Height * iAspect); drawX = (pbMain.Width - drawW) / 2; }
            return new Rectangle(drawX, drawY, drawW, drawH);
        }

        /// <summary>
        /// Pins a box coordinate onto the drawn image area. Right and Bottom are exclusive, hence
        /// the -1. With the render rect (0,200,800,400), the point (900,100) becomes (799,200).
        /// </summary>
        Point ClampToRenderedImage(Point p)
        {
            Rectangle r = GetImageRenderRect();
            int x = Math.Max(r.Left, Math.Min(p.X, r.Right - 1));
            int y = Math.Max(r.Top, Math.Min(p.Y, r.Bottom - 1));
            return new Point(x, y);
        }

        // ── Global mouse event handlers ─────────────────────────────────────

        private void PbMain_SelectMouseDown(object sender, MouseEventArgs e)
        {
            // Every mouse-down is ignored until a page image is loaded.
            if (originalImage == null) return;
            if (e.Button == MouseButtons.Right)
            {
                // While a text box is being typed or created, a right click only cancels that
                // entry and does nothing else.
                if (_mainTextActive || _mainTextCreating)
                {
                    CancelMainTextEntry();
                    return;
                }
                // In divide mode a right click on a visible slot makes it both the active slot and
                // the slot to draw into. Otherwise the click may start drawing into the slot
                // already chosen.
                if (_divideMode)
                {
                    if (_divideOverlaysVisible)
                    {
                        int slot = HitTestDivideSlot(e.Location);
                        if (slot >= 0)
                        {
                            _divideActiveSlot = slot;
                            _divideDrawSlot = slot;
                            return;
                        }
                    }
                    if (_divideDrawSlot >= 0 && TryBeginDivideDraw(e.Location))
                        return;
                }
                // A right press on the placed insert image or one of its handles only sets a
                // pending flag. The size context menu opens on the matching mouse-up, and the
                // selection drag is disarmed so moving does not start a rectangle.
                if (_mainEditTool == MainEditTool.InsertImage && _mainInsertImagePlaced && _mainInsertImageBitmap != null)
                {
                    Point rDisp = MainDisplayToImage(e.Location);
                    if (_mainInsertImageRect.Contains(rDisp) || HitTestMainInsertHandle(rDisp) != MainInsertImageDragMode.None)
                    {
                        _insertImageRightClickPending = true;
                        _rectDragConfirmed = false;
                        selDragging = false;
                        return;
                    }
                }
                // Cleared on every other right press so that a stale flag cannot open the
                // insert-image menu on a later release.
                _insertImageRightClickPending = false;
                if (!_divideMode)
                {
                    // Start point of a possible right-drag selection, in box coordinates. The drag
                    // becomes real only after the pointer leaves DRAG_DEAD_ZONE in the move
                    // handler.
                    _rectDownPt = e.Location;
                    _rectDragConfirmed = false;
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                // Mouse-up toggles zoom only when this flag shows that the press was seen here.
                // _leftClickConsumed starts clear for each new press.
                _pbMainSawLeftDown = true;
                _leftClickConsumed = false;
                // Recorded at press time because eyedrop picks and image commits reset
                // _mainEditTool to None during the click. Without this, mouse-up would see no tool
                // and toggle zoom.
                _clickBeganOnEditTool = _mainEditTool != MainEditTool.None;
                if (_divideMode)
                {
                    // Divide mode checks in a fixed order: dragging existing geometry, then
                    // drawing into the chosen slot, then selecting a slot. When overlays are
                    // visible, every other left click is consumed, so it neither pans nor zooms.
                    if (TryBeginDivideDrag(e.Location)) { _leftClickConsumed = true; return; }
                    if (_divideDrawSlot >= 0 && TryBeginDivideDraw(e.Location)) { _leftClickConsumed = true; return; }
                    if (_divideOverlaysVisible)
                    {
                        int slot = HitTestDivideSlot(e.Location);
                        if (slot >= 0)
                        {
                            _divideActiveSlot = slot;
                            _divideDrawSlot = slot;
                            pbMain.Invalidate();
                            _leftClickConsumed = true;
                            return;
                        }
                        _leftClickConsumed = true;
                        return;
                    }
                }
                if (_mainEditTool != MainEditTool.None)
                {
                    // Any click with an edit tool active counts as consumed, so its release never
                    // pans or toggles zoom. p is in image pixels.
                    _leftClickConsumed = true;
                    Point p = MainDisplayToImage(e.Location);
                    if (_mainEditTool == MainEditTool.Erase)
                    {
                        // Start and end begin at the same point. Mouse-move drags the end, and
                        // mouse-up fills the rectangle between them.
                        _mainErasing = true;
                        _mainEraseStart = p;
                        _mainEraseEnd = p;
                        return;
                    }
                    if (_mainEditTool == MainEditTool.Brush)
                    {
                        BeginBrushStroke(p);
                        return;
                    }
                    if (_mainEditTool == MainEditTool.EyedropBg ||
                        _mainEditTool == MainEditTool.EyedropBrush ||
                        _mainEditTool == MainEditTool.EyedropFont)
                    {
                        if (originalImage != null)
                        {
                            // The mapped point can fall outside the image when the press lands in
                            // the letterbox margin, so it is clamped before GetPixel reads it.
                            int cx = Math.Max(0, Math.Min(p.X, originalImage.Width - 1));
                            int cy = Math.Max(0, Math.Min(p.Y, originalImage.Height - 1));
                            Color c = originalImage.GetPixel(cx, cy);
                            // The picked colour goes to the field and swatch panel of whichever
                            // eyedropper is active. Only the font branch repaints the picture box.
                            if (_mainEditTool == MainEditTool.EyedropBg)
                            {
                                _mainBgColor = c;
                                panelMainBgColor.BackColor = _mainBgColor;
                            }
                            else if (_mainEditTool == MainEditTool.EyedropBrush)
                            {
                                _mainBrushColor = c;
                                panelMainBrushColor.BackColor = _mainBrushColor;
                            }
                            else
                            {
                                _mainFontColor = c;
                                panelMainFontColor.BackColor = _mainFontColor;
                                pbMain.Invalidate();
                            }
                            // Eyedroppers act once: after one pick the tool switches off and the
                            // toolbar and status hints are refreshed.
                            _mainEditTool = MainEditTool.None;
                            RefreshMainToolHighlights();
                            RefreshStatusSuggestion();
                        }
                        return;
                    }
                    if (_mainEditTool == MainEditTool.Text)
                    {
                        HandleTextToolMouseDown(p, e.Location);
                        return;
                    }
                    if (_mainEditTool == MainEditTool.InsertImage && _mainInsertImageBitmap != null)
                    {
                        // The first click places the image's top-left corner at the click and
                        // keeps the size already set. Later clicks act on the placed image.
                        if (!_mainInsertImagePlaced)
                        {
                            // The scroll position is taken before the toolbar and status refreshes
                            // and restored afterwards, so placing the image does not move the
                            // view.
                            Point mhPlace = CaptureMainScroll();
                            _mainInsertImageRect = new Rectangle(p.X, p.Y, _mainInsertImageRect.Width, _mainInsertImageRect.Height);
                            _mainInsertImagePlaced = true;
                            DebugInsertRect();
                            UpdateTssRectSizeDisplay();
                            RefreshMainToolHighlights();
                            RestoreMainScrollDeferred(mhPlace);
                            ArmScrollHold(mhPlace);
                            pbMain.Cursor = Cursors.SizeAll;
                            pbMain.Invalidate();
                            return;
                        }
                        // Handles are tested before the body, so a press on a corner resizes
                        // rather than moves. A move handle gets the four-way cursor and every
                        // other handle gets the diagonal one.
                        MainInsertImageDragMode hit = HitTestMainInsertHandle(p);
                        if (hit != MainInsertImageDragMode.None)
                        {
                            _mainInsertImageDragging = true;
                            _mainInsertImageDragMode = hit;
                            _mainInsertDragStart = p;
                            _mainInsertRectStart = _mainInsertImageRect;
                            pbMain.Cursor = hit == MainInsertImageDragMode.Move ? Cursors.SizeAll : Cursors.SizeNWSE;
                            return;
                        }
                        if (_mainInsertImageRect.Contains(p))
                        {
                            _mainInsertImageDragging = true;
                            _mainInsertImageDragMode = MainInsertImageDragMode.Move;
                            _mainInsertDragStart = p;
                            _mainInsertRectStart = _mainInsertImageRect;
                            pbMain.Cursor = Cursors.SizeAll;
                            return;
                        }
                        // A press outside the placed image commits it into the page and leaves the
                        // tool.
                        CommitMainInsertImage();
                        _mainEditTool = MainEditTool.None;
                        RefreshMainToolHighlights();
                        RefreshMenuEnabledState();
                        return;
                    }
                }
                // Check resize handles before anything else
                if (selRect != Rectangle.Empty && !_divideMode)
                {
                    // Handles take priority over the body, and the body over clearing. The
                    // rectangle and handle hit tests use box coordinates, not image pixels.
                    int handle = HitTestSelHandle(e.Location);
                    if (handle >= 0)
                    {
                        _resizeHandleIndex = handle;
                        _resizeOriginPt   = e.Location;
                        _resizeOriginRect = selRect;
                        _leftClickConsumed = true;
                        pbMain.Cursor = CursorForHandle(handle);
                        return;
                    }
                    // Click inside rect — move it
                    if (selRect.Contains(e.Location))
                    {
                        _rectMoveActive = true;
                        _rectMoveOrigin = e.Location;
                        _rectMoveStart  = selRect;
                        pbMain.Cursor   = Cursors.SizeAll;
                        return;
                    }
                    // Click outside rect: clear it
                    ClearSelection();
                    _leftClickConsumed = true;
                    _panActive       = false;
                    // Pan distances are measured in screen coordinates. Scrolling moves the
                    // picture box under the pointer, so box-relative deltas would drift as the
                    // view pans.
                    _panDownPt       = pbMain.PointToScreen(e.Location);
                    // AutoScrollPosition reads back negative offsets, so they are negated into the
                    // positive form that its setter takes.
                    _panScrollOrigin = new Point(-mainImageScrollPanel.AutoScrollPosition.X,
                                                  -mainImageScrollPanel.AutoScrollPosition.Y);
                    UpdatePbMainZoomCursor();
                    return;
                }
                _panActive       = false;
                _panDownPt       = pbMain.PointToScreen(e.Location);
                _panScrollOrigin = new Point(-mainImageScrollPanel.AutoScrollPosition.X,
                                              -mainImageScrollPanel.AutoScrollPosition.Y);
            }
        }

        private void PbMain_SelectMouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored until an image is loaded.
            if (originalImage == null) return;

            // The text tool receives every move, with or without a button held.
            if (_mainEditTool == MainEditTool.Text)
            {
                HandleTextToolMouseMove(e);
                return;
            }

            if (_mainEditTool == MainEditTool.Erase && _mainErasing)
            {
                // Only the end point changes; the repaint draws the dashed erase preview between
                // start and end.
                _mainEraseEnd = MainDisplayToImage(e.Location);
                pbMain.Invalidate();
                return;
            }

            if (_mainEditTool == MainEditTool.Brush && _mainBrushing)
            {
                ContinueBrushStroke(MainDisplayToImage(e.Location));
                return;
            }

            if (_mainEditTool == MainEditTool.InsertImage && _mainInsertImageBitmap != null)
            {
                Point pDisp = MainDisplayToImage(e.Location);
                if (_mainInsertImageDragging)
                {
                    // Deltas are measured from the press point and applied to the rectangle as it
                    // was at the press, not added step by step, so integer rounding never
                    // accumulates over a long drag.
                    int dx = pDisp.X - _mainInsertDragStart.X;
                    int dy = pDisp.Y - _mainInsertDragStart.Y;
                    Rectangle r = _mainInsertRectStart;
                    if (_mainInsertImageDragMode == MainInsertImageDragMode.Move)
                    {
                        r.X += dx;
                        r.Y += dy;
                    }
                    else if (_mainInsertImageDragMode == MainInsertImageDragMode.TopRight)
                    {
                        r.Y += dy;
                        r.Width += dx;
                        r.Height -= dy;
                    }
                    else if (_mainInsertImageDragMode == MainInsertImageDragMode.BottomRight)
                    {
                        r.Width += dx;
                        r.Height += dy;
                    }
                    else if (_mainInsertImageDragMode == MainInsertImageDragMode.BottomLeft)
                    {
                        r.X += dx;
                        r.Width -= dx;
                        r.Height += dy;
                    }
                    // With Shift held on a corner, the aspect ratio of the starting rectangle is
                    // kept. widthDominant compares |dx|/width with |dy|/height by
                    // cross-multiplying, which avoids a division. Example: start 200x100, dx 40,
                    // dy 10 gives 4000 >= 2000, so width leads; width 240 yields height 120.
                    if (_mainInsertImageDragMode != MainInsertImageDragMode.Move &&
                        (ModifierKeys & Keys.Shift) != 0 &&
                        _mainInsertRectStart.Width > 0 && _mainInsertRectStart.Height > 0)
                    {
                        float aspect = (float)_mainInsertRectStart.Width / _mainInsertRectStart.Height;
                        bool widthDominant = Math.Abs(dx) * _mainInsertRectStart.Height >= Math.Abs(dy) * _mainInsertRectStart.Width;
                        switch (_mainInsertImageDragMode)
                        {
                            case MainInsertImageDragMode.BottomRight:
                                // Whichever side is derived never drops below 8 pixels.
                                if (widthDominant) r.Height = Math.Max(8, (int)Math.Round(r.Width / aspect));
                                else r.Width = Math.Max(8, (int)Math.Round(r.Height * aspect));
                                break;
                            case MainInsertImageDragMode.TopRight:
                                if (widthDominant)
                                {
                                    int h = Math.Max(8, (int)Math.Round(r.Width / aspect));
                                    // The top-right corner keeps the bottom edge fixed, so Y is
                                    // recomputed from the starting Bottom once the height is
                                    // derived.
                                    r.Y = _mainInsertRectStart.Bottom - h;
                                    r.Height = h;
                                }
                                else r.Width = Math.Max(8, (int)Math.Round(r.Height * aspect));
                                break;
                            case MainInsertImageDragMode.BottomLeft:
                                if (widthDominant) r.Height = Math.Max(8, (int)Math.Round(r.Width / aspect));
                                else
                                {
                                    int w = Math.Max(8, (int)Math.Round(r.Height * aspect));
                                    // The bottom-left corner keeps the right edge fixed, so X is
                                    // recomputed from the starting Right once the width is
                                    // derived.
                                    r.X = _mainInsertRectStart.Right - w;
                                    r.Width = w;
                                }
                                break;
                        }
                    }
                    // The dragged rectangle is stored only after NormalizeMainInsertRect has had
                    // it, then echoed to the debug box and status bar.
                    NormalizeMainInsertRect(ref r);
                    _mainInsertImageRect = r;
                    DebugInsertRect();
                    UpdateTssRectSizeDisplay();
                    pbMain.Invalidate();
                    AdoptUserMainScroll();
                    return;
                }
                else if (_mainInsertImagePlaced)
                {
                    // Without a drag, the hover cursor shows what a press would do: four-way for
                    // move or the body, diagonal for corners, crosshair outside.
                    MainInsertImageDragMode hover = HitTestMainInsertHandle(pDisp);
                    if (hover == MainInsertImageDragMode.Move)
                        pbMain.Cursor = Cursors.SizeAll;
                    else if (hover != MainInsertImageDragMode.None)
                        pbMain.Cursor = Cursors.SizeNWSE;
                    else if (_mainInsertImageRect.Contains(pDisp))
                        pbMain.Cursor = Cursors.SizeAll;
                    else
                        pbMain.Cursor = Cursors.Cross;
                    return;
                }
            }

            // Divide mode gets the move first; when it handles it, nothing below runs.
            if (TryHandleDivideMouseMove(e))
                return;

            // Handle selection resize drag
            if ((e.Button & MouseButtons.Left) != 0 && _resizeHandleIndex >= 0)
            {
                ApplySelResize(e.Location);
                return;
            }

            // Handle selection move drag
            if ((e.Button & MouseButtons.Left) != 0 && _rectMoveActive)
            {
                // The offset from the press point is applied to the rectangle saved at the press.
                // selStart and selEnd are kept equal to its corners so code that reads the points
                // sees the moved rectangle.
                int dx = e.X - _rectMoveOrigin.X;
                int dy = e.Y - _rectMoveOrigin.Y;
                selRect = new Rectangle(_rectMoveStart.X + dx, _rectMoveStart.Y + dy,
                                        _rectMoveStart.Width, _rectMoveStart.Height);
                selStart = selRect.Location;
                selEnd   = new Point(selRect.Right, selRect.Bottom);
                PositionCropOverlay(selRect);
                UpdateTssRectSizeDisplay();
                pbMain.Invalidate();
                return;
            }

            // Handle panning drag
            if ((e.Button & MouseButtons.Left) != 0 && _mainEditTool == MainEditTool.None && !_leftClickConsumed && !_clickBeganOnEditTool)
            {
                Point curScreen = pbMain.PointToScreen(e.Location);
                int dx = curScreen.X - _panDownPt.X;
                int dy = curScreen.Y - _panDownPt.Y;
                // Movement within DRAG_DEAD_ZONE on both axes stays a click, which mouse-up treats
                // as a zoom toggle. Once exceeded, the gesture becomes a pan for the rest of the
                // press.
                if (!_panActive && (Math.Abs(dx) > DRAG_DEAD_ZONE || Math.Abs(dy) > DRAG_DEAD_ZONE))
                {
                    _panActive = true;
                    pbMain.Cursor = Cursors.SizeAll;
                }
                if (_panActive)
                {
                    // Dragging right scrolls left, so the delta is subtracted from the starting
                    // scroll. Only the lower bound is clamped here.
                    int newX = Math.Max(0, _panScrollOrigin.X - dx);
                    int newY = Math.Max(0, _panScrollOrigin.Y - dy);
                    mainImageScrollPanel.AutoScrollPosition = new Point(newX, newY);
                    AdoptUserMainScroll();
                }
                return;
            }

            // Handle right-drag selection rect
            if ((e.Button & MouseButtons.Right) != 0 && _mainEditTool == MainEditTool.None && !_divideMode)
            {
                // Until the dead zone is crossed, a right press could still be a plain click that
                // opens a context menu on release.
                if (!_rectDragConfirmed)
                {
                    int dx = e.X - _rectDownPt.X;
                    int dy = e.Y - _rectDownPt.Y;
                    if (Math.Abs(dx) > DRAG_DEAD_ZONE || Math.Abs(dy) > DRAG_DEAD_ZONE)
                    {
                        _rectDragConfirmed = true;
                        selDragging = true;
                        // Both corners are pinned to the drawn image so the rectangle cannot
                        // extend into the letterbox margins. They stay in box coordinates.
                        selStart = ClampToRenderedImage(_rectDownPt);
                        selEnd = ClampToRenderedImage(e.Location);
                        selRect = Rectangle.Empty;
                        // The name-card flag is captured when the drag starts. The finished
                        // rectangle keeps its colour even if the checkboxes change later.
                        selRectIsNameCard = cbNameCardTop.Checked || cbNameCardBottom.Checked;
                        pbMain.Cursor = Cursors.Cross;
                        // The crop overlay is hidden while the new rectangle is dragged; mouse-up
                        // shows it again for a non-empty result.
                        SetCropOverlayVisible(false);
                    }
                }
                else if (selDragging)
                {
                    selEnd = ClampToRenderedImage(e.Location);
                    pbMain.Invalidate();
                    DebugSelRect(GetSelectionRect(selStart, selEnd));
                }
            }
            else if (_mainEditTool != MainEditTool.None)
            {
                // With a tool active, the tool's cursor wins over the selection and zoom cursors.
                ApplyActiveEditToolCursor();
                return;
            }
            else if (selRect != Rectangle.Empty)
            {
                // Hover cursor priority: handle, then inside the selection, then a divide hover
                // cursor, then the zoom cursor.
                int handle = HitTestSelHandle(e.Location);
                if (handle >= 0) pbMain.Cursor = CursorForHandle(handle);
                else if (selRect.Contains(e.Location)) pbMain.Cursor = Cursors.SizeAll;
                else if (UpdateDivideHoverCursor(e.Location)) { }
                else UpdatePbMainZoomCursor();
            }
            else if (UpdateDivideHoverCursor(e.Location)) { }
            else { UpdatePbMainZoomCursor(); }
        }

        private void PbMain_SelectMouseUp(object sender, MouseEventArgs e)
        {
            // Each tool that owns the gesture finishes it first, and the handler returns before
            // any button logic runs.
            if (_mainEditTool == MainEditTool.Text)
            {
                HandleTextToolMouseUp(e);
                return;
            }
            if (_mainEditTool == MainEditTool.Erase && _mainErasing)
            {
                _mainErasing = false;
                _mainEraseEnd = MainDisplayToImage(e.Location);
                // The end point is taken from the release position before the rectangle between
                // the erase start and end is filled.
                CommitMainRectFill();
                pbMain.Cursor = Cursors.Cross;
                return;
            }
            if (_mainEditTool == MainEditTool.Brush && _mainBrushing)
            {
                // The release point is added to the stroke before it is finished, so the final
                // segment is not lost.
                ContinueBrushStroke(MainDisplayToImage(e.Location));
                FinishBrushStroke();
                return;
            }
            if (_mainEditTool == MainEditTool.InsertImage && _mainInsertImageDragging)
            {
                // Ending an insert drag clears the drag mode so the next move only updates the
                // hover cursor.
                _mainInsertImageDragging = false;
                _mainInsertImageDragMode = MainInsertImageDragMode.None;
                UpdateTssRectSizeDisplay();
                pbMain.Cursor = Cursors.Cross;
                return;
            }
            if (e.Button == MouseButtons.Right)
            {
                // Right-release order: a divide draw in progress, then a pending insert-image
                // menu, then a confirmed selection drag, else a plain right click.
                if (FinishDivideDraw())
                    return;
                if (_insertImageRightClickPending)
                {
                    _insertImageRightClickPending = false;
                    if (_mainEditTool == MainEditTool.InsertImage && _mainInsertImagePlaced && _mainInsertImageBitmap != null)
                        ShowInsertImageSizeContextMenu(e.Location);
                    return;
                }
                if (selDragging && _rectDragConfirmed)
                {
                    selDragging = false;
                    _rectDragConfirmed = false;
                    selEnd = ClampToRenderedImage(e.Location);
                    // The final rectangle is built from the clamped start and release points. The
                    // overlay is placed and status hints refreshed only when it is non-empty.
                    selRect = GetSelectionRect(selStart, selEnd);
                    DebugSelRect(selRect);
                    UpdatePbMainZoomCursor();
                    pbMain.Invalidate();
                    if (selRect != Rectangle.Empty)
                    {
                         PositionCropOverlay(selRect);
                        UpdateTssRectSizeDisplay();
                        RefreshStatusSuggestion();
                    }
                    else
                    {
                        SetCropOverlayVisible(false);
                        UpdateTssRectSizeDisplay();
                    }
                }
                else
                {
                    // A right click without a drag opens a context menu by priority: a divide slot
                    // under the pointer, then the current selection, then paste when the clipboard
                    // holds an image.
                    _rectDragConfirmed = false;
                    int divSlot = HitTestDivideSlot(e.Location);
                    if (_divideMode && _divideOverlaysVisible && divSlot >= 0)
                    {
                        _divideActiveSlot = divSlot;
                        pbMain.Invalidate();
                        ShowDivideRectContextMenu(e.Location);
                    }
                    else if (selRect != Rectangle.Empty && selRect.Contains(e.Location))
                        ShowSelRectContextMenu(e.Location);
                    else if (originalImage != null && ClipboardHasImage())
                        ShowPasteImageContextMenu(e.Location);
                }
                UpdatePbMainZoomCursor();
            }
            else if (e.Button == MouseButtons.Left)
            {
                // The seen-press flag is read and cleared at once, so a later release without a
                // press here cannot toggle zoom.
                bool sawDown = _pbMainSawLeftDown;
                _pbMainSawLeftDown = false;

                // Commit resize — do not toggle zoom
                if (_resizeHandleIndex >= 0)
                {
                    // Ending a resize re-places the crop overlay on the final rectangle and
                    // returns before the zoom logic.
                    _resizeHandleIndex = -1;
                    if (selRect != Rectangle.Empty) PositionCropOverlay(selRect);
                    UpdateTssRectSizeDisplay();
                    UpdatePbMainZoomCursor();
                    return;
                }
                // Divide drag and divide draw endings also count as finished gestures and skip the
                // zoom toggle.
                if (FinishDivideDrag())
                    return;
                if (FinishDivideDraw())
                    return;
                // Commit move — do not toggle zoom
                if (_rectMoveActive)
                {
                    _rectMoveActive = false;
                    if (selRect != Rectangle.Empty) PositionCropOverlay(selRect);
                    UpdateTssRectSizeDisplay();
                    UpdatePbMainZoomCursor();
                    return;
                }
                // Only a clean left click toggles zoom. Ending a pan, a consumed or tool click, a
                // suppressed toggle, or a release with no seen press just resets the cursor.
                // Otherwise actual size returns to fit, and fit zooms to actual size at the image
                // point under the pointer.
                if (_panActive)
                {
                    _panActive = false;
                    UpdatePbMainZoomCursor();
                }
                else if (_leftClickConsumed || _clickBeganOnEditTool || ShouldSuppressPageZoomToggle())
                {
                    _leftClickConsumed = false;
                    _clickBeganOnEditTool = false;
                    UpdatePbMainZoomCursor();
                }
                else if (!sawDown)
                {
                    UpdatePbMainZoomCursor();
                }
                else if (_mainZoomActual)
                {
                    ApplyMainZoomFit();
                }
                else
                {
                    ApplyMainZoomActual(MainDisplayToImage(e.Location));
                }
                // Cleared on every left release so the next press starts fresh.
                _clickBeganOnEditTool = false;
            }
        }

        private void PbMain_Paint(object sender, PaintEventArgs e)
        {
            // A PDF page marked for deletion is greyed and crossed out over its drawn area. The
            // index is range-checked against pageFiles before the list is asked.
            if (_isPdf && pageFiles != null
                && pageIndex >= 0 && pageIndex < pageFiles.Length
                && lbImages.IsItemMarkedDelete(pageIndex))
            {
                Rectangle renderRect = GetImageRenderRect();
                if (renderRect != Rectangle.Empty)
                {
                    // Alpha 120 of 255 leaves the page visible beneath the grey wash.
                    using (var brush = new SolidBrush(Color.FromArgb(120, 200, 200, 200)))
                        e.Graphics.FillRectangle(brush, renderRect);
                    using (var pen = new Pen(Color.Black, 6))
                    {
                        pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                        pen.EndCap   = System.Drawing.Drawing2D.LineCap.Round;
                        // The two diagonals are inset by 8 pixels from each corner; round caps
                        // keep the thick line ends from looking clipped.
                        e.Graphics.DrawLine(pen, renderRect.Left + 8, renderRect.Top + 8, renderRect.Right - 8, renderRect.Bottom - 8);
                        e.Graphics.DrawLine(pen, renderRect.Right - 8, renderRect.Top + 8, renderRect.Left + 8, renderRect.Bottom - 8);
                    }
                }
            }
            if (originalImage != null)
            {
                if (_mainErasing && _mainEditTool == MainEditTool.Erase)
                {
                    // Erase points are stored in image pixels and converted to box coordinates for
                    // the dashed preview.
                    Point a = MainImageToDisplay(_mainEraseStart);
                    Point b = MainImageToDisplay(_mainEraseEnd);
                    Rectangle disp = GetNormRect(a, b);
                    using (var pen = new Pen(Color.DodgerBlue, 1) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                        e.Graphics.DrawRectangle(pen, disp);
                }
                if (_mainEditTool == MainEditTool.InsertImage && _mainInsertImageBitmap != null && _mainInsertImagePlaced)
                {
                    Rectangle disp;
                    // At actual zoom the image-pixel rectangle is drawn as-is; in fit mode both
                    // corners are mapped, so the placed image scales with the page.
                    if (_mainZoomActual)
                    {
                        disp = _mainInsertImageRect;
                    }
                    else
                    {
                        Point a = MainImageToDisplay(
                            new Point(_mainInsertImageRect.Left, _mainInsertImageRect.Top));
                        Point b = MainImageToDisplay(
                            new Point(_mainInsertImageRect.Right, _mainInsertImageRect.Bottom));
                        disp = Rectangle.FromLTRB(a.X, a.Y, b.X, b.Y);
                    }
                    e.Graphics.DrawImage(_mainInsertImageBitmap, disp);
                    DrawMainInsertOverlay(e.Graphics, disp);
                }
                // The dashed text frame is drawn while the box is being created or edited.
                if (_mainTextActive || _mainTextCreating)
                {
                    Rectangle disp = MainImageRectToDisplay(_mainTextRect);
                    if (disp.Width > 0 && disp.Height > 0)
                    {
                        using (var pen = new Pen(Color.Gray, 2) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                            e.Graphics.DrawRectangle(pen, disp);
                        // Resize handles appear only for a box that exists, not while it is still
                        // being created.
                        if (_mainTextActive && !_mainTextCreating)
                        {
                            var textHandles = GetTextBoxHandlesDisplay();
                            if (textHandles != null)
                            {
                                using (var whiteBrush = new SolidBrush(Color.White))
                                using (var pen = new Pen(Color.Gray, 1))
                                {
                                    foreach (var h in textHandles)
                                    {
                                        e.Graphics.FillRectangle(whiteBrush, h);
                                        e.Graphics.DrawRectangle(pen, h);
                                    }
                                }
                            }
                        }
                    }
                    if (_mainTextActive)
                        DrawMainTextInRect(e.Graphics, disp, true);
                }
            }
            // Divide overlays and the draw preview come after the page content, and the selection
            // last, so the selection sits on top.
            DrawDivideOverlays(e.Graphics);
            DrawDivideDrawPreview(e.Graphics);
            // During a right-drag the rectangle follows the live points; otherwise the stored
            // selection is drawn.
            Rectangle drawRect = selDragging ? GetSelectionRect(selStart, selEnd) : selRect;
            if (drawRect != Rectangle.Empty)
            {
                // Name-card selections are blue and others red. During a drag the checkboxes are
                // read live; afterwards the flag captured at the drag's start is used.
                Color rectColor = (selDragging ? (cbNameCardTop.Checked || cbNameCardBottom.Checked) : selRectIsNameCard) ? Color.Blue : Color.Red;
                using (Pen p = new Pen(rectColor, 2))
                {
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    e.Graphics.DrawRectangle(p, drawRect);
                }
                // Handles are drawn only for a finished selection, never while it is being
                // dragged.
                if (!selDragging)
                {
                    Rectangle[] handles = GetSelRectHandles();
                    if (handles != null)
                    {
                        using (var whiteBrush = new SolidBrush(Color.White))
                        using (var handleBorder = new Pen(rectColor, 1))
                        {
                            foreach (Rectangle h in handles)
                            {
                                e.Graphics.FillRectangle(whiteBrush, h);
                                e.Graphics.DrawRectangle(handleBorder, h);
                            }
                        }
                    }
                }
            }
        }

        // Logical rectangle from two points (handles dragging in any direction)
        private Rectangle GetSelectionRect(Point p1, Point p2)
        {
            // Example: (50,80) and (10,20) give (10,20,40,60). Equal points give a zero-size
            // rectangle at that spot.
            int x = Math.Min(p1.X, p2.X);
            int y = Math.Min(p1.Y, p2.Y);
            int w = Math.Abs(p1.X - p2.X);
            int h = Math.Abs(p1.Y - p2.Y);
            return new Rectangle(x, y, w, h);
        }

        private void DebugSelRect(Rectangle displayRect)
        {
            // Writes one "Sel" line to the debug box in image pixels, replacing the last such line
            // in place or appending the first one.
            if (displayRect == Rectangle.Empty) return;
            // Both corners are mapped from box to image pixels, so W and H are the image-space
            // size.
            Point tl = TranslateZoomMousePosition(new Point(displayRect.Left, displayRect.Top));
            Point br = TranslateZoomMousePosition(new Point(displayRect.Right, displayRect.Bottom));
            string line = string.Format("Sel  L={0}  T={1}  W={2}  H={3}", tl.X, tl.Y, br.X - tl.X, br.Y - tl.Y);
            int prev = txtDebug.Text.LastIndexOf("\nSel ", StringComparison.Ordinal);
            if (prev >= 0)
            {
                // Finds the end of that line, which may be a carriage return or a newline. When
                // none is found, the line runs to the end of the text.
                int lineEnd = txtDebug.Text.IndexOfAny(new[] { '\r', '\n' }, prev + 1);
                // Starts one past the found newline so that the newline itself is kept. The
                // replacement runs up to the next line break, or to the end of the text.
                int start = prev + 1;
                int length = (lineEnd >= 0 ? lineEnd : txtDebug.Text.Length) - start;
                txtDebug.Select(start, length);
                txtDebug.SelectedText = line;
            }
            else
            {
                txtDebug.AppendText(line + Environment.NewLine);
            }
            // Moves the caret to the end and scrolls there after either the replacement or the
            // append.
            txtDebug.SelectionStart = txtDebug.Text.Length;
            txtDebug.ScrollToCaret();
        }

        private void DebugInsertRect()
        {
            // Same replace-or-append scheme as the "Sel" line. The insert rectangle is already in
            // image pixels, so it is printed without conversion.
            if (_mainInsertImageRect == Rectangle.Empty) return;
            Rectangle r = _mainInsertImageRect;
            string line = string.Format("Img  L={0}  T={1}  W={2}  H={3}", r.X, r.Y, r.Width, r.Height);
            int prev = txtDebug.Text.LastIndexOf("\nImg ", StringComparison.Ordinal);
            if (prev >= 0)
            {
                int lineEnd = txtDebug.Text.IndexOfAny(new[] { '\r', '\n' }, prev + 1);
                int start = prev + 1;
                int length = (lineEnd >= 0 ? lineEnd : txtDebug.Text.Length) - start;
                txtDebug.Select(start, length);
                txtDebug.SelectedText = line;
            }
            else
            {
                txtDebug.AppendText(line + Environment.NewLine);
            }
            txtDebug.SelectionStart = txtDebug.Text.Length;
            txtDebug.ScrollToCaret();
        }

        // Maps a PictureBox display coordinate back to an image pixel coordinate
        private Point TranslateZoomMousePosition(Point coordinates)
        {
            // The check uses pbMain.Image, but the scaling uses originalImage. The fit maths
            // repeats GetImageRenderRect.
            if (pbMain.Image == null) return coordinates;
            float iAspect = (float)originalImage.Width / originalImage.Height;
            float bAspect = (float)pbMain.Width / pbMain.Height;
            int drawW, drawH, drawX = 0, drawY = 0;
            if (iAspect > bAspect) { drawW = pbMain.Width; drawH = (int)(pbMain.Width / iAspect); drawY = (pbMain.Height - drawH) / 2; }
            else { drawH = pbMain.Height; drawW = (int)(pbMain.Height * iAspect); drawX = (pbMain.Width - drawW) / 2; }
            // Example: a 1000x500 image drawn as 800x400 at drawY 200 scales by 1.25. Box point
            // (400,300) maps to ((400-0)*1.25, (300-200)*1.25), which is (500,125).
            float scaleX = (float)originalImage.Width / drawW;
            float scaleY = (float)originalImage.Height / drawH;
            int imgX = (int)((coordinates.X - drawX) * scaleX);
            int imgY = (int)((coordinates.Y - drawY) * scaleY);
            return new Point(imgX, imgY);
        }

        private void cbNameCardTop_CheckedChanged(object sender, EventArgs e)
        {
            // The two name-card checkboxes are mutually exclusive. Unchecking the other fires its
            // handler, which does nothing because it is then unchecked.
            if (cbNameCardTop.Checked) cbNameCardBottom.Checked = false;
        }

        private void cbNameCardBottom_CheckedChanged(object sender, EventArgs e)
        {
            if (cbNameCardBottom.Checked) cbNameCardTop.Checked = false;
        }


        private void UpdateNameCardButtons()
        {
            // The show button appears only when both the top and bottom halves have been captured.
            btnShowNameCard.Visible = (memNameCardTop != null && memNameCardBottom != null);
        }
        private void btnShowNameCard_Click(object sender, EventArgs e)
        {
            if (memNameCardTop == null || memNameCardBottom == null) return;
            // The halves are stacked top over bottom in a canvas as wide as the wider one.
            // Example: 300x80 and 280x90 give 300x170, with a 20-pixel white strip beside the
            // narrower half.
            int combinedWidth = Math.Max(memNameCardTop.Width, memNameCardBottom.Width);
            int combinedHeight = memNameCardTop.Height + memNameCardBottom.Height;
            Bitmap combined = new Bitmap(combinedWidth, combinedHeight);
            using (Graphics g = Graphics.FromImage(combined))
            {
                g.Clear(Color.White);
                g.DrawImage(memNameCardTop, 0, 0);
                g.DrawImage(memNameCardBottom, 0, memNameCardTop.Height);
            }
            // Only the displayed image changes; originalImage still holds the page for later
            // edits.
            Image shown = pbMain.Image;
            pbMain.Image = combined;
            // A card shown before is disposed; the page's own bitmap stays.
            if (shown != originalImage)
                shown?.Dispose();
            // The selection is cleared because its coordinates refer to the page, not to the
            // combined card. The save button is then shown for the card.
            selRect = Rectangle.Empty;
            selDragging = false;
            pbMain.Invalidate();
            btnSaveNameCard.Visible = true;
        }
    }
}
