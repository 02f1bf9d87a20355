/*
 * Lets the user choose up to seven PDF files in numbered slots and joins all their pages, in slot
 * order, into one new PDF using PdfSharp. Each slot button goes through PickFile, which stores the
 * chosen path, shows it in that slot's label, reveals the next slot's button and enables Merge
 * once at least two slots hold a path. btnMerge_Click checks that the files still exist, asks
 * where to save, calls MergePdfsWithPdfSharp, then hides the picking controls and shows a folder
 * icon that opens the output directory in Explorer. The slot arrays are 1-based, so slot n lives
 * at index n and index 0 holds no slot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace drasaTro
{
    public partial class frmPdfMerge : Form
    {
        public int majorVersion;
        public int minorVersion;

        public const string MSGBOX_TITLE = "Thông báo - Message";

        /// <summary>
        /// PickFile checks the slot index against this limit.
        /// </summary>
        private const int NUMBER_OF_FILES = 7;

        /// <summary>
        /// Path chosen for each slot, indexed 1 to 7; an empty string means the slot has no file
        /// yet, which the constructor sets for every slot.
        /// </summary>
        private readonly string[] pdfFiles = new string[8];
        private readonly OpenFileDialog openFileDialog1 = new OpenFileDialog();
        /// <summary>
        /// Built in the constructor with null at index 0 so that slot n maps to index n, matching
        /// pdfFiles.
        /// </summary>
        private System.Windows.Forms.Label[] fileLabels;
        private System.Windows.Forms.Button[] fileButtons;

        public frmPdfMerge()
        {
            InitializeComponent();
            // Must run before fileLabels is built; the designer declares lblFile6 and lblFile7 but
            // never creates them, so without this call both entries would be null.
            EnsureFile6And7Labels();

            fileLabels = new System.Windows.Forms.Label[8]
            {
                null,
                lblFile1,
                lblFile2,
                lblFile3,
                lblFile4,
                lblFile5,
                lblFile6,
                lblFile7
            };

            fileButtons = new Button[8]
            {
                null,
                btnFile1,
                btnFile2,
                btnFile3,
                btnFile4,
                btnFile5,
                btnFile6,
                btnFile7
            };

            for (int i = 1; i <= NUMBER_OF_FILES; i++)
                pdfFiles[i] = string.Empty;

            openFileDialog1.Filter = "PDF files (*.pdf)|*.pdf";
            openFileDialog1.Multiselect = false;
            openFileDialog1.Title = "Select PDF document - Hãy chọn file tài liệu PDF...";
        }

        /// <summary>
        /// Creates the labels for slots 6 and 7 in the same x column (133) and font size as the
        /// other slot labels, and adds them to groupBox1 so they are drawn.
        /// </summary>
        private void EnsureFile6And7Labels()
        {
            lblFile6 = new System.Windows.Forms.Label
            {
                AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 9.75F),
                Location = new Point(133, 302),
                Name = "lblFile6"
            };

            lblFile7 = new System.Windows.Forms.Label
            {
                AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 9.75F),
                Location = new Point(133, 362),
                Name = "lblFile7"
            };

            groupBox1.Controls.Add(lblFile6);
            groupBox1.Controls.Add(lblFile7);
        }

        /// <summary>
        /// Picking the same slot again overwrites its path, and cancelling the dialog leaves the
        /// slot unchanged.
        /// </summary>
        private void PickFile(int index)
        {
            if (index < 1 || index > NUMBER_OF_FILES)
                return;

            if (openFileDialog1.ShowDialog(this) != DialogResult.OK)
                return;

            string filePath = openFileDialog1.FileName;
            pdfFiles[index] = filePath;

            if (fileLabels[index] != null)
                fileLabels[index].Text = filePath;

            // Reveals the next slot's button; for slot 7 there is no next slot, so nothing
            // changes.
            if (index < NUMBER_OF_FILES && fileButtons[index + 1] != null)
                fileButtons[index + 1].Visible = true;

            // Counts filled slots from scratch, so re-picking a slot is not counted twice. For
            // example, filling slot 1, then slot 2, gives a count of 2 and enables Merge.
            int count = 0;
            for (int i = 1; i <= NUMBER_OF_FILES; i++)
            {
                if (!string.IsNullOrEmpty(pdfFiles[i]))
                    count++;
            }

            btnMerge.Enabled = count >= 2;
        }

        private void btnFile1_Click(object sender, EventArgs e) => PickFile(1);

        private void btnFile2_Click(object sender, EventArgs e) => PickFile(2);

        private void btnFile3_Click(object sender, EventArgs e) => PickFile(3);

        private void btnFile4_Click(object sender, EventArgs e) => PickFile(4);

        private void btnFile5_Click(object sender, EventArgs e) => PickFile(5);

        private void btnFile6_Click(object sender, EventArgs e) => PickFile(6);

        private void btnFile7_Click(object sender, EventArgs e) => PickFile(7);

        private void btnMerge_Click(object sender, EventArgs e)
        {
            // Collects filled slots in slot order, which becomes the page order of the output. If
            // any chosen file is missing, the merge stops with a warning and nothing is written.
            var sources = new List<string>();
            for (int i = 1; i <= NUMBER_OF_FILES; i++)
            {
                if (string.IsNullOrEmpty(pdfFiles[i]))
                    continue;
                if (!File.Exists(pdfFiles[i]))
                {
                    MessageBox.Show("File not found:\n" + pdfFiles[i], MSGBOX_TITLE,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                sources.Add(pdfFiles[i]);
            }

            if (sources.Count < 2)
            {
                MessageBox.Show("Select at least 2 PDF files.\nHãy chọn ít nhất 2 file PDF.", MSGBOX_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The default output name comes from the first source: C:\Docs\report.pdf gives
            // "report - merged.pdf" in C:\Docs. When there is no directory, the user's Personal
            // folder is used.
            string first = sources[0];
            string dir = Path.GetDirectoryName(first) ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string baseName = Path.GetFileNameWithoutExtension(first);
            string defaultOut = Path.Combine(dir, baseName + " - merged.pdf");

            using (var save = new SaveFileDialog())
            {
                save.Title = "Save merged PDF - Lưu file PDF đã nối";
                save.Filter = "PDF Document|*.pdf";
                save.DefaultExt = "pdf";
                save.AddExtension = true;
                save.InitialDirectory = dir;
                save.FileName = Path.GetFileName(defaultOut);
                if (save.ShowDialog(this) != DialogResult.OK)
                    return;
                defaultOut = save.FileName;
            }

            // The finally block restores the cursor whether the merge succeeds or fails.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                MergePdfsWithPdfSharp(sources.ToArray(), defaultOut);

                // On success, the output path is stored in lblTargetFile, which pbFolder_Click
                // reads later. The slot buttons and Merge are hidden, and the folder icon takes
                // Merge's vertical position.
                lblTargetFile.Text = defaultOut;
                for (int i = 1; i <= NUMBER_OF_FILES; i++)
                {
                    if (fileButtons[i] != null)
                        fileButtons[i].Visible = false;
                }

                btnMerge.Visible = false;
                pbFolder.Visible = true;
                pbFolder.Top = btnMerge.Top;

                MessageBox.Show("Merged OK:\n" + defaultOut + "\n\nĐã nối xong.", MSGBOX_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any exception from reading or saving is shown here. The slots keep their paths
                // and the controls stay visible, so the merge can be tried again.
                MessageBox.Show("Merge failed:\n" + ex.Message, MSGBOX_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Each source is opened in Import mode so its pages can be copied into outputDoc, and each
        /// is disposed once its pages are appended. Nothing is saved until every source has been
        /// read, and an exception is thrown instead of saving a file with zero pages.
        /// </summary>
        private static void MergePdfsWithPdfSharp(string[] sourcePaths, string outputPath)
        {
            using (PdfDocument outputDoc = new PdfDocument())
            {
                PdfReaderOptions options = new PdfReaderOptions();
                foreach (string src in sourcePaths)
                {
                    using (PdfDocument inputDoc = PdfReader.Open(src, PdfDocumentOpenMode.Import, options))
                    {
                        int count = inputDoc.PageCount;
                        for (int i = 0; i < count; i++)
                            outputDoc.AddPage(inputDoc.Pages[i]);
                    }
                }

                if (outputDoc.PageCount == 0)
                    throw new InvalidOperationException("No pages to merge.");

                outputDoc.Save(outputPath);
            }
        }

        /// <summary>
        /// Does nothing if no output has been recorded or the file has since been removed. The
        /// directory is quoted so that a path with spaces reaches Explorer as one argument.
        /// </summary>
        private void pbFolder_Click(object sender, EventArgs e)
        {
            string target = lblTargetFile.Text;
            if (string.IsNullOrEmpty(target) || !File.Exists(target))
                return;
            string dir = Path.GetDirectoryName(target);
            if (string.IsNullOrEmpty(dir))
                return;
            Process.Start("explorer.exe", "\"" + dir + "\"");
        }

        private void pbLogo_Click(object sender, EventArgs e)
        {
        }

        private void frmPdfMerge_Load(object sender, EventArgs e)
        {
        }

        private void frmPdfMerge_Closing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Any failure to launch the help page is silently ignored.
        /// </summary>
        private void pbHelp_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start("https://docs.example/help/PdfEditor/current/merge.php");
            }
            catch
            {
            }
        }
    }
}
