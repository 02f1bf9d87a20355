/*
 * Keeps three most-recent-first lists in numbered slots through vxFormUtil: width/height pairs,
 * top/left pairs, and the last committed geometry of each inserted image file. Every save follows
 * the same cycle: load the list, remove the matching entry, put the new one first, trim to the
 * list's maximum, then rewrite every slot. Slots past the end are written as empty strings so the
 * next load drops them. The file also wires status-bar tips for the edit toolbar, the main menu
 * and the context menus. Entering a control shows its tip and sets _statusShowingMenuTip. Leaving
 * clears that flag before calling RefreshStatusSuggestion, because RefreshStatusSuggestion does
 * nothing while the flag is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;
using PdfiumViewer;

namespace drasaTro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Non-positive sizes are never stored. Example: if the saved list is [(800,600),(640,480)]
        /// and (640,480) is saved, the old copy is removed and the pair goes to the front, giving
        /// [(640,480),(800,600)]. Slot 0 therefore always holds the most recent pair.
        /// </summary>
        private void SaveWhCombo(int w, int h)
        {
            if (w <= 0 || h <= 0)
            {
                return;
            }
            var list = LoadSavedWhCombos();
            // Removing the pair first keeps each width/height pair in the list only once, however
            // often it is saved.
            list.RemoveAll(t => t.Item1 == w && t.Item2 == h);
            list.Insert(0, Tuple.Create(w, h));
            // After the insert the list can be one entry over SAVED_WH_MAX. The oldest entries at
            // the tail are dropped.
            if (list.Count > SAVED_WH_MAX)
            {
                list.RemoveRange(SAVED_WH_MAX, list.Count - SAVED_WH_MAX);
            }
            // All SAVED_WH_MAX slots are rewritten, not just the used ones. A slot past the end of
            // the list gets an empty string, so an entry left there by an earlier save is not read
            // back.
            for (int i = 0; i < SAVED_WH_MAX; i++)
            {
                if (i < list.Count)
                {
                    vxFormUtil.WriteOneItemToRegistry(REG_SAVED_WH_PREFIX + i.ToString(), string.Format("{0},{1}", list[i].Item1, list[i].Item2));
                }
                else
                {
                    vxFormUtil.WriteOneItemToRegistry(REG_SAVED_WH_PREFIX + i.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Reads slots 0 to SAVED_TL_MAX-1 in order, so the result is most recent first. Blank
        /// slots are skipped, and so are entries that do not give two non-negative integers. A
        /// value may use a comma, 'x', 'X' or '|' between the numbers, so "10,20", "10x20" and
        /// "10|20" all give (10,20). Zero is allowed here, unlike for sizes.
        /// </summary>
        private List<Tuple<int, int>> LoadSavedTlCombos()
        {
            var list = new List<Tuple<int, int>>();
            for (int i = 0; i < SAVED_TL_MAX; i++)
            {
                string s = vxFormUtil.ReadOneItemFromRegistry(REG_SAVED_TL_PREFIX + i.ToString(), null);
                if (string.IsNullOrWhiteSpace(s))
                {
                    continue;
                }
                var parts = s.Split(new char[] { ',', 'x', 'X', '|' }, StringSplitOptions.RemoveEmptyEntries);
                int a, b;
                // Only the first two parts are used, so "5,6,7" is read as (5,6). A negative value
                // or non-numeric text drops the whole entry.
                if (parts.Length >= 2 && int.TryParse(parts[0].Trim(), out a) && int.TryParse(parts[1].Trim(), out b) && a >= 0 && b >= 0)
                {
                    list.Add(Tuple.Create(a, b));
                }
            }
            return list;
        }

        /// <summary>
        /// Keeps the same most-recent-first cycle as SaveWhCombo. It rejects only negative values,
        /// which matches the load rule that accepts (0,0) as a top-left corner.
        /// </summary>
        private void SaveTlCombo(int top, int left)
        {
            if (top < 0 || left < 0)
            {
                return;
            }
            var list = LoadSavedTlCombos();
            list.RemoveAll(t => t.Item1 == top && t.Item2 == left);
            list.Insert(0, Tuple.Create(top, left));
            if (list.Count > SAVED_TL_MAX)
            {
                list.RemoveRange(SAVED_TL_MAX, list.Count - SAVED_TL_MAX);
            }
            // The empty strings written past the end of the list are skipped by LoadSavedTlCombos
            // as blank slots.
            for (int i = 0; i < SAVED_TL_MAX; i++)
            {
                if (i < list.Count)
                {
                    vxFormUtil.WriteOneItemToRegistry(REG_SAVED_TL_PREFIX + i.ToString(), string.Format("{0},{1}", list[i].Item1, list[i].Item2));
                }
                else
                {
                    vxFormUtil.WriteOneItemToRegistry(REG_SAVED_TL_PREFIX + i.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Accepts the same separators as the combo loaders but needs both values above zero.
        /// "1240x1754" returns true with 1240 and 1754, while "1240,0" and "abc" return false. On
        /// false, w can still hold a parsed first number, so callers should test the return value
        /// and not the outputs.
        /// </summary>
        private static bool TryParseWh(string v, out int w, out int h)
        {
            w = h = 0;
            if (string.IsNullOrWhiteSpace(v))
            {
                return false;
            }
            var parts = v.Split(new char[] { ',', 'x', 'X', '|' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length >= 2 && int.TryParse(parts[0].Trim(), out w) && int.TryParse(parts[1].Trim(), out h) && w > 0 && h > 0;
        }

        /// <summary>
        /// Each inserted-image slot uses five keys: the prefix, the one-based slot number, then
        /// "FullPath", "T", "L", "W" or "H". Slot 2, for example, uses prefix+"2FullPath" and
        /// prefix+"2T". Load and persist both build keys through these helpers, so the suffixes
        /// must stay in step.
        /// </summary>
        private static string InsertedImageFullPathKey(int oneBasedIndex)
        {
            return REG_INSERTED_IMAGE_PREFIX + oneBasedIndex.ToString() + "FullPath";
        }

        private static string InsertedImageTKey(int oneBasedIndex)
        {
            return REG_INSERTED_IMAGE_PREFIX + oneBasedIndex.ToString() + "T";
        }

        private static string InsertedImageLKey(int oneBasedIndex)
        {
            return REG_INSERTED_IMAGE_PREFIX + oneBasedIndex.ToString() + "L";
        }

        private static string InsertedImageWKey(int oneBasedIndex)
        {
            return REG_INSERTED_IMAGE_PREFIX + oneBasedIndex.ToString() + "W";
        }

        private static string InsertedImageHKey(int oneBasedIndex)
        {
            return REG_INSERTED_IMAGE_PREFIX + oneBasedIndex.ToString() + "H";
        }

        /// <summary>
        /// Environment.SpecialFolder.Personal maps to the user's Documents folder. The method
        /// returns "" rather than null when the path is empty or the folder is missing, so callers
        /// can test it with IsNullOrEmpty.
        /// </summary>
        private static string GetUserDocumentsFolder()
        {
            string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (!string.IsNullOrEmpty(docs) && Directory.Exists(docs))
            {
                return docs;
            }
            return "";
        }

        /// <summary>
        /// LoadInsertFileSizes returns entries most recent first. The first entry whose directory
        /// still exists is therefore the folder of the most recently inserted file that is still on
        /// disk. It returns "" when no entry qualifies.
        /// </summary>
        private string GetMostRecentInsertedImageFolder()
        {
            var list = LoadInsertFileSizes();
            foreach (var e in list)
            {
                if (string.IsNullOrEmpty(e.FullPath))
                {
                    continue;
                }
                string dir = Path.GetDirectoryName(e.FullPath);
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                {
                    return dir;
                }
            }
            return "";
        }

        /// <summary>
        /// A slot counts only when its path is non-blank. Blank slots are skipped and do not end
        /// the scan, so the result is compacted while keeping slot order.
        /// </summary>
        private List<InsertFileSizeEntry> LoadInsertFileSizes()
        {
            var list = new List<InsertFileSizeEntry>();
            // INSERT_FILE_MAX here must match the limit in PersistInsertFileSizes and SaveInsertFileSize. If
            // they differ, entries are either not read back or not cleared.
            for (int i = 1; i <= INSERT_FILE_MAX; i++)
            {
                string fullPath = vxFormUtil.ReadOneItemFromRegistry(InsertedImageFullPathKey(i), null);
                if (string.IsNullOrWhiteSpace(fullPath))
                {
                    continue;
                }
                int top, left, w, h;
                // TryParse leaves 0 for a missing or non-numeric value. A blank top or left
                // therefore reads as 0, and a blank W or H reads as 0, which TryFindInsertFileSize
                // treats as having no usable size.
                Int32.TryParse(vxFormUtil.ReadOneItemFromRegistry(InsertedImageTKey(i), null) ?? "", out top);
                Int32.TryParse(vxFormUtil.ReadOneItemFromRegistry(InsertedImageLKey(i), null) ?? "", out left);
                Int32.TryParse(vxFormUtil.ReadOneItemFromRegistry(InsertedImageWKey(i), null) ?? "", out w);
                Int32.TryParse(vxFormUtil.ReadOneItemFromRegistry(InsertedImageHKey(i), null) ?? "", out h);
                list.Add(new InsertFileSizeEntry { FullPath = fullPath, Top = top, Left = left, W = w, H = h });
            }
            return list;
        }

        /// <summary>
        /// Writes the list in order starting at slot 1, so list[0] is the most recent entry.
        /// Negative top/left values and non-positive W/H values are written as empty strings, which
        /// LoadInsertFileSizes reads back as 0.
        /// </summary>
        private void PersistInsertFileSizes(List<InsertFileSizeEntry> list)
        {
            for (int k = 0; k < INSERT_FILE_MAX; k++)
            {
                int oneBase = k + 1;
                if (k < list.Count)
                {
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageFullPathKey(oneBase), list[k].FullPath ?? "");
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageTKey(oneBase), list[k].Top < 0 ? "" : list[k].Top.ToString());
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageLKey(oneBase), list[k].Left < 0 ? "" : list[k].Left.ToString());
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageWKey(oneBase), list[k].W <= 0 ? "" : list[k].W.ToString());
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageHKey(oneBase), list[k].H <= 0 ? "" : list[k].H.ToString());
                }
                else
                {
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageFullPathKey(oneBase), "");
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageTKey(oneBase), "");
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageLKey(oneBase), "");
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageWKey(oneBase), "");
                    vxFormUtil.WriteOneItemToRegistry(InsertedImageHKey(oneBase), "");
                }
            }
        }

        /// <summary>
        /// The entry is ignored when the path is blank or the size is not positive. Otherwise it
        /// becomes slot 1 and any older entry for the same path is replaced.
        /// </summary>
        private void SaveInsertFileSize(string fullPath, int top, int left, int w, int h)
        {
            if (string.IsNullOrWhiteSpace(fullPath) || w <= 0 || h <= 0)
            {
                return;
            }
            var list = LoadInsertFileSizes();
            // Paths are compared case-insensitively, so "C:\Img\A.png" and "c:\img\a.png" count as
            // one entry and are not stored twice.
            list.RemoveAll(e => string.Equals(e.FullPath, fullPath, StringComparison.OrdinalIgnoreCase));
            // Top and left are clamped to zero or more. Example: top -12, left 30, 400x300 is
            // stored as 0, 30, 400x300.
            list.Insert(0, new InsertFileSizeEntry { FullPath = fullPath, Top = Math.Max(0, top), Left = Math.Max(0, left), W = w, H = h });
            // Trimming to INSERT_FILE_MAX drops the oldest entries from the tail before every slot
            // is rewritten.
            if (list.Count > INSERT_FILE_MAX)
            {
                list.RemoveRange(INSERT_FILE_MAX, list.Count - INSERT_FILE_MAX);
            }
            PersistInsertFileSizes(list);
        }

        /// <summary>
        /// Slot 1..3 of the insert button's right-click menu. The key is the prefix plus the slot,
        /// the same key that menu reads.
        /// </summary>
        private void SaveInsertQuickFolder(int slot, string folder)
        {
            // The folder string is written as given, with no check that it exists and no check on
            // the slot range.
            vxFormUtil.WriteOneItemToRegistry(REG_INSERT_FOLDER_PREFIX + slot.ToString(), folder);
        }

        /// <summary>
        /// Finds the first entry in slot order whose path matches case-insensitively and whose
        /// stored size is positive. All four outputs are 0 when it returns false.
        /// </summary>
        private bool TryFindInsertFileSize(string fullPath, out int top, out int left, out int w, out int h)
        {
            top = left = w = h = 0;
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return false;
            }
            var list = LoadInsertFileSizes();
            foreach (var e in list)
            {
                if (string.Equals(e.FullPath, fullPath, StringComparison.OrdinalIgnoreCase) && e.W > 0 && e.H > 0)
                {
                    top = e.Top;
                    left = e.Left;
                    w = e.W;
                    h = e.H;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A file inserted before starts at the size it was last committed with. Otherwise the
        /// native size is used, scaled down with its aspect kept when it is larger than the page,
        /// so all handles stay on the page. Example: 3000x1500 on a 1240x1754 page gives 1240x620.
        /// </summary>
        private Size ResolveInsertStartSize(string sourcePath, int nativeWidth, int nativeHeight)
        {
            int top, left, w, h;
            // Only the stored width and height are used here. The stored top and left are read but
            // ignored.
            if (TryFindInsertFileSize(sourcePath, out top, out left, out w, out h))
            {
                return new Size(w, h);
            }
            // The scale is the smaller of 1.0, page width divided by native width, and page height
            // divided by native height, so an image is only ever shrunk and never enlarged.
            // Example: a 600x400 image on a 1240x1754 page keeps scale 1.0 and stays 600x400.
            double scale = Math.Min(1.0, Math.Min((double)originalImage.Width / nativeWidth, (double)originalImage.Height / nativeHeight));
            // Never below the 8x8 minimum of NormalizeMainInsertRect.
            return new Size(Math.Max(8, (int)Math.Round(nativeWidth * scale)), Math.Max(8, (int)Math.Round(nativeHeight * scale)));
        }

        /// <summary>
        /// Gives each toolbar control one bilingual string, used both as its hover tooltip and as
        /// the status-bar text while the mouse is over it. The local function attaches new handlers
        /// on every call, so this method should run only once per control set.
        /// </summary>
        private void WireEditToolbarStatusTips()
        {
            void wire(Control c, string enVn)
            {
                if (c == null)
                {
                    return;
                }
                if (toolTip1 != null)
                {
                    toolTip1.SetToolTip(c, enVn);
                }
                c.MouseEnter += (s, ev) =>
                {
                    _statusShowingMenuTip = true;
                    if (tssMenuOrSuggestion != null)
                    {
                        tssMenuOrSuggestion.Text = enVn;
                    }
                };
                // While an eyedropper tool is active, leaving a control clears the flag but
                // returns without refreshing. The control's tip stays in the status bar until
                // something else updates it.
                c.MouseLeave += (s, ev) =>
                {
                    _statusShowingMenuTip = false;
                    if (_mainEditTool == MainEditTool.EyedropBg || _mainEditTool == MainEditTool.EyedropBrush || _mainEditTool == MainEditTool.EyedropFont)
                    {
                        return;
                    }
                    RefreshStatusSuggestion();
                };
            }

            // The tooltip delays are in milliseconds: a tip appears after 0.4 s, stays for 12 s,
            // and appears 0.2 s after moving to the next control. ShowAlways shows tips even when
            // the form is not the active window.
            if (toolTip1 != null)
            {
                toolTip1.AutoPopDelay = 12000;
                toolTip1.InitialDelay = 400;
                toolTip1.ReshowDelay = 200;
                toolTip1.ShowAlways = true;
            }

            wire(btnMainZoomFit, "Toggle Zoom Fit / Zoom Actual (100%). To edit page content, 100% zoom is required. / Chuyển Zoom Fit / Zoom thực (100%). Để sửa nội dung trang, cần zoom 100%.");
            wire(btnMainEraseTool, "Eraser: erase a rectangle using background color. / Tẩy: xóa hình chữ nhật bằng màu nền.");
            wire(panelMainBgColor, "Background color: click to choose from palette. / Màu nền: bấm để chọn từ bảng màu.");
            wire(btnMainEyedropBg, "Pick background color from a pixel on the page. / Chọn màu nền từ một điểm ảnh trên trang.");
            wire(btnMainBrushTool, "Color brush: drag to paint a thick freeform line. Esc: exits brush mode. / Bút tô màu: kéo để vẽ tự do các nét khá lớn. Esc: thoát chế độ bút tô màu.");
            wire(panelMainBrushColor, "Brush color: click to choose from palette. / Màu cọ: bấm để chọn từ bảng màu.");
            wire(btnMainEyedropBrush, "Pick brush color from a pixel on the page. / Chọn màu cho bút tô màu từ một điểm ảnh trên trang.");
            wire(btnMainTextTool, "Text tool: drag a box to type (like Paint). Click outside accepts. Right-click or Esc cancels. / Công cụ chữ: kéo khung để gõ (như Paint). Bấm ra ngoài để chấp nhận. Chuột phải hoặc Esc để hủy.");
            wire(panelMainFontColor, "Text color: click to choose from palette. / Màu chữ: bấm để chọn từ bảng màu.");
            wire(btnMainEyedropFont, "Pick text color from a pixel on the page. / Chọn màu chữ từ một điểm ảnh trên trang.");
            if (cmbMainFontFamily != null)
            {
                wire(cmbMainFontFamily, "Font family for the text tool. / Phông chữ cho công cụ nhập văn bản.");
            }
            if (nudMainFontSize != null)
            {
                wire(nudMainFontSize, "Font size for the text tool. / Cỡ chữ cho công cụ nhập văn bản.");
            }
            wire(btnMainBold, "Bold text. / Chữ đậm.");
            wire(btnMainItalic, "Italic text. / Chữ nghiêng.");
            wire(btnMainUnderline, "Underline text. / Chữ gạch dưới.");
            wire(btnMainInsertImage, "Select an image and insert into page. Right-click: browse or select 3 frequently used folders. / Chọn một ảnh và chèn vào trang. Chuột phải: duyệt hoặc chọn 3 thư mục thường dùng.");
            wire(btnMakeTransparent, "Make the selected inserted or pasted image transparent (*). / Làm trong suốt ảnh đang chèn hoặc dán (*).");
        }

        /// <summary>
        /// Walks the menu tree recursively, including nested drop-downs. It skips separators and
        /// any item that is not a ToolStripMenuItem. The tip is looked up on each hover, so tips
        /// that depend on state, such as Divide mode, stay current.
        /// </summary>
        private void WireMenuStatusTips(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripMenuItem mi)
                {
                    mi.MouseEnter += MenuItem_MouseEnter;
                    mi.MouseLeave += MenuItem_MouseLeave;
                    if (mi.HasDropDownItems)
                    {
                        WireMenuStatusTips(mi.DropDownItems);
                    }
                }
            }
        }

        /// <summary>
        /// When GetMenuTip has nothing for this item, the item's text is shown with '&amp;'
        /// removed, since WinForms uses it to mark the mnemonic letter; "&amp;Open" becomes "Open".
        /// </summary>
        private void MenuItem_MouseEnter(object sender, EventArgs e)
        {
            var mi = sender as ToolStripMenuItem;
            if (mi == null)
            {
                return;
            }
            string tip = GetMenuTip(mi);
            if (string.IsNullOrEmpty(tip))
            {
                tip = mi.Text.Replace("&", "");
            }
            _statusShowingMenuTip = true;
            tssMenuOrSuggestion.Text = tip;
        }

        /// <summary>
        /// The flag is cleared first so RefreshStatusSuggestion does not return early and can
        /// restore the default suggestion.
        /// </summary>
        private void MenuItem_MouseLeave(object sender, EventArgs e)
        {
            _statusShowingMenuTip = false;
            RefreshStatusSuggestion();
        }

        /// <summary>
        /// Clears the menu-tip flag, so the next RefreshStatusSuggestion may replace this text. A
        /// null argument shows as an empty status.
        /// </summary>
        private void SetStatusTip(string text)
        {
            _statusShowingMenuTip = false;
            if (tssMenuOrSuggestion != null)
            {
                tssMenuOrSuggestion.Text = text ?? "";
            }
        }

        /// <summary>
        /// Only runs while no menu or control tip is showing. The active tool is checked first: the
        /// three eyedroppers, then Text (which changes wording once a text box is active), then
        /// Brush. With no such tool, the order is a selection, then Divide mode, then unsaved
        /// changes, then no image, then the general tip. Example: a changed document with a
        /// selection shows the selection message, not the Save reminder.
        /// </summary>
        private void RefreshStatusSuggestion()
        {
            if (_statusShowingMenuTip)
            {
                return;
            }
            if (tssMenuOrSuggestion == null)
            {
                return;
            }
            if (_mainEditTool == MainEditTool.EyedropBg)
            {
                tssMenuOrSuggestion.Text = "Color picker: click a pixel on the page to set background color. Esc to cancel. / Chọn màu: bấm một điểm ảnh trên trang để lấy màu nền. Esc để hủy.";
            }
            else if (_mainEditTool == MainEditTool.EyedropBrush)
            {
                tssMenuOrSuggestion.Text = "Color picker: click a pixel on the page to set brush/redact color. Esc to cancel. / Chọn màu: bấm một điểm ảnh trên trang để lấy màu cọ/che. Esc để hủy.";
            }
            else if (_mainEditTool == MainEditTool.EyedropFont)
            {
                tssMenuOrSuggestion.Text = "Color picker: click a pixel on the page to set text color. Esc to cancel. / Chọn màu: bấm một điểm ảnh trên trang để lấy màu chữ. Esc để hủy.";
            }
            else if (_mainEditTool == MainEditTool.Text)
            {
                tssMenuOrSuggestion.Text = _mainTextActive
                    ? "Type in the box. Drag to move, handles to resize. Click outside to accept. Right-click or Esc to cancel. / Gõ trong khung. Kéo để dời, chấm góc để đổi cỡ. Bấm ra ngoài để chấp nhận. Chuột phải hoặc Esc để hủy."
                    : "Text tool: drag a box to type. Click outside accepts. Right-click or Esc cancels. / Công cụ chữ: kéo một khung để gõ. Bấm ra ngoài để chấp nhận. Chuột phải hoặc Esc để hủy.";
            }
            else if (_mainEditTool == MainEditTool.Brush)
            {
                tssMenuOrSuggestion.Text = GetBrushModeStatusTip();
            }
            else
            {
                // Any non-empty selRect wins over the Divide and dirty messages, so the Save
                // reminder appears only after the selection is cleared.
                if (selRect != Rectangle.Empty)
                {
                    tssMenuOrSuggestion.Text = "Selection ready: right-click → Copy to clipboard / Crop / … Esc cancels. / Đã chọn khung: chuột phải → Sao chép clipboard / Cắt / … Esc hủy.";
                }
                else if (_divideMode)
                {
                    tssMenuOrSuggestion.Text = GetDivideModeStatusSuggestion();
                }
                else if (_documentDirty)
                {
                    tssMenuOrSuggestion.Text = "This file is changed, remember to Save / File này đã được sửa đổi, hãy nhớ bấm Save.";
                }
                else if (originalImage == null)
                {
                    tssMenuOrSuggestion.Text = "Open a scanned PDF or image to begin. / Mở PDF hoặc ảnh scan để bắt đầu.";
                }
                else
                {
                    tssMenuOrSuggestion.Text = "Tip: right click the mouse then drag to select a rectangle, then right click it for menu of operations... / Mẹo: Kích chuột phải và kéo để chọn một hình chữ nhật, rồi bấm chuột phải để hiển thị menu các thao tác...";
                }
            }
        }

        /// <summary>
        /// Looks tips up by the item's Name, not its Text, so renaming an item in the designer
        /// loses its tip. It returns null for names it does not know, which lets each caller choose
        /// its own fallback.
        /// </summary>
        private string GetMenuTip(ToolStripMenuItem mi)
        {
            string name = mi.Name ?? "";
            switch (name)
            {
                case "miFileNew":
                    return "New blank A4 page (unsaved). / Tạo trang A4 trắng (chưa lưu).";
                case "miFileOpen":
                    return "Open a PDF or image. / Mở PDF hoặc ảnh.";
                case "miFileRecentFiles":
                    return "Reopen a recent file at its last selected page. / Mở lại file gần đây ở trang đã chọn lần trước.";
                case "miFileSave":
                    return "Save working changes to the original image/PDF. / Lưu thay đổi vào file ảnh/PDF gốc.";
                case "miFileSaveAs":
                    return "Save a copy under a new name / path. / Lưu bản sao với tên/đường dẫn mới.";
                case "miFileConvertGrayscale":
                    return "Convert all pages of the open file to grayscale (working copy until Save). / Chuyển toàn bộ trang của file đang mở sang xám (bản làm việc đến khi Save).";
                case "miFileLocateCurrent":
                    // This tip is built when it is looked up, not stored as a fixed string.
                    return FormatLocateStatusTip();
                case "miFileOpenTempFolder":
                    return "Open the temp folder of page images for the open PDF. / Mở thư mục ảnh trang tạm của PDF đang mở.";
                case "miFileClose":
                    return "Close the current document (prompt to Save if dirty). / Đóng tài liệu hiện tại (hỏi Save nếu chưa lưu).";
                case "miFileMergePdfs":
                    return "Close the current document, then merge up to 7 PDF files into one (file-level). / Đóng tài liệu hiện tại, rồi nối tối đa 7 file PDF thành một.";
                case "miFileAppend":
                    return "Append pages at the end of the document. / Nối trang vào cuối tài liệu.";
                case "miFileAppendPdf":
                    return "Append all pages from another PDF at the end. / Nối toàn bộ trang từ PDF khác vào cuối.";
                case "miFileAppendImages":
                    return "Append selected images (multi-select, keep order) as pages at the end. / Nối ảnh đã chọn (chọn nhiều, giữ thứ tự) thành trang ở cuối.";
                case "miFileAppendBlank":
                    return "Append a blank white page at the end and select it. / Nối một trang trắng vào cuối và chọn trang đó.";
                case "miFileProperties":
                    return "View document properties. / Xem thuộc tính tài liệu.";
                case "miFileSecurity":
                    return "Password / security (coming soon). / Mật khẩu / bảo mật (sắp có).";
                case "miFileExit":
                    return "Exit the application. / Thoát chương trình.";
                case "miEditUndo":
                    return "Undo last edit or page operation (up to 7 levels). / Hoàn tác sửa trang hoặc thao tác trang (tối đa 7 mức).";
                case "miEditRedo":
                    return "Redo last undone edit or page operation. / Làm lại thao tác đã hoàn tác.";
                case "miEditSelectAll":
                    return "Select all pages in the thumbnail list. / Chọn tất cả trang trong danh sách ảnh nhỏ.";
                case "miEditDeselectAll":
                    return "Clear page selection. / Bỏ chọn tất cả trang.";
                case "miEditCropSelection":
                    return "Apply crop to the current selection (working copy until Save). / Cắt theo khung đang chọn (chỉ bản làm việc đến khi Save).";
                case "miEditDeleteSelPages":
                    return "Delete selected pages. / Xóa các trang đã chọn.";
                case "miViewZoomToFit":
                    return "Fit the page in the window. / Vừa trang trong cửa sổ.";
                case "miViewZoomToWidth":
                    return "Fit page width to the window. / Vừa bề rộng trang với cửa sổ.";
                case "miViewActualSize":
                    return "100% zoom (required for edit tools). / Zoom 100% (cần cho công cụ sửa).";
                case "miViewMode":
                    return "Page layout: single, continuous scroll, or two-page spread (multi-page PDF). / Bố cục trang: đơn, cuộn liên tục, hoặc hai trang (PDF nhiều trang).";
                case "miViewModeSinglePage":
                    return "Show one page at a time (Ctrl+6). / Hiển thị từng trang (Ctrl+6).";
                case "miViewModeContinuous":
                    return "Scroll all pages vertically (Ctrl+8). / Cuộn tất cả trang theo chiều dọc (Ctrl+8).";
                case "miViewModeTwoPages":
                    return "Show two pages side by side (Ctrl+7). / Hiển thị hai trang cạnh nhau (Ctrl+7).";
                case "miViewFullScreen":
                    return "Toggle full screen (F11; Esc to exit). / Toàn màn hình (F11; Esc để thoát).";
                case "miViewPanelsThumbnails":
                    return "Show or hide page thumbnails. / Hiện/ẩn ảnh nhỏ các trang.";
                case "miViewToolbar":
                    return "Show or hide the edit toolbar. / Hiện/ẩn thanh công cụ sửa.";
                case "miPageInsertGroup":
                    return "Insert pages before the current page. / Chèn trang trước trang hiện tại.";
                case "miPageAppendGroup":
                    return "Append pages at the end of the document. / Nối trang vào cuối tài liệu.";
                case "miPageInsertPdf":
                    return "Insert all pages from another PDF before the current page. / Chèn toàn bộ trang từ PDF khác vào trước trang hiện tại.";
                case "miPageInsertImages":
                    return "Insert selected images (multi-select, keep order) as pages before the current page. / Chèn ảnh đã chọn (chọn nhiều, giữ thứ tự) thành trang trước trang hiện tại.";
                case "miPageInsertBlank":
                    return "Insert a blank white page before the current page and select it. / Chèn một trang trắng trước trang hiện tại và chọn trang đó.";
                case "miPageAppendPdf":
                    return "Append all pages from another PDF at the end. / Nối toàn bộ trang từ PDF khác vào cuối.";
                case "miPageAppendImages":
                    return "Append selected images (multi-select, keep order) as pages at the end. / Nối ảnh đã chọn (chọn nhiều, giữ thứ tự) thành trang ở cuối.";
                case "miPageAppendBlank":
                    return "Append a blank white page at the end and select it. / Nối một trang trắng vào cuối và chọn trang đó.";
                case "miPageClearBg":
                    return "Fill the whole page with the toolbar background color. / Tô cả trang bằng màu nền trên thanh công cụ.";
                case "miPageRotateCW":
                case "miPageRotateCCW":
                case "miPageRotate180":
                    return "Rotate this page. / Xoay trang này.";
                case "miPageDeskewRight":
                case "miPageDeskewLeft":
                    return "Rotate this page by 1°. / Xoay trang này 1°.";
                case "miPageEdit":
                    return "Open this page in 100% edit mode. / Mở trang này ở chế độ sửa zoom 100%.";
                case "miPageSelectAll":
                    return "Select all pages in the thumbnail list. / Chọn tất cả trang trong danh sách ảnh nhỏ.";
                case "miPageDeselectAll":
                    return "Clear page selection. / Bỏ chọn tất cả trang.";
                case "miPageSelectToggle":
                    return "Toggle multi-select check on this page. / Bật/tắt chọn nhiều cho trang này.";
                case "miPageDuplicate":
                    return "Duplicate this page. / Nhân đôi trang này.";
                case "miPageMarkDelete":
                case "miPageUnmarkDelete":
                    return "Mark or unmark this page for deletion when saving. / Đánh dấu/bỏ đánh dấu xóa trang khi lưu.";
                case "miPageMoveUp":
                case "miPageMoveDown":
                    return "Reorder page(s) in the document. / Đổi thứ tự trang trong tài liệu.";
                case "miPageMovePages":
                    return "Move the current or checked page(s) to another position. / Di chuyển trang hiện tại hoặc các trang đã chọn.";
                case "miPageDeleteCurPage":
                    return "Delete the current page, or the checked pages when several are checked. / Xóa trang hiện tại, hoặc các trang đã chọn khi chọn nhiều trang.";
                case "miPageExtractPages":
                    return "Extract page(s) to a new PDF file. / Trích trang ra file PDF mới.";
                case "miPageSplitPdf":
                    return "Split the document into two PDFs at the current page. / Tách thành 2 PDF tại trang hiện tại.";
                case "miPageConvertGrayscale":
                    return "Convert the current page to grayscale (working copy until Save). / Chuyển trang hiện tại sang xám (bản làm việc đến khi Save).";
                case "miToolsPageNumbering":
                    return "Add page numbers to the PDF (*). / Đánh số trang trên PDF (*).";
                case "miToolsInsertText":
                    return "Insert text on the page: drag a box, type, click outside to accept (100% zoom). / Chèn chữ: kéo khung, gõ, bấm ra ngoài để chấp nhận (zoom 100%).";
                case "miToolsInsertImage":
                    return "Select an image and insert into page. / Chọn một ảnh và chèn vào trang.";
                case "miToolsMakeTransparent":
                    return "Make the selected inserted or pasted image transparent (*). / Làm trong suốt ảnh đang chèn hoặc dán (*).";
                case "miToolsEraseRegion":
                    return "Erase a selection with the background color (Del). / Xóa vùng chọn bằng màu nền (Del).";
                case "miToolsFreehandDraw":
                    return "Freehand brush / redact stroke (100% zoom). / Cọ vẽ tự do / che (zoom 100%).";
                case "miToolsFindText":
                    return "Find text in the document (coming soon). / Tìm chữ trong tài liệu (sắp có).";
                case "miToolsConvertBw":
                    return "Convert all pages to black background and white text, then Save As. / Chuyển mọi trang sang nền đen chữ trắng, rồi Save As.";
                case "miToolsDivide":
                    return "Divide scanned landscape A4 pages (2 book pages per scan) into single book pages. / Tách trang A4 ngang scan (2 trang sách / 1 scan) thành từng trang sách.";
                // The text depends on _divideMode at the moment of lookup. It stays current in the
                // main menu, which looks it up on each hover, but a context menu keeps the text
                // captured when its handlers were attached.
                case "miToolsDivideToggle":
                    return _divideMode
                        ? "Turn Divide mode off. / Tắt chế độ Divide."
                        : "Turn Divide mode on — Save As A5-{filename} first. Hold Ctrl+Shift while clicking to work on the current file instead. / Bật Divide — lưu Save As A5-{tên file} trước. Giữ Ctrl+Shift khi bấm để làm trên file hiện tại.";
                case "miToolsDivideRect1":
                    return "Book page 1 of side 1 — crosshair drag (left/right) to draw. / Trang sách 1 mặt 1 — kéo chữ thập (trái/phải) để vẽ.";
                case "miToolsDivideRect2":
                    return "Book page 2 of side 1 — crosshair drag (left/right) to draw. / Trang sách 2 mặt 1 — kéo chữ thập (trái/phải) để vẽ.";
                case "miToolsDivideRect3":
                    return "Book page 3 of side 2 — crosshair drag (left/right) to draw. / Trang sách 3 mặt 2 — kéo chữ thập (trái/phải) để vẽ.";
                case "miToolsDivideRect4":
                    return "Book page 4 of side 2 — crosshair drag (left/right) to draw. / Trang sách 4 mặt 2 — kéo chữ thập (trái/phải) để vẽ.";
                case "miToolsDivideApply":
                    return "Crop the left rectangle as this page, insert the right rectangle as the next page, invert to white text on black. / Cắt khung trái thành trang này, chèn khung phải thành trang sau, đảo thành chữ trắng nền đen.";
                case "miHelpUserGuide":
                    return "Open the online user guide. / Mở hướng dẫn sử dụng trực tuyến.";
                case "miHelpAbout":
                    return "Contact Northwind Labs. / Liên hệ Northwind Labs.";
                case "miHelpRegister":
                    return "How to Register for features marked (*). / Cách Đăng ký để dùng tính năng đánh dấu (*).";
                case "miHelpPaidFeatures":
                    return "How to pay for features marked (**). / Cách thanh toán để dùng tính năng đánh dấu (**).";
                // The prefix tests run in order. "miToolsAnn" must come before "miTools" because
                // every name matching the first also matches the second.
                default:
                    if (name.StartsWith("miToolsAnn", StringComparison.Ordinal))
                    {
                        return "Annotation tool. / Công cụ chú thích.";
                    }
                    if (name.StartsWith("miTools", StringComparison.Ordinal))
                    {
                        return "Tools menu. / Menu công cụ.";
                    }
                    if (name.StartsWith("miView", StringComparison.Ordinal))
                    {
                        return "View options. / Tùy chọn xem.";
                    }
                    return null;
            }
        }

        /// <summary>
        /// Wires every item of the context menu, then resets the flag and refreshes when the menu
        /// closes. That returns the status bar to its suggestion however the menu was dismissed.
        /// Calling this twice on the same menu attaches every handler twice.
        /// </summary>
        private void AttachContextMenuStatusTips(ContextMenuStrip cms, bool insertImageMenu)
        {
            if (cms == null)
            {
                return;
            }
            AttachContextMenuStatusTips(cms.Items, insertImageMenu);
            cms.Closed += delegate(object s, ToolStripDropDownClosedEventArgs e)
            {
                _statusShowingMenuTip = false;
                RefreshStatusSuggestion();
            };
        }

        /// <summary>Recursively sets MouseEnter/MouseLeave tips while the context menu is open.</summary>
        private void AttachContextMenuStatusTips(ToolStripItemCollection items, bool insertImageMenu)
        {
            if (items == null)
            {
                return;
            }
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripSeparator)
                {
                    continue;
                }
                ToolStripMenuItem mi = item as ToolStripMenuItem;
                if (mi == null)
                {
                    continue;
                }
                // Tips are chosen in order: GetMenuTip by Name, then GetContextMenuStatusTip from
                // the item text and the insertImageMenu flag, then the raw item text. Unlike
                // MenuItem_MouseEnter, the raw text keeps any '&'.
                string tip = GetMenuTip(mi);
                if (string.IsNullOrEmpty(tip))
                {
                    tip = GetContextMenuStatusTip(mi.Text, insertImageMenu);
                }
                if (string.IsNullOrEmpty(tip))
                {
                    tip = mi.Text;
                }
                // The tip is fixed at attach time. The handler shows this captured string, so
                // later changes to menu state or item text do not change what is shown.
                string tipCapture = tip;
                mi.MouseEnter += delegate(object s, EventArgs e)
                {
                    _statusShowingMenuTip = true;
                    if (tssMenuOrSuggestion != null)
                    {
                        tssMenuOrSuggestion.Text = tipCapture;
                    }
                };
                mi.MouseLeave += delegate(object s, EventArgs e)
                {
                    _statusShowingMenuTip = false;
                    RefreshStatusSuggestion();
                };
                // Submenus get the same insertImageMenu flag, so their fallback tips are chosen
                // the same way as their parent's.
                if (mi.HasDropDownItems)
                {
                    AttachContextMenuStatusTips(mi.DropDownItems, insertImageMenu);
                }
            }
        }
    }
}
