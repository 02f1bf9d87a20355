/*
 * Shows a modal dialog for editing page-number settings: position, total display, skipped pages,
 * start page, prefix, font size, offsets and color. The runtime constructor copies the incoming
 * settings, fills the dropdowns, pushes the copy into the controls and draws a preview. The Load
 * handler then wires change events, so each later edit reads the controls back through ReadUi and
 * refreshes the preview label. While the dialog is open, the controls hold the working state, and
 * Settings is replaced from them only when OK is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace drasaTro
{
    public class PageNumberingForm : Form
    {
        private System.ComponentModel.IContainer components;
        private GroupBox grpLocation;
        private RadioButton rbTopLeft;
        private RadioButton rbTopCenter;
        private RadioButton rbTopRight;
        private RadioButton rbBottomLeft;
        private RadioButton rbBottomCenter;
        private RadioButton rbBottomRight;
        private CheckBox chkShowTotal;
        private Label lblSkip;
        private ComboBox cmbSkip;
        private Label lblStart;
        private ComboBox cmbStart;
        private GroupBox grpPrefix;
        private RadioButton rbPrefixPage;
        private RadioButton rbPrefixTrang;
        private RadioButton rbPrefixNone;
        private Label lblFontSize;
        private ComboBox cmbFontSize;
        private Label lblOffsetX;
        private ComboBox cmbOffsetX;
        private Label lblOffsetY;
        private ComboBox cmbOffsetY;
        private Label lblColor;
        private Panel pnlColor;
        private Label lblPreview;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// Holds the starting copy until OK replaces it with ReadUi's result; after Cancel it still
        /// holds that copy. With the parameterless constructor it stays null unless OK is clicked.
        /// </summary>
        public PageNumberingSettings Settings { get; private set; }

        /// <summary>
        /// Number of pages in the document, kept at least 1, used only to compute the total shown
        /// in the preview.
        /// </summary>
        private int _pageCount = 1;

        // The Visual Studio designer requires a public parameterless constructor.
        public PageNumberingForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: the dropdowns must have items before LoadSettingsToUi sets
        /// SelectedIndex, or an out-of-range index would throw. Change handlers are attached later
        /// in Load, so loading the controls here fires no preview refreshes.
        /// </summary>
        public PageNumberingForm(PageNumberingSettings initial, int pageCount) : this()
        {
            _pageCount = Math.Max(1, pageCount);
            Settings = CloneSettings(initial ?? new PageNumberingSettings());

            FillDropdowns();
            LoadSettingsToUi(Settings);
            UpdatePreview(_pageCount);
        }

        /// <summary>
        /// Copies every field so edits never touch the caller's object. StartAtPage is clamped to
        /// 1..9 to match the nine entries of cmbStart, so 0 becomes 1 and 15 becomes 9.
        /// </summary>
        private static PageNumberingSettings CloneSettings(PageNumberingSettings s)
        {
            return new PageNumberingSettings
            {
                Location = s.Location,
                ShowTotal = s.ShowTotal,
                SkipBeforePage = s.SkipBeforePage,
                StartAtPage = Math.Max(1, Math.Min(9, s.StartAtPage)),
                Prefix = s.Prefix,
                FontSize = s.FontSize,
                OffsetX = s.OffsetX,
                OffsetY = s.OffsetY,
                FontColor = s.FontColor
            };
        }

        /// <summary>
        /// The item layouts set up the index arithmetic used elsewhere. In cmbSkip, index 0 is
        /// "None" and index i is page i, so the index equals the skip value. In cmbStart, the index
        /// is the start page minus one.
        /// </summary>
        private void FillDropdowns()
        {
            cmbSkip.Items.Clear();
            cmbSkip.Items.Add("None");
            for (int i = 1; i <= 9; i++)
                cmbSkip.Items.Add(i.ToString(System.Globalization.CultureInfo.InvariantCulture));

            cmbStart.Items.Clear();
            for (int i = 1; i <= 9; i++)
                cmbStart.Items.Add(i.ToString(System.Globalization.CultureInfo.InvariantCulture));

            cmbFontSize.Items.Clear();
            int[] sizes = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 32 };
            foreach (int sz in sizes)
                cmbFontSize.Items.Add(sz.ToString(System.Globalization.CultureInfo.InvariantCulture));

            cmbOffsetX.Items.Clear();
            cmbOffsetY.Items.Clear();
            // Builds 21 offset entries from -30 to +30 in steps of 3. Positive values get a
            // leading "+" and zero is written as "0", and SelectComboOffset must produce exactly
            // the same text for its lookup to match.
            for (int a = -30; a <= 30; a += 3)
            {
                string s = a > 0 ? "+" + a.ToString() : a.ToString(System.Globalization.CultureInfo.InvariantCulture);
                cmbOffsetX.Items.Add(s);
                cmbOffsetY.Items.Add(s);
            }
        }

        private void LoadSettingsToUi(PageNumberingSettings s)
        {
            rbTopLeft.Checked = s.Location == PageNumberLocation.TopLeft;
            rbTopCenter.Checked = s.Location == PageNumberLocation.TopCenter;
            rbTopRight.Checked = s.Location == PageNumberLocation.TopRight;
            rbBottomLeft.Checked = s.Location == PageNumberLocation.BottomLeft;
            rbBottomCenter.Checked = s.Location == PageNumberLocation.BottomCenter;
            rbBottomRight.Checked = s.Location == PageNumberLocation.BottomRight;

            // A Location value outside the six known positions leaves every button unchecked, so
            // Bottom center is used instead.
            if (!rbTopLeft.Checked && !rbTopCenter.Checked && !rbTopRight.Checked
                && !rbBottomLeft.Checked && !rbBottomCenter.Checked && !rbBottomRight.Checked)
                rbBottomCenter.Checked = true;

            chkShowTotal.Checked = s.ShowTotal;

            // Values are clamped to valid indexes; for example, StartAtPage 3 gives index 2, which
            // shows "3", and SkipBeforePage 12 gives index 9, which shows "9".
            cmbSkip.SelectedIndex = Math.Max(0, Math.Min(9, s.SkipBeforePage));
            cmbStart.SelectedIndex = Math.Max(0, Math.Min(8, s.StartAtPage - 1));

            rbPrefixPage.Checked = s.Prefix == PageNumberPrefix.Page;
            rbPrefixTrang.Checked = s.Prefix == PageNumberPrefix.Trang;
            rbPrefixNone.Checked = s.Prefix == PageNumberPrefix.None;

            if (!rbPrefixPage.Checked && !rbPrefixTrang.Checked && !rbPrefixNone.Checked)
                rbPrefixNone.Checked = true;

            SelectComboValue(cmbFontSize, s.FontSize, 12);

            SelectComboOffset(cmbOffsetX, s.OffsetX);
            SelectComboOffset(cmbOffsetY, s.OffsetY);

            // A fully transparent color (alpha 0) is shown as black on the swatch, and ReadUi then
            // reads back black.
            pnlColor.BackColor = s.FontColor.A == 0 ? Color.Black : s.FontColor;
        }

        /// <summary>
        /// Selects the entry whose text exactly matches value, otherwise the fallback entry,
        /// otherwise the first entry; for example, a font size of 13 is not listed, so 12 is
        /// selected.
        /// </summary>
        private static void SelectComboValue(ComboBox cmb, int value, int fallback)
        {
            string s = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            int idx = cmb.FindStringExact(s);
            if (idx < 0)
                idx = cmb.FindStringExact(fallback.ToString(System.Globalization.CultureInfo.InvariantCulture));
            cmb.SelectedIndex = idx >= 0 ? idx : 0;
        }

        /// <summary>
        /// Snaps value to the nearest multiple of 3 within ±30 so it matches an entry. An integer
        /// divided by 3 never ends in exactly .5, so there are no ties: 7 gives 2.33, which rounds
        /// to 2 and yields "+6"; 8 gives "+9"; -40 gives -39, which is clamped to "-30".
        /// </summary>
        private static void SelectComboOffset(ComboBox cmb, int value)
        {
            int rounded = (int)Math.Round(value / 3.0) * 3;
            if (rounded < -30) rounded = -30;
            if (rounded > 30) rounded = 30;
            string s = rounded > 0 ? "+" + rounded.ToString() : rounded.ToString(System.Globalization.CultureInfo.InvariantCulture);
            int idx = cmb.FindStringExact(s);
            cmb.SelectedIndex = idx >= 0 ? idx : cmb.FindStringExact("0");
        }

        /// <summary>
        /// Builds a fresh settings object from the current control state and is called both for the
        /// preview and on OK. If no location button is checked, the result falls through to
        /// BottomCenter.
        /// </summary>
        private PageNumberingSettings ReadUi()
        {
            PageNumberingSettings s = new PageNumberingSettings();

            if (rbTopLeft.Checked) s.Location = PageNumberLocation.TopLeft;
            else if (rbTopCenter.Checked) s.Location = PageNumberLocation.TopCenter;
            else if (rbTopRight.Checked) s.Location = PageNumberLocation.TopRight;
            else if (rbBottomLeft.Checked) s.Location = PageNumberLocation.BottomLeft;
            else if (rbBottomRight.Checked) s.Location = PageNumberLocation.BottomRight;
            else s.Location = PageNumberLocation.BottomCenter;

            s.ShowTotal = chkShowTotal.Checked;

            // SelectedIndex is -1 when nothing is selected, and both -1 and the "None" entry map
            // to 0.
            s.SkipBeforePage = cmbSkip.SelectedIndex <= 0 ? 0 : cmbSkip.SelectedIndex;
            s.StartAtPage = cmbStart.SelectedIndex + 1;
            // Catches the case of no selection, where -1 + 1 would give 0.
            if (s.StartAtPage < 1) s.StartAtPage = 1;

            if (rbPrefixPage.Checked) s.Prefix = PageNumberPrefix.Page;
            else if (rbPrefixTrang.Checked) s.Prefix = PageNumberPrefix.Trang;
            else s.Prefix = PageNumberPrefix.None;

            s.FontSize = ParseComboInt(cmbFontSize, 12);
            s.OffsetX = ParseOffset(cmbOffsetX);
            s.OffsetY = ParseOffset(cmbOffsetY);
            s.FontColor = pnlColor.BackColor;

            return s;
        }

        private static int ParseComboInt(ComboBox cmb, int fallback)
        {
            if (cmb.SelectedItem != null)
            {
                // Strips a leading "+" so that offset-style text also parses, and returns the
                // fallback when nothing is selected or the text does not parse.
                string text = cmb.SelectedItem.ToString().TrimStart('+');
                int v;
                if (int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out v))
                    return v;
            }
            return fallback;
        }

        private static int ParseOffset(ComboBox cmb)
        {
            if (cmb.SelectedItem == null) return 0;
            // Turns "+9" into 9, while "-9" and "0" parse unchanged; any failure yields an offset
            // of 0.
            string text = cmb.SelectedItem.ToString().Replace("+", "").Trim();
            int v;
            if (int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out v))
                return v;
            return 0;
        }

        /// <summary>
        /// Reads the controls rather than Settings, so the preview always reflects unsaved edits.
        /// The total counts pages from the start page on: 12 pages starting at page 3 give 12 - 2 =
        /// 10, and the result is never less than 1.
        /// </summary>
        private void UpdatePreview(int pageCount)
        {
            PageNumberingSettings s = ReadUi();
            int total = Math.Max(1, pageCount - (s.StartAtPage - 1));
            lblPreview.Text = "Preview: " + PageNumberingSettings.FormatPageNumberText(s, 1, total);

            Color c = s.FontColor.A == 0 ? Color.Black : s.FontColor;
            lblPreview.ForeColor = c;
            // Perceived brightness uses the 0.299/0.587/0.114 weights. Above 200, for example pure
            // white at 255, the label background turns dim gray so that light text stays readable.
            float luminance = (c.R * 0.299f) + (c.G * 0.587f) + (c.B * 0.114f);
            lblPreview.BackColor = luminance > 200 ? Color.DimGray : SystemColors.Control;
        }

        private void UiChanged(object sender, EventArgs e)
        {
            UpdatePreview(_pageCount);
        }

        private void WireControlHints()
        {
            // Passing components registers the tooltip with the form's container, so Dispose
            // releases it along with the form. The delays are in milliseconds.
            var tip = new ToolTip(components)
            {
                AutoPopDelay = 20000,
                InitialDelay = 400,
                ReshowDelay = 200,
                ShowAlways = true
            };

            const string locHover = "Where the page number is drawn on each page. / Vị trí số trang trên mỗi trang.";
            SetTip(tip, locHover, grpLocation, rbTopLeft, rbTopCenter, rbTopRight, rbBottomLeft, rbBottomCenter, rbBottomRight);
            const string totalHover = "Show current page and total pages, e.g. 3 / 12. / Hiện số trang hiện tại và tổng số, ví dụ 3 / 12.";
            SetTip(tip, totalHover, chkShowTotal);
            const string skipHover = "Do not print numbers on pages before this page (cover pages). None = number every page. / Không đánh số các trang trước trang này (trang bìa). None = đánh số mọi trang.";
            SetTip(tip, skipHover, lblSkip, cmbSkip);
            const string startHover = "Physical page that shows as number 1. Later pages count up from there. / Trang thật sẽ hiện số 1. Các trang sau tăng dần từ đó.";
            SetTip(tip, startHover, lblStart, cmbStart);
            const string prefixHover = "Text before the number: \"Page\", Vietnamese \"Trang\", or none. / Chữ trước số: \"Page\", \"Trang\", hoặc không có.";
            SetTip(tip, prefixHover, grpPrefix, rbPrefixPage, rbPrefixTrang, rbPrefixNone);
            const string sizeHover = "Size of the page-number text. / Cỡ chữ số trang.";
            SetTip(tip, sizeHover, lblFontSize, cmbFontSize);
            const string offsetXHover = "Horizontal shift from the chosen corner or center (points). / Dịch ngang so với góc hoặc giữa đã chọn (điểm).";
            SetTip(tip, offsetXHover, lblOffsetX, cmbOffsetX);
            const string offsetYHover = "Vertical shift from the chosen edge (points). / Dịch dọc so với mép đã chọn (điểm).";
            SetTip(tip, offsetYHover, lblOffsetY, cmbOffsetY);
            const string colorHover = "Color of the page-number text. Click the swatch to pick. / Màu chữ số trang. Bấm ô màu để chọn.";
            SetTip(tip, colorHover, lblColor, pnlColor);
        }

        /// <summary>
        /// Applies one hint text to several controls, skipping null entries. It does nothing if the
        /// tooltip, the text or the array is missing.
        /// </summary>
        private static void SetTip(ToolTip tip, string text, params Control[] controls)
        {
            if (tip == null || string.IsNullOrEmpty(text) || controls == null) return;
            foreach (Control c in controls)
            {
                if (c != null) tip.SetToolTip(c, text);
            }
        }

        /// <summary>
        /// The picker opens on the current swatch color. Only an OK result changes the swatch, and
        /// the preview is refreshed here because the panel has no change event wired to UiChanged.
        /// </summary>
        private void pnlColor_Click(object sender, EventArgs e)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = pnlColor.BackColor;
                dlg.FullOpen = true;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    pnlColor.BackColor = dlg.Color;
                    UpdatePreview(_pageCount);
                }
            }
        }

        /// <summary>
        /// Captures the control state before closing. Setting DialogResult lets ShowDialog return
        /// OK to the caller.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            Settings = ReadUi();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Runs after either constructor. Attaching the handlers here, rather than in the
        /// constructor, keeps the initial LoadSettingsToUi from triggering a preview for every
        /// control it sets.
        /// </summary>
        private void PageNumberingForm_Load(object sender, EventArgs e)
        {
            // Dropdowns / UI are filled in the runtime constructor path only.
            // The designer-only constructor creates an empty UI stub.
            if (cmbSkip.Items.Count == 0)
                FillDropdowns();

            chkShowTotal.CheckedChanged += UiChanged;
            cmbSkip.SelectedIndexChanged += UiChanged;
            cmbStart.SelectedIndexChanged += UiChanged;
            cmbFontSize.SelectedIndexChanged += UiChanged;
            rbPrefixPage.CheckedChanged += UiChanged;
            rbPrefixTrang.CheckedChanged += UiChanged;
            rbPrefixNone.CheckedChanged += UiChanged;
            rbTopLeft.CheckedChanged += UiChanged;
            rbTopCenter.CheckedChanged += UiChanged;
            rbTopRight.CheckedChanged += UiChanged;
            rbBottomLeft.CheckedChanged += UiChanged;
            rbBottomCenter.CheckedChanged += UiChanged;
            rbBottomRight.CheckedChanged += UiChanged;

            WireControlHints();

            // Skips the preview in the designer, where the settings type and the page count are
            // not in a meaningful state.
            if (!DesignMode)
                UpdatePreview(_pageCount);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls. Bottom center and the None prefix start checked as
        /// defaults, and AcceptButton and CancelButton bind the Enter and Esc keys to OK and
        /// Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            grpLocation = new GroupBox();
            rbTopLeft = new RadioButton();
            rbTopCenter = new RadioButton();
            rbTopRight = new RadioButton();
            rbBottomLeft = new RadioButton();
            rbBottomCenter = new RadioButton();
            rbBottomRight = new RadioButton();
            chkShowTotal = new CheckBox();
            lblSkip = new Label();
            cmbSkip = new ComboBox();
            lblStart = new Label();
            cmbStart = new ComboBox();
            grpPrefix = new GroupBox();
            rbPrefixPage = new RadioButton();
            rbPrefixTrang = new RadioButton();
            rbPrefixNone = new RadioButton();
            lblFontSize = new Label();
            cmbFontSize = new ComboBox();
            lblOffsetX = new Label();
            cmbOffsetX = new ComboBox();
            lblOffsetY = new Label();
            cmbOffsetY = new ComboBox();
            lblColor = new Label();
            pnlColor = new Panel();
            lblPreview = new Label();
            btnOK = new Button();
            btnCancel = new Button();
            grpLocation.SuspendLayout();
            grpPrefix.SuspendLayout();
            SuspendLayout();
            //
            // grpLocation
            //
            grpLocation.Controls.Add(rbTopLeft);
            grpLocation.Controls.Add(rbTopCenter);
            grpLocation.Controls.Add(rbTopRight);
            grpLocation.Controls.Add(rbBottomLeft);
            grpLocation.Controls.Add(rbBottomCenter);
            grpLocation.Controls.Add(rbBottomRight);
            grpLocation.Location = new Point(12, 12);
            grpLocation.Name = "grpLocation";
            grpLocation.Size = new Size(460, 100);
            grpLocation.TabIndex = 0;
            grpLocation.TabStop = false;
            grpLocation.Text = "Page number location";
            //
            // rbTopLeft
            //
            rbTopLeft.AutoSize = true;
            rbTopLeft.Location = new Point(16, 28);
            rbTopLeft.Name = "rbTopLeft";
            rbTopLeft.Size = new Size(72, 19);
            rbTopLeft.TabIndex = 0;
            rbTopLeft.Text = "Top left";
            rbTopLeft.UseVisualStyleBackColor = true;
            //
            // rbTopCenter
            //
            rbTopCenter.AutoSize = true;
            rbTopCenter.Location = new Point(170, 28);
            rbTopCenter.Name = "rbTopCenter";
            rbTopCenter.Size = new Size(87, 19);
            rbTopCenter.TabIndex = 1;
            rbTopCenter.Text = "Top center";
            rbTopCenter.UseVisualStyleBackColor = true;
            //
            // rbTopRight
            //
            rbTopRight.AutoSize = true;
            rbTopRight.Location = new Point(330, 28);
            rbTopRight.Name = "rbTopRight";
            rbTopRight.Size = new Size(80, 19);
            rbTopRight.TabIndex = 2;
            rbTopRight.Text = "Top right";
            rbTopRight.UseVisualStyleBackColor = true;
            //
            // rbBottomLeft
            //
            rbBottomLeft.AutoSize = true;
            rbBottomLeft.Location = new Point(16, 62);
            rbBottomLeft.Name = "rbBottomLeft";
            rbBottomLeft.Size = new Size(88, 19);
            rbBottomLeft.TabIndex = 3;
            rbBottomLeft.Text = "Bottom left";
            rbBottomLeft.UseVisualStyleBackColor = true;
            //
            // rbBottomCenter
            //
            rbBottomCenter.AutoSize = true;
            rbBottomCenter.Checked = true;
            rbBottomCenter.Location = new Point(170, 62);
            rbBottomCenter.Name = "rbBottomCenter";
            rbBottomCenter.Size = new Size(103, 19);
            rbBottomCenter.TabIndex = 4;
            rbBottomCenter.TabStop = true;
            rbBottomCenter.Text = "Bottom center";
            rbBottomCenter.UseVisualStyleBackColor = true;
            //
            // rbBottomRight
            //
            rbBottomRight.AutoSize = true;
            rbBottomRight.Location = new Point(330, 62);
            rbBottomRight.Name = "rbBottomRight";
            rbBottomRight.Size = new Size(96, 19);
            rbBottomRight.TabIndex = 5;
            rbBottomRight.Text = "Bottom right";
            rbBottomRight.UseVisualStyleBackColor = true;
            //
            // chkShowTotal
            //
            chkShowTotal.AutoSize = true;
            chkShowTotal.Location = new Point(16, 124);
            chkShowTotal.Name = "chkShowTotal";
            chkShowTotal.Size = new Size(220, 19);
            chkShowTotal.TabIndex = 1;
            chkShowTotal.Text = " / Total   (example: 3 / 12)";
            chkShowTotal.UseVisualStyleBackColor = true;
            //
            // lblSkip
            //
            lblSkip.AutoSize = true;
            lblSkip.Location = new Point(16, 156);
            lblSkip.Name = "lblSkip";
            lblSkip.Size = new Size(190, 15);
            lblSkip.TabIndex = 2;
            lblSkip.Text = "Skip numbering before page";
            //
            // cmbSkip
            //
            cmbSkip.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSkip.FormattingEnabled = true;
            cmbSkip.Location = new Point(250, 152);
            cmbSkip.Name = "cmbSkip";
            cmbSkip.Size = new Size(80, 23);
            cmbSkip.TabIndex = 3;
            //
            // lblStart
            //
            lblStart.AutoSize = true;
            lblStart.Location = new Point(16, 188);
            lblStart.Name = "lblStart";
            lblStart.Size = new Size(170, 15);
            lblStart.TabIndex = 4;
            lblStart.Text = "Start numbering at page";
            //
            // cmbStart
            //
            cmbStart.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbStart.FormattingEnabled = true;
            cmbStart.Location = new Point(250, 184);
            cmbStart.Name = "cmbStart";
            cmbStart.Size = new Size(80, 23);
            cmbStart.TabIndex = 5;
            //
            // grpPrefix
            //
            grpPrefix.Controls.Add(rbPrefixPage);
            grpPrefix.Controls.Add(rbPrefixTrang);
            grpPrefix.Controls.Add(rbPrefixNone);
            grpPrefix.Location = new Point(12, 220);
            grpPrefix.Name = "grpPrefix";
            grpPrefix.Size = new Size(460, 56);
            grpPrefix.TabIndex = 6;
            grpPrefix.TabStop = false;
            grpPrefix.Text = "Numbering prefix";
            //
            // rbPrefixPage
            //
            rbPrefixPage.AutoSize = true;
            rbPrefixPage.Location = new Point(16, 24);
            rbPrefixPage.Name = "rbPrefixPage";
            rbPrefixPage.Size = new Size(54, 19);
            rbPrefixPage.TabIndex = 0;
            rbPrefixPage.Text = "Page";
            rbPrefixPage.UseVisualStyleBackColor = true;
            //
            // rbPrefixTrang
            //
            rbPrefixTrang.AutoSize = true;
            rbPrefixTrang.Location = new Point(170, 24);
            rbPrefixTrang.Name = "rbPrefixTrang";
            rbPrefixTrang.Size = new Size(58, 19);
            rbPrefixTrang.TabIndex = 1;
            rbPrefixTrang.Text = "Trang";
            rbPrefixTrang.UseVisualStyleBackColor = true;
            //
            // rbPrefixNone
            //
            rbPrefixNone.AutoSize = true;
            rbPrefixNone.Checked = true;
            rbPrefixNone.Location = new Point(330, 24);
            rbPrefixNone.Name = "rbPrefixNone";
            rbPrefixNone.Size = new Size(55, 19);
            rbPrefixNone.TabIndex = 2;
            rbPrefixNone.TabStop = true;
            rbPrefixNone.Text = "None";
            rbPrefixNone.UseVisualStyleBackColor = true;
            //
            // lblFontSize
            //
            lblFontSize.AutoSize = true;
            lblFontSize.Location = new Point(16, 290);
            lblFontSize.Name = "lblFontSize";
            lblFontSize.Size = new Size(57, 15);
            lblFontSize.TabIndex = 7;
            lblFontSize.Text = "Font size";
            //
            // cmbFontSize
            //
            cmbFontSize.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbFontSize.FormattingEnabled = true;
            cmbFontSize.Location = new Point(90, 286);
            cmbFontSize.Name = "cmbFontSize";
            cmbFontSize.Size = new Size(64, 23);
            cmbFontSize.TabIndex = 8;
            //
            // lblOffsetX
            //
            lblOffsetX.AutoSize = true;
            lblOffsetX.Location = new Point(170, 290);
            lblOffsetX.Name = "lblOffsetX";
            lblOffsetX.Size = new Size(54, 15);
            lblOffsetX.TabIndex = 9;
            lblOffsetX.Text = "X offset";
            //
            // cmbOffsetX
            //
            cmbOffsetX.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbOffsetX.FormattingEnabled = true;
            cmbOffsetX.Location = new Point(230, 286);
            cmbOffsetX.Name = "cmbOffsetX";
            cmbOffsetX.Size = new Size(64, 23);
            cmbOffsetX.TabIndex = 10;
            //
            // lblOffsetY
            //
            lblOffsetY.AutoSize = true;
            lblOffsetY.Location = new Point(310, 290);
            lblOffsetY.Name = "lblOffsetY";
            lblOffsetY.Size = new Size(54, 15);
            lblOffsetY.TabIndex = 11;
            lblOffsetY.Text = "Y offset";
            //
            // cmbOffsetY
            //
            cmbOffsetY.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbOffsetY.FormattingEnabled = true;
            cmbOffsetY.Location = new Point(370, 286);
            cmbOffsetY.Name = "cmbOffsetY";
            cmbOffsetY.Size = new Size(64, 23);
            cmbOffsetY.TabIndex = 12;
            //
            // lblColor
            //
            lblColor.AutoSize = true;
            lblColor.Location = new Point(16, 328);
            lblColor.Name = "lblColor";
            lblColor.Size = new Size(90, 15);
            lblColor.TabIndex = 13;
            lblColor.Text = "Page numbering font color";
            //
            // pnlColor
            //
            pnlColor.BackColor = Color.Black;
            pnlColor.BorderStyle = BorderStyle.FixedSingle;
            pnlColor.Cursor = Cursors.Hand;
            pnlColor.Location = new Point(200, 324);
            pnlColor.Name = "pnlColor";
            pnlColor.Size = new Size(28, 24);
            pnlColor.TabIndex = 14;
            pnlColor.Click += new EventHandler(pnlColor_Click);
            //
            // lblPreview
            //
            lblPreview.AutoSize = true;
            lblPreview.Location = new Point(236, 328);
            lblPreview.Name = "lblPreview";
            lblPreview.Size = new Size(80, 15);
            lblPreview.TabIndex = 15;
            lblPreview.Text = "Preview: 1";
            //
            // btnOK
            //
            btnOK.Location = new Point(276, 368);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(90, 28);
            btnOK.TabIndex = 16;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            //
            // btnCancel
            //
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(376, 368);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 28);
            btnCancel.TabIndex = 17;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            //
            // PageNumberingForm
            //
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(484, 412);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(lblPreview);
            Controls.Add(pnlColor);
            Controls.Add(lblColor);
            Controls.Add(cmbOffsetY);
            Controls.Add(lblOffsetY);
            Controls.Add(cmbOffsetX);
            Controls.Add(lblOffsetX);
            Controls.Add(cmbFontSize);
            Controls.Add(lblFontSize);
            Controls.Add(grpPrefix);
            Controls.Add(cmbStart);
            Controls.Add(lblStart);
            Controls.Add(cmbSkip);
            Controls.Add(lblSkip);
            Controls.Add(chkShowTotal);
            Controls.Add(grpLocation);
            Font = new Font("Segoe UI", 9F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PageNumberingForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Page numbering (*)";
            Load += new EventHandler(PageNumberingForm_Load);
            grpLocation.ResumeLayout(false);
            grpLocation.PerformLayout();
            grpPrefix.ResumeLayout(false);
            grpPrefix.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
