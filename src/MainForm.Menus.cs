/*
 * Drives the main window's menus. It maps each context-menu item's label to a bilingual status-bar
 * tip. It sets which File, View, Edit and Tools items are enabled or checked, and builds the Page
 * menu and the thumbnail context menu from one shared list of page items. It also edits the
 * page-file list, by inserting a snapshot page, removing pages or swapping two, and each of those
 * paths ends with RenamePageFilesInOrder and ReloadPagesAfterStructuralUndo. The last part runs
 * Divide mode: turning it on may first save an A5- copy of the PDF, Ctrl+Shift+1…4 picks a pair of
 * the four crop-rectangle slots (1–2 or 3–4), and arrows or Tab move or switch the active
 * rectangle, saving the slots to the registry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using System.Net.Http;
using MessageBox = System.Windows.Forms.MessageBox;
using Graphics = System.Drawing.Graphics;
using Size = System.Drawing.Size;

namespace drasaTro
{
public partial class MainForm : Form
{
    /// <summary>
    /// Tests the label against fixed prefixes in order, and the first match wins. Most tests are
    /// case-insensitive StartsWith, so a label with a trailing degree sign or ellipsis still
    /// matches. Only the "Set width to" and "Set top to" tips depend on insertImageMenu, which
    /// chooses between wording for an inserted image and wording for a selection rectangle.
    /// </summary>
    private static string GetContextMenuStatusTip(string text, bool insertImageMenu)
    {
        // A separator or an item without text gets an empty tip, not a fallback.
        if (string.IsNullOrEmpty(text))
        {
            return "";
        }

        string t = text;
        if (t.StartsWith("CLEAR page background", StringComparison.OrdinalIgnoreCase))
        {
            return "Fill the whole page with the toolbar background color. / Tô cả trang bằng màu nền trên thanh công cụ.";
        }

        // These are the page-level 90° and 180° turns, so they are told apart from the selection
        // rotations further down by the word "page".
        if (t.StartsWith("Rotate page right 90", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Rotate page left 90", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Rotate page 180", StringComparison.OrdinalIgnoreCase))
        {
            return "Rotate this page. / Xoay trang này.";
        }

        // "Rotate page right 1" cannot catch "Rotate page right 90°", because the characters after
        // "right " differ, so these two tests don't overlap.
        if (t.StartsWith("Rotate page right 1", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Rotate page left 1", StringComparison.OrdinalIgnoreCase))
        {
            return "Rotate this page by 1°. / Xoay trang này 1°.";
        }

        if (t.StartsWith("Edit page", StringComparison.OrdinalIgnoreCase))
        {
            return "Open this page in 100% edit mode. / Mở trang này ở chế độ sửa zoom 100%.";
        }

        if (t.StartsWith("Select all pages", StringComparison.OrdinalIgnoreCase))
        {
            return "Select all pages in the thumbnail list. / Chọn tất cả trang trong danh sách ảnh nhỏ.";
        }

        if (t.StartsWith("Deselect all pages", StringComparison.OrdinalIgnoreCase))
        {
            return "Clear page selection. / Bỏ chọn tất cả trang.";
        }

        // "Select all pages" and "Deselect all pages" were already handled above, so only the
        // per-page toggle labels reach this test.
        if (t.StartsWith("Select page", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Deselect page", StringComparison.OrdinalIgnoreCase))
        {
            return "Toggle multi-select check on this page. / Bật/tắt chọn nhiều cho trang này.";
        }

        if (t.StartsWith("Duplicate this page", StringComparison.OrdinalIgnoreCase))
        {
            return "Duplicate this page. / Nhân đôi trang này.";
        }

        if (t.StartsWith("Mark page delete", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Unmark page delete", StringComparison.OrdinalIgnoreCase))
        {
            return "Mark or unmark this page for deletion when saving. / Đánh dấu/bỏ đánh dấu xóa trang khi lưu.";
        }

        if (t.StartsWith("Move selected pages", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Move this page", StringComparison.OrdinalIgnoreCase))
        {
            return "Reorder or relocate page(s). / Đổi thứ tự hoặc vị trí trang.";
        }

        if (t.StartsWith("Extract selected pages", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Extract this page", StringComparison.OrdinalIgnoreCase))
        {
            return "Extract page(s) to a new PDF file. / Trích trang ra file PDF mới.";
        }

        if (t.StartsWith("Page numbering", StringComparison.OrdinalIgnoreCase))
        {
            return "Add page numbers to the document (*). / Đánh số trang trên tài liệu (*).";
        }

        // Exact equality is used here so that the submenu entries under these group items, such as
        // "Insert pages from another PDF file...", fall through to the shared tip below.
        if (string.Equals(t, "Insert...", StringComparison.OrdinalIgnoreCase))
        {
            return "Insert pages before the current page. / Chèn trang trước trang hiện tại.";
        }

        if (string.Equals(t, "Append...", StringComparison.OrdinalIgnoreCase))
        {
            return "Append pages at the end of the document. / Nối trang vào cuối tài liệu.";
        }

        // Several labels share one generic tip. The plain "A blank page" label is matched exactly,
        // and the rest are matched by prefix.
        if (t.StartsWith("Insert pages from another PDF", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Insert pages from other image", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Insert a blank page", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Append pages from another PDF", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Append pages from other image", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Append a blank page", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Pages from another PDF", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Pages from other image", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(t, "A blank page", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Convert page to Grayscale", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Delete Current Page", StringComparison.OrdinalIgnoreCase))
        {
            return "Page document operation. / Thao tác trang trên tài liệu.";
        }

        // Both the selection menu and the rectangle menu share this tip, since either label prefix
        // matches.
        if (t.StartsWith("Erase selection with background", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Erase with background", StringComparison.OrdinalIgnoreCase))
        {
            return "Erase the selection with the toolbar background color (Del). / Xóa khung chọn bằng màu nền trên thanh công cụ (Del).";
        }

        if (t.StartsWith("Export this selection", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Export this rectangle", StringComparison.OrdinalIgnoreCase))
        {
            return "Save the selected area as a PNG/JPEG file. / Lưu vùng chọn thành file PNG/JPEG.";
        }

        if (t.StartsWith("Crop page to this selection", StringComparison.OrdinalIgnoreCase) ||
            t.StartsWith("Crop to this rectangle", StringComparison.OrdinalIgnoreCase))
        {
            return "Crop the page to this selection (working copy until Save). / Cắt trang theo khung chọn (bản làm việc đến khi Save).";
        }

        if (t.StartsWith("Cut selection to clipboard", StringComparison.OrdinalIgnoreCase))
        {
            return "Copy selection to clipboard, then erase that area. / Sao chép khung chọn vào clipboard rồi xóa vùng đó.";
        }

        if (t.StartsWith("Copy selection to clipboard", StringComparison.OrdinalIgnoreCase))
        {
            return "Copy the selected rectangle to the clipboard as an image. / Sao chép khung chọn vào clipboard dưới dạng ảnh.";
        }

        if (t.StartsWith("Paste image from clipboard", StringComparison.OrdinalIgnoreCase))
        {
            return "Paste clipboard image at the click point (move/resize like Insert Image). / Dán ảnh clipboard tại điểm bấm (kéo/đổi kích thước như Chèn ảnh).";
        }

        if (t.StartsWith("Rotate selection", StringComparison.OrdinalIgnoreCase))
        {
            return "Rotate the content inside this rectangle; the rectangle stays in place. / Xoay nội dung trong khung; khung giữ nguyên vị trí và kích thước.";
        }

        if (t.StartsWith("Rotate right 1", StringComparison.OrdinalIgnoreCase))
        {
            return "Rotate the selected content 1° clockwise. / Xoay nội dung chọn 1° theo chiều kim đồng hồ.";
        }

        if (t.StartsWith("Rotate left 1", StringComparison.OrdinalIgnoreCase))
        {
            return "Rotate the selected content 1° counter-clockwise. / Xoay nội dung chọn 1° ngược chiều kim đồng hồ.";
        }

        if (t.StartsWith("Rotate right 90", StringComparison.OrdinalIgnoreCase))
        {
            return "Rotate the selected content 90° clockwise. / Xoay nội dung chọn 90° theo chiều kim đồng hồ.";
        }

        if (t.StartsWith("Rotate left 90", StringComparison.OrdinalIgnoreCase))
        {
            return "Rotate the selected content 90° counter-clockwise. / Xoay nội dung chọn 90° ngược chiều kim đồng hồ.";
        }

        if (t.StartsWith("Rotate 180", StringComparison.OrdinalIgnoreCase))
        {
            return "Rotate the selected content 180°. / Xoay nội dung chọn 180°.";
        }

        if (t.StartsWith("Flip horizontal", StringComparison.OrdinalIgnoreCase))
        {
            return "Flip the selection horizontally. / Lật ngang vùng chọn.";
        }

        if (t.StartsWith("Flip vertical", StringComparison.OrdinalIgnoreCase))
        {
            return "Flip the selection vertically. / Lật dọc vùng chọn.";
        }

        // IndexOf matches the phrase anywhere in the label, not only at its start, unlike most
        // tests here.
        if (t.IndexOf("Set width to", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return insertImageMenu
                ? "Apply saved width/height to the inserted image. / Áp dụng bề rộng/cao đã lưu cho ảnh chèn."
                : "Apply saved width/height to the selection rectangle. / Áp dụng bề rộng/cao đã lưu cho khung chọn.";
        }

        if (t.IndexOf("Set top to", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return insertImageMenu
                ? "Move the inserted image to this saved top/left. / Đặt ảnh chèn tới vị trí top/left đã lưu."
                : "Move the selection to this saved top/left. / Đặt khung chọn tới vị trí top/left đã lưu.";
        }

        // These preset-saving labels start with "Save info:", so they do not collide with the "Set
        // width to" and "Set top to" labels handled just above.
        if (t.StartsWith("Save info: width", StringComparison.OrdinalIgnoreCase))
        {
            return "Remember this size as a preset (up to 3). / Lưu kích thước này làm mẫu (tối đa 3).";
        }

        if (t.StartsWith("Save info: top", StringComparison.OrdinalIgnoreCase))
        {
            return "Remember this top/left as a preset (up to 3). / Lưu vị trí top/left này làm mẫu (tối đa 3).";
        }

        if (t.StartsWith("Make transparent", StringComparison.OrdinalIgnoreCase))
        {
            return "Make the selected inserted or pasted image transparent (*). / Làm trong suốt ảnh đang chèn hoặc dán (*).";
        }

        // Both parts must hold: the label starts with "Image " and also contains "folder:"
        // somewhere.
        if (t.StartsWith("Image ", StringComparison.OrdinalIgnoreCase) && t.IndexOf("folder:", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return "Browse for an image starting in this saved folder. / Mở chọn ảnh từ thư mục đã lưu.";
        }

        if (t.StartsWith("Reuse width", StringComparison.OrdinalIgnoreCase))
        {
            return "Reuse width/height from the last insert of this same file (*). / Dùng lại rộng/cao từ lần chèn cùng file (*).";
        }

        if (t.StartsWith("Reuse top", StringComparison.OrdinalIgnoreCase))
        {
            return "Reuse top/left from the last insert of this same file (*). / Dùng lại top/left từ lần chèn cùng file (*).";
        }

        // An unmatched label is echoed back, with a suffix naming which menu it came from, so
        // every non-empty item still shows a tip.
        return t + (insertImageMenu ? " / Mục menu ảnh chèn." : " / Mục menu khung chọn.");
    }

    /// <summary>
    /// Recomputes Enabled and Checked on the menu-bar items from the session fields. It is called
    /// after state changes such as entering or leaving Divide mode or picking a crop slot.
    /// </summary>
    private void RefreshMenuEnabledState()
    {
        // A loaded page image is what counts as an open document here.
        bool hasDoc = this.originalImage != null;
        // A document backed by a file on disk needs a PDF source that exists, or an image source
        // that exists and does not live under the app's temp folder. A temp-folder image does not
        // count, so "Locate current" stays off for it.
        bool hasFile = (this._isPdf && !string.IsNullOrEmpty(this._pdfSourcePath) && File.Exists(this._pdfSourcePath)) ||
            (!string.IsNullOrEmpty(this._imageSourcePath) && File.Exists(this._imageSourcePath) && !MainForm.IsPathUnderAppTemp(this._imageSourcePath));
        // Save needs both an open document and unsaved changes, while Save As only needs a
        // document.
        this.miFileSave.Enabled = hasDoc && this._documentDirty;
        this.miFileSaveAs.Enabled = hasDoc;
        this.miFileConvertGrayscale.Enabled = hasDoc;
        this.miFileLocateCurrent.Enabled = hasFile;
        this.miFileOpenTempFolder.Enabled = this._isPdf && !string.IsNullOrEmpty(this._pdfTempFolder) && Directory.Exists(this._pdfTempFolder);
        // These items are switched off on every refresh, whatever the state.
        this.miFileProperties.Enabled = false;
        this.miFileSecurity.Enabled = false;
        // These append items are null-checked before use, unlike the other items.
        if (this.miFileAppend != null)
        {
            this.miFileAppend.Enabled = hasDoc;
        }

        if (this.miFileAppendPdf != null)
        {
            this.miFileAppendPdf.Enabled = hasDoc;
        }

        if (this.miFileAppendImages != null)
        {
            this.miFileAppendImages.Enabled = hasDoc;
        }

        if (this.miFileAppendBlank != null)
        {
            this.miFileAppendBlank.Enabled = hasDoc;
        }
        // Merging PDFs does not depend on an open document.
        this.miFileMergePdfs.Enabled = true;
        // Close stays available in a PDF session even when no page image is loaded.
        this.miFileClose.Enabled = hasDoc || this._isPdf;
        this.miViewZoomToFit.Enabled = hasDoc;
        this.miViewZoomToWidth.Enabled = hasDoc;
        this.miViewActualSize.Enabled = hasDoc;
        // All four view-mode items share one condition, and the check marks are then set again
        // from the current mode.
        bool canMultiView = CanUseMultiPageView();
        this.miViewMode.Enabled = canMultiView;
        this.miViewModeSinglePage.Enabled = canMultiView;
        this.miViewModeContinuous.Enabled = canMultiView;
        this.miViewModeTwoPages.Enabled = canMultiView;
        UpdateViewModeMenuChecks();
        this.miViewFullScreen.Enabled = true;
        this.miViewFullScreen.Checked = _fullScreen;
        this.miViewPanels.Enabled = false;
        this.miViewPanelsThumbnails.Enabled = false;
        this.miViewPanelsBookmarks.Enabled = false;
        this.miViewPanelsComments.Enabled = false;
        this.miViewToolbar.Enabled = false;
        this.miEdit.Enabled = true;
        // Undo and Redo get their own rules, so they are refreshed separately from the fixed Edit
        // menu flag.
        UpdateUndoRedoMenuState();
        this.miPage.Enabled = true;
        // Canvas editing tools need a document shown at actual zoom. The other Tools items apply
        // their own rules inside SetToolsMenuEnabled.
        SetToolsMenuEnabled(hasDoc && (this._mainZoomActual));
    }

    // The continuous and two-page views need at least two pages of a PDF session. This runs on
    // every menu refresh, so it only reads state.
    private bool CanUseMultiPageView()
    {
        return this._isPdf && this.originalImage != null && this.pageFiles != null && this.pageFiles.Length >= 2;
    }

    // The mode items check themselves on click, so the marks are set again from the mode each time.
    private void UpdateViewModeMenuChecks()
    {
        this.miViewModeSinglePage.Checked = _pageDisplayMode == PageDisplayMode.SinglePage;
        this.miViewModeContinuous.Checked = _pageDisplayMode == PageDisplayMode.Continuous;
        this.miViewModeTwoPages.Checked = _pageDisplayMode == PageDisplayMode.TwoPages;
    }

    /// <summary>
    /// Walks the whole Tools tree and decides each item's Enabled flag from its Name alone. Any
    /// menu item whose name is not listed below ends up disabled. Non-menu items such as separators
    /// are left as they are.
    /// </summary>
    private void SetToolsMenuEnabled(bool canEditTools)
    {
        void setTree(ToolStripItemCollection items)
        {
            foreach (ToolStripItem it in items)
            {
                if (it is ToolStripMenuItem m)
                {
                    string n = m.Name ?? "";
                    bool en = false;
                    // Inserting an image only needs a loaded page, not actual zoom.
                    if (n == "miToolsInsertImage")
                    {
                        en = this.originalImage != null;
                    }
                    else if (n == "miToolsInsertText" || n == "miToolsEraseRegion" || n == "miToolsFreehandDraw")
                    {
                        en = canEditTools;
                    }
                    else if (n == "miToolsConvertBw")
                    {
                        en = this.originalImage != null;
                    }
                    else if (n == "miToolsMakeTransparent")
                    {
                        en = HasPlacedInsertImage();
                    }
                    else if (n == "miToolsPageNumbering")
                    {
                        en = this._isPdf && pageFiles != null && pageFiles.Length != 0;
                    }
                    else if (n == "miToolsDivide")
                    {
                        en = this.originalImage != null;
                    }
                    else if (n == "miToolsDivideToggle")
                    {
                        en = this.originalImage != null;
                    }
                    else if (n == "miToolsDivideRect1" || n == "miToolsDivideRect2" ||
                        n == "miToolsDivideRect3" || n == "miToolsDivideRect4")
                    {
                        en = this._divideMode && this.originalImage != null;
                    }
                    else if (n == "miToolsDivideApply")
                    {
                        en = this._divideMode && CanDivideCurrentPage();
                    }

                    m.Enabled = en;
                    // The parent is set first and then its children are set by the same rules. A
                    // child's flag does not depend on its parent's flag.
                    if (m.HasDropDownItems)
                    {
                        setTree(m.DropDownItems);
                    }
                }
            }
        }

        if (this.miTools != null)
        {
            setTree(this.miTools.DropDownItems);
        }

        // The Divide rotate buttons are refreshed each time, so they follow the same refresh as
        // the menu.
        UpdateDivideRotateButtons();
    }

    /// <summary>
    /// Rebuilds the Page menu for the current page each time it opens, from the same items as the
    /// thumbnail context menu. The designer items it replaces have no Click handlers.
    /// </summary>
    private void MiPage_DropDownOpening(object sender, EventArgs e)
    {
        // The old items are copied out before Clear and disposed afterwards, so the previous
        // opening's items and their click handlers do not pile up.
        List<ToolStripItem> old = this.miPage.DropDownItems.Cast<ToolStripItem>().ToList();
        this.miPage.DropDownItems.Clear();
        old.ForEach(it => it.Dispose());
        // The items are built for the page shown in the main view, while the thumbnail menu uses
        // the row under the pointer.
        AppendPageMenuItems(this.miPage.DropDownItems, this.pageIndex);
        WireMenuStatusTips(this.miPage.DropDownItems);
    }

    /// <summary>
    /// Recomputes the Edit items just before the menu opens, so they reflect the current checked
    /// thumbnails and selection rectangle.
    /// </summary>
    private void MiEdit_DropDownOpening(object sender, EventArgs e)
    {
        UpdateUndoRedoMenuState();
        int checkedCount = this.lbImages.GetCheckedPageIndices().Length;
        // Select All needs a PDF session with at least one page file.
        this.miEditSelectAll.Enabled = this._isPdf && this.pageFiles != null && this.pageFiles.Length > 0;
        this.miEditDeselectAll.Enabled = checkedCount > 0;
        // Crop needs a page and a selection rectangle with positive width and height. A zero-size
        // drag leaves it disabled.
        this.miEditCropSelection.Enabled = this.originalImage != null && this.selRect.Width > 0 && this.selRect.Height > 0;
        // RemovePagesByIndices keeps at least one page, so checking every page disables this.
        this.miEditDeleteSelPages.Enabled = checkedCount >= 1 && checkedCount < this.pageFiles.Length;
    }

    /// <summary>A null menu (no row under the pointer) makes the thumbnail list show nothing.</summary>
    private ContextMenuStrip BuildUnifiedPageContextMenu(int idx)
    {
        // An index outside the page list, including -1 for empty space, gives no menu.
        if (this.pageFiles == null || idx < 0 || idx >= this.pageFiles.Length)
        {
            return null;
        }

        ContextMenuStrip cms = new ContextMenuStrip();
        AppendPageMenuItems(cms.Items, idx);
        // Status tips are attached to every item of this menu. The Page menu wires its own tips
        // when it opens.
        AttachContextMenuStatusTips(cms, false);
        return cms;
    }

    /// <summary>
    /// Page items for page <paramref name="idx"/>, shared by the thumbnail context menu and the
    /// Page menu. Names match GetMenuTip. Items that need a page are disabled when idx is not one,
    /// and PDF-only items are left out for image sessions.
    /// </summary>
    private void AppendPageMenuItems(ToolStripItemCollection items, int idx)
    {
        bool hasDoc = this.originalImage != null;
        // With no page list, count is 0, so hasPage is false and every item that needs a page is
        // disabled.
        int count = this.pageFiles?.Length ?? 0;
        bool hasPage = idx >= 0 && idx < count;
        // "selected pages" labels and the block moved or cut follow ResolvePageOpIndices.
        int[] sel = ResolvePageOpIndices(idx);
        // multi only changes labels, such as "selected pages" against "this page". The move and
        // extract handlers receive the same arg() either way.
        bool multi = sel.Length > 1;

        // Local helper that creates, names, enables and adds one item. A null action gives a group
        // item with no Click, as used for the Insert... and Append... parents.
        ToolStripMenuItem add(ToolStripItemCollection to, string text, string name, bool enabled, Action action)
        {
            ToolStripMenuItem mi = new ToolStripMenuItem(text) { Name = name, Enabled = enabled };
            if (action != null)
            {
                mi.Click += (_, __) => action();
            }
            to.Add(mi);
            return mi;
        }
        // The page actions get the same arguments the thumbnail list would raise, taken at click
        // time.
        ThumbnailActionEventArgs arg() => new ThumbnailActionEventArgs(idx, this.pageFiles[idx], this.lbImages.IsPageChecked(idx));

        // The insert and append actions do not take idx. They are enabled whenever a document is
        // open, even over an empty row.
        ToolStripMenuItem insert = add(items, "Insert...", "miPageInsertGroup", hasDoc, null);
        add(insert.DropDownItems, "Insert pages from another PDF file...", "miPageInsertPdf", hasDoc, () => InsertOrAppendFromPdf(true));
        add(insert.DropDownItems, "Insert pages from other image files...", "miPageInsertImages", hasDoc, () => InsertOrAppendFromImages(true));
        add(insert.DropDownItems, "Insert a blank page", "miPageInsertBlank", hasDoc, () => InsertOrAppendBlankPage(true));
        ToolStripMenuItem append = add(items, "Append...", "miPageAppendGroup", hasDoc, null);
        add(append.DropDownItems, "Append pages from another PDF file...", "miPageAppendPdf", hasDoc, () => InsertOrAppendFromPdf(false));
        add(append.DropDownItems, "Append pages from other image files...", "miPageAppendImages", hasDoc, () => InsertOrAppendFromImages(false));
        add(append.DropDownItems, "Append a blank page", "miPageAppendBlank", hasDoc, () => InsertOrAppendBlankPage(false));
        items.Add(new ToolStripSeparator());
        // Each page action calls the thumbnail list's own handler with lbImages as the sender, so
        // menu and list take the same code path.
        add(items, "CLEAR page background color", "miPageClearBg", hasPage, () => LbImages_ClearBgColor(this.lbImages, arg()));
        items.Add(new ToolStripSeparator());
        add(items, "Rotate page right 90°", "miPageRotateCW", hasPage, () => LbImages_RotateRight(this.lbImages, arg()));
        add(items, "Rotate page left 90°", "miPageRotateCCW", hasPage, () => LbImages_RotateLeft(this.lbImages, arg()));
        add(items, "Rotate page 180°", "miPageRotate180", hasPage, () => LbImages_Rotate180(this.lbImages, arg()));
        items.Add(new ToolStripSeparator());
        add(items, "Rotate page right 1°", "miPageDeskewRight", hasPage, () => LbImages_DeskewRight(this.lbImages, arg()));
        add(items, "Rotate page left 1°", "miPageDeskewLeft", hasPage, () => LbImages_DeskewLeft(this.lbImages, arg()));
        items.Add(new ToolStripSeparator());
        add(items, "Edit page content", "miPageEdit", hasPage, () => LbImages_Edit(this.lbImages, arg()));
        // Page selection, marking for deletion, moving and extracting exist only in PDF sessions,
        // so these items are left out for images.
        if (this._isPdf)
        {
            items.Add(new ToolStripSeparator());
            add(items, "Select all pages", "miPageSelectAll", true, () => this.lbImages.SetAllPagesChecked(true));
            add(items, "Deselect all pages", "miPageDeselectAll", true, () => this.lbImages.SetAllPagesChecked(false));
            // The label is fixed when the menu is built, from the page's check state at that
            // moment.
            add(items, this.lbImages.IsPageChecked(idx) ? "Deselect page" : "Select page", "miPageSelectToggle", hasPage, () =>
            {
                // This does what the row's checkbox does: flip the tick, then raise the same event.
                this.lbImages.TogglePageChecked(idx);
                LbImages_SelectToggle(this.lbImages, arg());
            });
        }
        items.Add(new ToolStripSeparator());
        add(items, "Duplicate this page", "miPageDuplicate", hasPage, () => DuplicatePage(idx));
        add(items, "Copy page(s)", "miPageCopy", hasPage, () => CopyPagesToClipboard(idx));
        // Cut is disabled when the selection covers every page. For example, with 3 pages and all
        // 3 selected it is off, so at least one page always remains.
        add(items, "Cut page(s)", "miPageCut", hasPage && sel.Length < count, () => CutPagesToClipboard(idx));
        // Paste needs pages waiting in the page clipboard, and it inserts them before idx.
        add(items, "Paste page(s) before this page", "miPagePaste", hasPage && this._pageClipboardFiles.Count > 0, () => PastePagesFromClipboard(idx));
        if (this._isPdf)
        {
            items.Add(new ToolStripSeparator());
            // Only one of the two delete-mark items is added, chosen from the page's current mark.
            if (this.lbImages.IsItemMarkedDelete(idx))
            {
                add(items, "Unmark page delete", "miPageUnmarkDelete", hasPage, () => LbImages_UnmarkDelete(this.lbImages, arg()));
            }
            else
            {
                add(items, "Mark page delete", "miPageMarkDelete", hasPage, () => LbImages_MarkDelete(this.lbImages, arg()));
            }
            items.Add(new ToolStripSeparator());
            // Move up needs room above the first entry of sel, and Move down needs room below the
            // last. For example, with count 5 and sel {3, 4}, Move down is disabled.
            add(items, multi ? "Move selected pages up" : "Move this page up", "miPageMoveUp",
                hasPage && sel[0] > 0, () => LbImages_MoveUp(this.lbImages, arg()));
            add(items, multi ? "Move selected pages down" : "Move this page down", "miPageMoveDown",
                hasPage && sel[sel.Length - 1] < count - 1, () => LbImages_MoveDown(this.lbImages, arg()));
            add(items, multi ? "Move selected pages to…" : "Move this page to…", "miPageMovePages",
                hasPage && count >= 2, () => LbImages_MoveTo(this.lbImages, arg()));
        }
        items.Add(new ToolStripSeparator());
        // Delete acts on the sel array captured at build time, not on the selection when clicked.
        // Like Cut, it is disabled when every page would go.
        add(items, "Delete Current Page", "miPageDeleteCurPage", hasPage && sel.Length < count, () => DeletePages(sel));
        if (this._isPdf)
        {
            add(items, multi ? "Extract selected pages… (*)" : "Extract this page… (*)", "miPageExtractPages",
                hasPage, () => LbImages_Extract(this.lbImages, arg()));
        }
        items.Add(new ToolStripSeparator());
        // Splitting needs idx > 0, so both resulting files get at least one page. The feature gate
        // is checked at click time, and a refusal returns before anything is split or tracked.
        add(items, "Split at this page into 2 PDF files... (*)", "miPageSplitPdf", hasPage && idx > 0, () =>
        {
            if (!FeatureGate.TryUseRegisteredFeature(this, "miPageSplitPdf"))
            {
                return;
            }
            SplitAtPageIntoTwoPdfs(idx);
            TrackPdfFeature("Split PDF");
        });
        items.Add(new ToolStripSeparator());
        add(items, "Convert page to Grayscale", "miPageConvertGrayscale", hasPage, () => ConvertFocusPageToGrayscale(idx));
    }

    private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
    }

    /// <summary>
    /// Puts a copy of the snapshot image back into the page list at index. The copy gets a fresh
    /// GUID name, so the snapshot file itself is never moved or changed. It does nothing if the
    /// snapshot is missing or no session folder can be made.
    /// </summary>
    private void InsertSnapshotPageAt(int index, string snapshotPath)
    {
        if (string.IsNullOrEmpty(snapshotPath) || !File.Exists(snapshotPath))
        {
            return;
        }

        if (!EnsurePageSessionFolder())
        {
            return;
        }

        // A unique name keeps the copy from overwriting any page file before the renumbering
        // below.
        string restore = Path.Combine(_pdfTempFolder, Guid.NewGuid().ToString("N") + ".jpg");
        File.Copy(snapshotPath, restore, true);
        var list = new System.Collections.Generic.List<string>(pageFiles ?? new string[0]);
        // The index is clamped to [0, count]. For example, 10 with 4 pages becomes 4, which
        // appends at the end, and -3 becomes 0.
        index = Math.Max(0, Math.Min(index, list.Count));
        list.Insert(index, restore);
        pageFiles = list.ToArray();
        string curName = pageFiles[index];
        // Page files are renamed to follow the new list order. The reload then uses the position
        // where the page was inserted.
        RenamePageFilesInOrder(ref pageFiles, ref curName);
        ReloadPagesAfterStructuralUndo(index);
    }

    /// <summary>
    /// Drops the pages at the given indices and deletes their files, then renumbers and reloads.
    /// The current view stays near its old position.
    /// </summary>
    private void RemovePagesByIndices(int[] ascendingIndices)
    {
        if (pageFiles == null || ascendingIndices == null || ascendingIndices.Length == 0)
        {
            return;
        }

        // A request to remove as many pages as exist, or more, is ignored as a whole, so the
        // document never ends up empty.
        if (ascendingIndices.Length >= pageFiles.Length)
        {
            return;
        }

        var list = new System.Collections.Generic.List<string>(pageFiles);
        // Removing from the highest index down keeps lower indices valid. For example, removing
        // {1, 3} from 5 pages takes index 3 first, then index 1. Indices outside the list are
        // skipped.
        foreach (int idx in ascendingIndices.OrderByDescending(i => i))
        {
            if (idx >= 0 && idx < list.Count)
            {
                string f = list[idx];
                list.RemoveAt(idx);
                // If the file cannot be deleted, the error is swallowed and the page still leaves
                // the list.
                try
                {
                    if (File.Exists(f))
                    {
                        File.Delete(f);
                    }
                }
                catch
                {
                }
            }
        }

        pageFiles = list.ToArray();
        // The old current index is clamped to the new last page. For example, pageIndex 4 with 3
        // pages left becomes 2.
        int curIdx = Math.Min(pageIndex, pageFiles.Length - 1);
        if (curIdx < 0)
        {
            curIdx = 0;
        }

        string curName = pageFiles[curIdx];
        RenamePageFilesInOrder(ref pageFiles, ref curName);
        // Renaming can change the file names, so the current page is found again by the name that
        // RenamePageFilesInOrder wrote back into curName.
        int newIdx = Array.IndexOf(pageFiles, curName);
        ReloadPagesAfterStructuralUndo(newIdx);
    }

    /// <summary>
    /// Swaps two pages in the list and shows the lower index afterwards. For example, swapping 5
    /// and 2 shows index 2, which now holds the former page 5. Equal or out-of-range indices, or
    /// fewer than 2 pages, do nothing.
    /// </summary>
    private void SwapPagesByIndex(int a, int b)
    {
        if (pageFiles == null || pageFiles.Length < 2)
        {
            return;
        }

        if (a < 0 || b < 0 || a >= pageFiles.Length || b >= pageFiles.Length || a == b)
        {
            return;
        }

        try
        {
            // Pending edits to the shown page are written to its file before the list order
            // changes. Any error is ignored, and the swap goes on.
            FlushCurrentPageToWorkingFile();
        }
        catch
        {
        }

        var list = new System.Collections.Generic.List<string>(pageFiles);
        string t = list[a];
        list[a] = list[b];
        list[b] = t;
        pageFiles = list.ToArray();
        int curIdx = Math.Min(a, b);
        string curName = pageFiles[curIdx];
        // Renumbering needs the session temp folder. Without one, the swapped list keeps its old
        // file names.
        if (_pdfTempFolder != null)
        {
            RenamePageFilesInOrder(ref pageFiles, ref curName);
        }

        int newIdx = Array.IndexOf(pageFiles, curName);
        ReloadPagesAfterStructuralUndo(newIdx);
    }

    private void btnMakeTransparent_Click(object sender, EventArgs e)
    {
        BeginMakeTransparentOnSelectedImage();
    }

    /// <summary>
    /// Builds the Divide submenu in code, with the mode toggle, four draw-rectangle slots and the
    /// apply item, and adds it at the end of Tools behind a separator. Each call adds another
    /// submenu. The saved rectangles are loaded before the items are made.
    /// </summary>
    private void InitDivideMenu()
    {
        this.LoadDivideRectsFromRegistry();

        this.miToolsDivide = new ToolStripMenuItem("&Divide")
        {
            Name = "miToolsDivide"
        };
        // Ctrl+Shift is captured when the submenu opens and on mouse-down. ToggleDivideMode reads
        // this flag when the item is clicked.
        // Each opening sets the flag afresh, so one left from an earlier opening is dropped.
        this.miToolsDivide.DropDownOpening += delegate(object s, EventArgs ev)
        {
            this._divideSkipA5SaveOnToggle = (Control.ModifierKeys & Keys.Control) != 0 &&
                (Control.ModifierKeys & Keys.Shift) != 0;
        };
        this.miToolsDivideToggle = new ToolStripMenuItem("Turn Divide mode &ON")
        {
            Name = "miToolsDivideToggle"
        };
        // Mouse-down can only set the flag, never clear it. Clearing is done when the submenu
        // opens and after ToggleDivideMode reads it.
        this.miToolsDivideToggle.MouseDown += delegate(object s, MouseEventArgs ev)
        {
            if ((Control.ModifierKeys & Keys.Control) != 0 &&
                (Control.ModifierKeys & Keys.Shift) != 0)
            {
                this._divideSkipA5SaveOnToggle = true;
            }
        };
        this.miToolsDivideToggle.Click += delegate(object s, EventArgs e)
        {
            this.ToggleDivideMode();
        };
        // Slot items get Ctrl+Shift+1 to Ctrl+Shift+4, matching the slot numbers in their labels.
        this.miToolsDivideRect1 = CreateDivideRectMenu(1, Keys.D1);
        this.miToolsDivideRect2 = CreateDivideRectMenu(2, Keys.D2);
        this.miToolsDivideRect3 = CreateDivideRectMenu(3, Keys.D3);
        this.miToolsDivideRect4 = CreateDivideRectMenu(4, Keys.D4);
        // This starts disabled. SetToolsMenuEnabled turns it on only when CanDivideCurrentPage
        // holds.
        this.miToolsDivideApply = new ToolStripMenuItem("Divide into &2 pages")
        {
            Name = "miToolsDivideApply",
            ShortcutKeys = Keys.Control | Keys.Shift | Keys.D,
            ShowShortcutKeys = true,
            Enabled = false
        };
        this.miToolsDivideApply.Click += delegate(object s, EventArgs e)
        {
            this.DivideCurrentPageIntoTwo();
        };

        this.miToolsDivide.DropDownItems.Add(this.miToolsDivideToggle);
        this.miToolsDivide.DropDownItems.Add(new ToolStripSeparator());
        this.miToolsDivide.DropDownItems.Add(this.miToolsDivideRect1);
        this.miToolsDivide.DropDownItems.Add(this.miToolsDivideRect2);
        this.miToolsDivide.DropDownItems.Add(this.miToolsDivideRect3);
        this.miToolsDivide.DropDownItems.Add(this.miToolsDivideRect4);
        this.miToolsDivide.DropDownItems.Add(new ToolStripSeparator());
        this.miToolsDivide.DropDownItems.Add(this.miToolsDivideApply);

        this.miTools.DropDownItems.Add(new ToolStripSeparator());
        this.miTools.DropDownItems.Add(this.miToolsDivide);
        // The toggle text is set from the current mode, so it reads correctly if the mode is
        // already on.
        UpdateDivideMenuText();
        EnsureDivideRotateButtons();
    }

    /// <summary>
    /// slot1 is 1-based, from 1 to 4. The Name built here matches the names that
    /// SetToolsMenuEnabled looks for.
    /// </summary>
    private ToolStripMenuItem CreateDivideRectMenu(int slot1, Keys digitKey)
    {
        var item = new ToolStripMenuItem("Draw crop rectangle &" + slot1)
        {
            Name = "miToolsDivideRect" + slot1,
            ShortcutKeys = Keys.Control | Keys.Shift | digitKey,
            ShowShortcutKeys = true,
            Enabled = false
        };
        int captured = slot1;
        item.Click += delegate(object s, EventArgs e)
        {
            this.DrawOrApplyDivideRect(captured);
        };
        return item;
    }

    /// <summary>
    /// Turns Divide mode off if it is on. Otherwise it needs a loaded PDF page and, unless
    /// Ctrl+Shift was held, first saves the document under an A5- name. Divide then runs on that
    /// copy.
    /// </summary>
    private void ToggleDivideMode()
    {
        if (_divideMode)
        {
            ExitDivideMode();
            SetStatusTip("Divide mode OFF. / Đã tắt chế độ Divide.");
            RefreshStatusSuggestion();
            return;
        }

        if (originalImage == null)
        {
            SetStatusTip("Open a scanned PDF first. / Hãy mở PDF sách scan trước.");
            return;
        }

        if (!_isPdf)
        {
            SetStatusTip("Divide works on a PDF of scanned book pages. / Divide dùng cho PDF sách scan.");
            return;
        }

        // Ctrl+Shift counts if it was captured on menu open or mouse-down, or if it is held now.
        // This covers both clicking the item and the shortcut path.
        bool skipA5Save = _divideSkipA5SaveOnToggle ||
            ((Control.ModifierKeys & Keys.Control) != 0 &&
             (Control.ModifierKeys & Keys.Shift) != 0);
        // The flag is cleared at once, so it affects only this toggle.
        _divideSkipA5SaveOnToggle = false;

        if (!skipA5Save)
        {
            try
            {
                // The current page is flushed first so that the A5 copy includes its unsaved
                // edits. A flush error does not stop the save.
                FlushCurrentPageToWorkingFile();
            }
            catch
            {
            }

            string baseName = Path.GetFileName(_pdfSourcePath ?? "");
            string a5Name;
            // Name examples: "book.pdf" becomes "A5-book.pdf", "A5-book.pdf" stays as it is, and
            // no source path gives "A5-Untitled.pdf".
            if (string.IsNullOrEmpty(baseName))
            {
                a5Name = "A5-Untitled.pdf";
            }
            else if (baseName.StartsWith("A5-", StringComparison.OrdinalIgnoreCase))
            {
                a5Name = baseName;
            }
            else
            {
                a5Name = "A5-" + baseName;
            }

            // If the save does not complete, the mode stays off and nothing else changes.
            if (!SaveDocumentAs(a5Name, false))
            {
                return;
            }
        }

        // The mode flag is set before the refresh calls below, since they read it to enable the
        // slot items and build the status text.
        _divideMode = true;
        HideDivideOverlays();
        LoadDivideRectsFromRegistry();
        SaveDivideRectsToRegistry();
        UpdateDivideMenuText();
        RefreshMenuEnabledState();
        RefreshStatusSuggestion();
        pbMain.Invalidate();
        SetStatusTip(skipA5Save
            ? "Divide mode ON (working on current file). Ctrl+Shift+1…4 to place crop rects. / Đã bật Divide (đang làm trên file hiện tại). Ctrl+Shift+1…4 để đặt khung cắt."
            : "Divide mode ON (saved as A5 copy). Ctrl+Shift+1…4 to place crop rects. / Đã bật Divide (đã lưu bản A5). Ctrl+Shift+1…4 để đặt khung cắt.");
    }

    /// <summary>
    /// Clears every drawing, dragging, resizing and moving state and hides the overlays. The stored
    /// rectangles in _divideRects are kept.
    /// </summary>
    private void HideDivideOverlays()
    {
        _divideOverlaysVisible = false;
        _divideActiveSlot = -1;
        _divideDrawSlot = -1;
        _divideDrawDragging = false;
        _divideResizeHandle = -1;
        _divideMoving = false;
        if (pbMain != null)
        {
            UpdatePbMainZoomCursor();
            pbMain.Invalidate();
        }
        UpdateDivideRotateButtons();
    }

    /// <summary>
    /// The mode flag is cleared before the menu refresh, so the Divide slot and apply items come
    /// out disabled.
    /// </summary>
    private void ExitDivideMode()
    {
        _divideMode = false;
        HideDivideOverlays();
        UpdateDivideMenuText();
        RefreshMenuEnabledState();
    }

    private void UpdateDivideMenuText()
    {
        if (miToolsDivideToggle != null)
        {
            miToolsDivideToggle.Text = _divideMode
                ? "Turn Divide mode &OFF"
                : "Turn Divide mode &ON";
        }
    }

    /// <summary>
    /// Picks the pair holding slot slot1 (1 to 4) and arms the crosshair to draw that slot.
    /// Overlays are shown only if the pair already has a rectangle.
    /// </summary>
    private void DrawOrApplyDivideRect(int slot1)
    {
        if (!_divideMode || originalImage == null)
        {
            return;
        }

        // This converts to the 0-based slot. For example, 3 becomes slot 2, which gives pairStart
        // 2 below.
        int slot = slot1 - 1;
        if (slot < 0 || slot > 3)
        {
            return;
        }

        _dividePairStart = (slot < 2) ? 0 : 2;
        // Slots are reloaded from the registry, so the values stored there are the ones shown.
        LoadDivideRectsFromRegistry();
        bool hadPair = _divideRects[_dividePairStart].HasValue || _divideRects[_dividePairStart + 1].HasValue;

        _divideOverlaysVisible = hadPair;
        _divideDrawSlot = slot;
        _divideActiveSlot = slot;
        // If the chosen slot is empty but its sibling is not, the sibling becomes active so the
        // arrow keys have something to move. For example, slot1 4 gives slot 3, whose sibling is
        // slot 2.
        if (!_divideRects[slot].HasValue)
        {
            int sibling = _dividePairStart + ((slot == _dividePairStart) ? 1 : 0);
            if (_divideRects[sibling].HasValue)
            {
                _divideActiveSlot = sibling;
            }
        }
        pbMain.Cursor = Cursors.Cross;
        RefreshMenuEnabledState();
        RefreshStatusSuggestion();
        pbMain.Invalidate();

        // a and b are the 1-based labels of the pair, so pairStart 2 gives "3 and 4".
        int a = _dividePairStart + 1;
        int b = _dividePairStart + 2;
        bool has1 = _divideRects[_dividePairStart].HasValue;
        bool has2 = _divideRects[_dividePairStart + 1].HasValue;
        if (has1 && has2)
        {
            SetStatusTip("Crop rectangles " + a + " and " + b +
                " shown. Arrows move the selected rect; Tab switches. Ctrl+Shift+D divides. / Khung cắt " + a + " và " + b +
                " đã hiện. Phím mũi tên dời khung đang chọn; Tab đổi khung. Ctrl+Shift+D để tách.");
        }
        else if (has1 || has2)
        {
            SetStatusTip("Crosshair: drag (left or right) to draw crop rectangle " + slot1 +
                ". / Chữ thập: kéo (trái hoặc phải) để vẽ khung cắt " + slot1 + ".");
        }
        else
        {
            SetStatusTip("Crosshair: drag (left or right) to draw crop rectangle " + slot1 +
                ". / Chữ thập: kéo (trái hoặc phải) để vẽ khung cắt " + slot1 + ".");
        }
    }

    /// <summary>
    /// When the page changes in Divide mode, the overlays and any drag in progress are dropped, and
    /// the menus and status are refreshed. Outside Divide mode it does nothing.
    /// </summary>
    private void OnDividePageChanged()
    {
        if (!_divideMode)
        {
            return;
        }

        HideDivideOverlays();
        RefreshMenuEnabledState();
        RefreshStatusSuggestion();
    }

    /// <summary>
    /// True only in Divide mode with overlays visible, a page loaded, and both slots of the current
    /// pair filled.
    /// </summary>
    private bool CanDivideCurrentPage()
    {
        if (!_divideMode || !_divideOverlaysVisible || originalImage == null)
        {
            return false;
        }

        int s = _dividePairStart;
        // pairStart is checked to be between 0 and 2, so s + 1 stays inside the four slots.
        if (s < 0 || s > 2)
        {
            return false;
        }

        return _divideRects[s].HasValue && _divideRects[s + 1].HasValue;
    }

    private bool DivideSlotHasValue(int slot)
    {
        return slot >= 0 && slot < 4 && _divideRects[slot].HasValue;
    }

    /// <summary>
    /// The checks go from most to least complete: both rectangles ready, one rectangle shown, a
    /// slot armed for drawing, then the general hint.
    /// </summary>
    private string GetDivideModeStatusSuggestion()
    {
        if (CanDivideCurrentPage())
        {
            return "Both crop rectangles are ready. Arrows move the selected rect (Ctrl+arrows: 2×). Tab switches between the two. Ctrl+Shift+D divides. / Đã có 2 khung cắt. Phím mũi tên dời khung đang chọn (Ctrl+mũi tên: nhanh gấp 2). Tab chuyển giữa 2 khung. Ctrl+Shift+D để tách.";
        }

        if (_divideOverlaysVisible &&
            (DivideSlotHasValue(_dividePairStart) || DivideSlotHasValue(_dividePairStart + 1)))
        {
            return "Arrows move the selected rect (Ctrl+arrows: 2×). Tab switches between the two. Drag to draw/adjust. / Phím mũi tên dời khung đang chọn (Ctrl+mũi tên: nhanh gấp 2). Tab chuyển giữa 2 khung. Kéo để vẽ/chỉnh khung.";
        }

        if (_divideDrawSlot >= 0)
        {
            return "Crosshair: drag (left or right) to draw crop rectangle " + (_divideDrawSlot + 1) +
                " (Ctrl+Shift+" + (_divideDrawSlot + 1) + "). Then arrows move, Tab switches. / Chữ thập: kéo (trái hoặc phải) để vẽ khung " + (_divideDrawSlot + 1) +
                " (Ctrl+Shift+" + (_divideDrawSlot + 1) + "). Sau đó mũi tên dời khung, Tab đổi khung.";
        }

        return "Divide mode ON: Ctrl+Shift+1…4 to place crop rects (Ctrl+Shift+click Turn ON = current file). / Đã bật Divide: Ctrl+Shift+1…4 đặt khung cắt (Ctrl+Shift+bấm Bật = file hiện tại).";
    }

    /// <summary>
    /// Handles Divide keys only while overlays are visible. It returns false for any other key, so
    /// that key is handled as usual.
    /// </summary>
    private bool TryHandleDivideKeyboard(Keys keyData)
    {
        if (!_divideMode || !_divideOverlaysVisible)
        {
            return false;
        }

        // Tab counts only with no modifiers. Shift+Tab does not equal Keys.Tab and falls through
        // to the modifier check, which returns false.
        if (keyData == Keys.Tab)
        {
            return ToggleDivideActiveRect();
        }

        int magnitude = 1;
        Keys keyCode = keyData & Keys.KeyCode;
        Keys mods = keyData & Keys.Modifiers;
        // Ctrl alone doubles the step. Any other modifier set, such as Shift, Alt or Ctrl+Shift,
        // is not handled. For example, Ctrl+Left gives dx -2, and plain Up gives dy -1.
        if (mods == Keys.Control)
        {
            magnitude = 2;
        }
        else if (mods != Keys.None)
        {
            return false;
        }

        int dx = 0;
        int dy = 0;
        if (keyCode == Keys.Left)
        {
            dx = -magnitude;
        }
        else if (keyCode == Keys.Right)
        {
            dx = magnitude;
        }
        else if (keyCode == Keys.Up)
        {
            dy = -magnitude;
        }
        else if (keyCode == Keys.Down)
        {
            dy = magnitude;
        }
        else
        {
            return false;
        }

        return NudgeDivideActiveRect(dx, dy);
    }

    /// <summary>
    /// Switches to the other slot of the pair only if that slot has a rectangle. Otherwise it
    /// settles on whichever slot is filled. For example, if only slot 0 is filled, slot 0 stays
    /// active. It returns false when neither is filled.
    /// </summary>
    private bool ToggleDivideActiveRect()
    {
        int s = _dividePairStart;
        int s2 = s + 1;
        bool has1 = DivideSlotHasValue(s);
        bool has2 = DivideSlotHasValue(s2);
        if (!has1 && !has2)
        {
            return false;
        }

        if (_divideActiveSlot == s && has2)
        {
            _divideActiveSlot = s2;
        }
        else if (_divideActiveSlot == s2 && has1)
        {
            _divideActiveSlot = s;
        }
        else
        {
            _divideActiveSlot = has1 ? s : s2;
        }

        // The draw slot follows the active slot, so a new drag redraws the rectangle just
        // selected.
        _divideDrawSlot = _divideActiveSlot;
        pbMain.Invalidate();
        RefreshStatusSuggestion();
        SetStatusTip("Selected crop rectangle " + (_divideActiveSlot + 1) +
            ". Arrows move it; Tab switches. / Đã chọn khung " + (_divideActiveSlot + 1) +
            ". Phím mũi tên dời khung; Tab đổi khung.");
        return true;
    }

    /// <summary>
    /// Moves the active rectangle by (dx, dy). It returns false when the active slot is empty or
    /// out of range, so the key is not consumed.
    /// </summary>
    private bool NudgeDivideActiveRect(int dx, int dy)
    {
        if (!DivideSlotHasValue(_divideActiveSlot))
        {
            return false;
        }

        DivideCropRect r = _divideRects[_divideActiveSlot];
        r.X += dx;
        r.Y += dy;
        // Any nudge resets the rectangle's angle to 0.
        r.Angle = 0f;
        // The moved rectangle is clamped to the image before it is stored, so arrows cannot push
        // it off the page.
        ClampDivideRectToImage(ref r);
        _divideRects[_divideActiveSlot] = r;
        // Slots are saved after every step, so each arrow press writes to the registry.
        SaveDivideRectsToRegistry();
        pbMain.Invalidate();
        return true;
    }
}
}
