/*
 * Shows a read-only help dialog of English and Vietnamese instructions, with a link at the bottom.
 * The constructor builds the controls from the designer part, which also wires the Load and
 * LinkClicked handlers. On load, the help text replaces the designer's placeholder, and the page
 * limit is read once and written into the text in four places. The selection is then cleared so
 * the dialog opens on plain, unselected text.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ScreenCaptureWinForms
{
    public partial class QuickHelpForm : Form
    {
        /// <summary>
        /// Creates the form; the caller decides whether it opens modally or not.
        /// </summary>
        public QuickHelpForm()
        {
            // This has to run before anything else touches the controls. It creates txtHelpContent
            // and attaches QuickHelpForm_Load and linkLabel1_LinkClicked. Without it the Load
            // handler would never be wired, and txtHelpContent would still be null.
            InitializeComponent();
        }

        /// <summary>
        /// Fires when the bottom link is clicked. It ignores which link part was hit and always
        /// opens the same fixed address.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Hands the address to Process.Start and does not wait for it to finish. The help form
            // stays open afterwards.
            Process.Start("https://go.pdfvendor.example/calnodex");
        }

        /// <summary>
        /// Runs once, before the form is first shown. This is why the text is already in place when
        /// the dialog appears.
        /// </summary>
        private void QuickHelpForm_Load(object sender, EventArgs e)
        {
            // The limit is read from drasaTro.MainForm.MAX_PAGES and kept in a local. All four
            // mentions in the English and Vietnamese limit sentences then show the same number. If
            // MAX_PAGES were 20, both languages would name 20 pages for opening and for growth.
            int maxFreeVersionPages = drasaTro.MainForm.MAX_PAGES;
            // Paragraphs are split with "\r\n\r\n" because a multiline TextBox breaks lines only
            // on CRLF. Each English sentence is followed by its Vietnamese version. Assigning Text
            // here overwrites the designer placeholder completely.
            txtHelpContent.Text = "VX EasyPdf app lets you open a scanned PDF or a folder of images to edit.\r\n" +
                "Phần mềm VX EasyPdf cho phép mở file PDF scan hoặc thư mục ảnh để chỉnh sửa.\r\n\r\n" +
                "You can crop pages, insert text and images, number PDF pages, convert to grayscale or black-background white text, rearrange pages...\r\n" +
                "Bạn có thể cắt lề trang, chèn chữ và ảnh, đánh số trang PDF, chuyển xám hoặc nền đen chữ trắng, sắp xếp lại trang...\r\n\r\n" +
                "* Free version limit: PDF files with more than " + maxFreeVersionPages + " pages cannot be opened; the document also cannot grow beyond " + maxFreeVersionPages + " pages (insert/append/duplicate/paste).\r\n" +
                "Phiên bản miễn phí: không mở được PDF quá " + maxFreeVersionPages + " trang; tài liệu cũng không được vượt quá " + maxFreeVersionPages + " trang (chèn/nối/nhân đôi/dán).\r\n\r\n" +
                "* Open a PDF or image via File → Open (or drag & drop a file onto the window). Mở PDF hoặc ảnh qua File → Open (hoặc kéo thả file vào cửa sổ).\r\n\r\n" +
                "* File → New creates a blank A4 working page (Save As to keep it). File → New tạo trang A4 trắng (dùng Save As để lưu).\r\n\r\n" +
                "* Click SAVE (or File → Save) to write changes to the original file; a * in the title means unsaved changes. Bấm SAVE (hoặc File → Save) để ghi thay đổi vào file gốc; dấu * trên tiêu đề nghĩa là chưa lưu.\r\n\r\n" +
                "* Click the page to toggle Zoom Fit and Zoom 100%. To edit page content, 100% zoom is required. Bấm vào trang để chuyển Zoom Fit và Zoom 100%. Để sửa nội dung trang, cần zoom 100%.\r\n\r\n" +
                "* View menu: Zoom Fit, Zoom to Width (Ctrl+5), Actual Size 100% (Ctrl+1). Menu View: Zoom Fit, Zoom theo chiều rộng (Ctrl+5), kích thước thật 100% (Ctrl+1).\r\n\r\n" +
                "* Use the left thumbnail list to change pages; check boxes to multi-select pages. Dùng danh sách ảnh nhỏ bên trái để đổi trang; tick để chọn nhiều trang.\r\n\r\n" +
                "* Right-drag on the page to draw a crop/selection rectangle; right-click the selection for Copy, Cut, Crop, Erase, Export. Kéo chuột phải trên trang để vẽ khung chọn; chuột phải trên khung để Copy, Cut, Crop, Erase, Export.\r\n\r\n" +
                "* At 100% zoom: Erase a selection, Freehand brush (Esc exits brush), Insert text, Insert image. Make transparent (*) after an inserted or pasted image is selected. Ở zoom 100%: Xóa vùng chọn, Bút tô màu (Esc: thoát), Chèn chữ, Chèn ảnh. Make transparent (*) sau khi ảnh chèn hoặc dán đang được chọn.\r\n\r\n" +
                "* Tools → Convert to black background & white text inverts all pages (black paper, white letters) and then offers Save As as filename_bw. Tools → Convert to black background & white text đảo tất cả trang (nền đen, chữ trắng) rồi mở Save As với tên filename_bw.\r\n\r\n" +
                "* Page menu: insert/append PDF, images, or blank pages; rotate; deskew 1°; edit page content; select/deselect all; delete; move; duplicate; cut/copy/paste pages; grayscale; page numbering (*); extract; split. Menu Page: chèn/nối PDF, ảnh hoặc trang trắng; xoay; nghiêng 1°; sửa nội dung; chọn/bỏ chọn tất cả; xóa; di chuyển; nhân đôi; cắt/sao chép/dán trang; xám; đánh số trang (*); trích; tách.\r\n\r\n" +
                "* Edit → Undo / Redo (Ctrl+Z / Ctrl+Y) covers page edits and page operations (up to 7 levels). Edit → Undo / Redo (Ctrl+Z / Ctrl+Y) hoàn tác sửa trang và thao tác trang (tối đa 7 mức).\r\n\r\n" +
                "* File → Convert file to Grayscale converts all pages; Page → Convert page to Grayscale converts the current page. File → Convert file to Grayscale chuyển cả file; Page → Convert page to Grayscale chỉ trang hiện tại.\r\n\r\n" +
                "* Paste an image from the clipboard onto the page (Ctrl+V or Edit / right-click when no selection). Tools → Make transparent (*) after that pasted image is still selected. Dán ảnh từ clipboard lên trang (Ctrl+V hoặc Edit / chuột phải khi không có khung chọn). Tools → Make transparent (*) khi ảnh dán vẫn đang được chọn.\r\n\r\n" +
                "* Lock/unlock Always On Top with the padlock icon on the toolbar. Bật/tắt chế độ \"Luôn nổi\" bằng biểu tượng ổ khóa trên thanh công cụ.\r\n\r\n" +
                "* Esc cancels the active edit tool, brush mode, or selection. Esc hủy công cụ sửa đang dùng, chế độ bút tô màu, hoặc khung chọn.\r\n\r\n" +
                "* Closing the app asks to save if dirty, then confirms exit. Đóng app sẽ hỏi lưu nếu chưa lưu, rồi xác nhận thoát.";
            // Setting Text does not set the caret position. Placing the caret at 0 keeps the view
            // at the top of the text.
            txtHelpContent.SelectionStart = 0;
            // A length of zero leaves nothing highlighted when the read-only box first gets focus.
            txtHelpContent.SelectionLength = 0;
        }
    }
}
