using System;

namespace drasaTro
{
    partial class frmPdfMerge
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPdfMerge));
            this.btnFile1 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblFile5 = new System.Windows.Forms.Label();
            this.lblFile3 = new System.Windows.Forms.Label();
            this.lblFile4 = new System.Windows.Forms.Label();
            this.lblFile2 = new System.Windows.Forms.Label();
            this.lblFile1 = new System.Windows.Forms.Label();
            this.btnFile5 = new System.Windows.Forms.Button();
            this.btnFile4 = new System.Windows.Forms.Button();
            this.btnFile3 = new System.Windows.Forms.Button();
            this.btnFile2 = new System.Windows.Forms.Button();
            this.btnMerge = new System.Windows.Forms.Button();
            this.lblTargetFile = new System.Windows.Forms.Label();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.pbFolder = new System.Windows.Forms.PictureBox();
            this.pbHelp = new System.Windows.Forms.PictureBox();
            this.btnFile6 = new System.Windows.Forms.Button();
            this.btnFile7 = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFolder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbHelp)).BeginInit();
            this.SuspendLayout();
            // 
            // btnFile1
            // 
            this.btnFile1.Location = new System.Drawing.Point(20, 30);
            this.btnFile1.Name = "btnFile1";
            this.btnFile1.Size = new System.Drawing.Size(94, 35);
            this.btnFile1.TabIndex = 0;
            this.btnFile1.Text = "File 1";
            this.btnFile1.UseVisualStyleBackColor = true;
            this.btnFile1.Click += new System.EventHandler(this.btnFile1_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblFile5);
            this.groupBox1.Controls.Add(this.lblFile3);
            this.groupBox1.Controls.Add(this.lblFile4);
            this.groupBox1.Controls.Add(this.lblFile2);
            this.groupBox1.Controls.Add(this.lblFile1);
            this.groupBox1.Controls.Add(this.btnFile7);
            this.groupBox1.Controls.Add(this.btnFile6);
            this.groupBox1.Controls.Add(this.btnFile5);
            this.groupBox1.Controls.Add(this.btnFile4);
            this.groupBox1.Controls.Add(this.btnFile3);
            this.groupBox1.Controls.Add(this.btnFile2);
            this.groupBox1.Controls.Add(this.btnFile1);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(1028, 404);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Chọn file PDF để nối - select PDF files to merge (max 7)";
            // 
            // lblFile5
            // 
            this.lblFile5.AutoSize = true;
            this.lblFile5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblFile5.Location = new System.Drawing.Point(133, 248);
            this.lblFile5.Name = "lblFile5";
            this.lblFile5.Size = new System.Drawing.Size(0, 16);
            this.lblFile5.TabIndex = 1;
            // 
            // lblFile3
            // 
            this.lblFile3.AutoSize = true;
            this.lblFile3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblFile3.Location = new System.Drawing.Point(133, 144);
            this.lblFile3.Name = "lblFile3";
            this.lblFile3.Size = new System.Drawing.Size(0, 16);
            this.lblFile3.TabIndex = 1;
            // 
            // lblFile4
            // 
            this.lblFile4.AutoSize = true;
            this.lblFile4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblFile4.Location = new System.Drawing.Point(133, 196);
            this.lblFile4.Name = "lblFile4";
            this.lblFile4.Size = new System.Drawing.Size(0, 16);
            this.lblFile4.TabIndex = 1;
            // 
            // lblFile2
            // 
            this.lblFile2.AutoSize = true;
            this.lblFile2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblFile2.Location = new System.Drawing.Point(133, 92);
            this.lblFile2.Name = "lblFile2";
            this.lblFile2.Size = new System.Drawing.Size(0, 16);
            this.lblFile2.TabIndex = 1;
            // 
            // lblFile1
            // 
            this.lblFile1.AutoSize = true;
            this.lblFile1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lblFile1.Location = new System.Drawing.Point(133, 41);
            this.lblFile1.Name = "lblFile1";
            this.lblFile1.Size = new System.Drawing.Size(0, 16);
            this.lblFile1.TabIndex = 1;
            // 
            // btnFile5
            // 
            this.btnFile5.Location = new System.Drawing.Point(20, 237);
            this.btnFile5.Name = "btnFile5";
            this.btnFile5.Size = new System.Drawing.Size(94, 35);
            this.btnFile5.TabIndex = 0;
            this.btnFile5.Text = "File 5";
            this.btnFile5.UseVisualStyleBackColor = true;
            this.btnFile5.Visible = false;
            this.btnFile5.Click += new System.EventHandler(this.btnFile5_Click);
            // 
            // btnFile4
            // 
            this.btnFile4.Location = new System.Drawing.Point(20, 185);
            this.btnFile4.Name = "btnFile4";
            this.btnFile4.Size = new System.Drawing.Size(94, 35);
            this.btnFile4.TabIndex = 0;
            this.btnFile4.Text = "File 4";
            this.btnFile4.UseVisualStyleBackColor = true;
            this.btnFile4.Visible = false;
            this.btnFile4.Click += new System.EventHandler(this.btnFile4_Click);
            // 
            // btnFile3
            // 
            this.btnFile3.Location = new System.Drawing.Point(20, 133);
            this.btnFile3.Name = "btnFile3";
            this.btnFile3.Size = new System.Drawing.Size(94, 35);
            this.btnFile3.TabIndex = 0;
            this.btnFile3.Text = "File 3";
            this.btnFile3.UseVisualStyleBackColor = true;
            this.btnFile3.Visible = false;
            this.btnFile3.Click += new System.EventHandler(this.btnFile3_Click);
            // 
            // btnFile2
            // 
            this.btnFile2.Location = new System.Drawing.Point(20, 81);
            this.btnFile2.Name = "btnFile2";
            this.btnFile2.Size = new System.Drawing.Size(94, 35);
            this.btnFile2.TabIndex = 0;
            this.btnFile2.Text = "File 2";
            this.btnFile2.UseVisualStyleBackColor = true;
            this.btnFile2.Visible = false;
            this.btnFile2.Click += new System.EventHandler(this.btnFile2_Click);
            // 
            // btnMerge
            // 
            this.btnMerge.Enabled = false;
            this.btnMerge.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.btnMerge.Location = new System.Drawing.Point(23, 443);
            this.btnMerge.Name = "btnMerge";
            this.btnMerge.Size = new System.Drawing.Size(202, 53);
            this.btnMerge.TabIndex = 2;
            this.btnMerge.Text = "Nối file - Merge files";
            this.btnMerge.UseVisualStyleBackColor = true;
            this.btnMerge.Click += new System.EventHandler(this.btnMerge_Click);
            // 
            // lblTargetFile
            // 
            this.lblTargetFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.lblTargetFile.Location = new System.Drawing.Point(139, 443);
            this.lblTargetFile.Name = "lblTargetFile";
            this.lblTargetFile.Size = new System.Drawing.Size(839, 87);
            this.lblTargetFile.TabIndex = 3;
            // 
            // pbLogo
            // 
            this.pbLogo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbLogo.Location = new System.Drawing.Point(1005, 443);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(84, 81);
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLogo.TabIndex = 18;
            this.pbLogo.TabStop = false;
            this.pbLogo.Click += new System.EventHandler(this.pbLogo_Click);
            // 
            // pbFolder
            // 
            this.pbFolder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbFolder.Location = new System.Drawing.Point(64, 475);
            this.pbFolder.Name = "pbFolder";
            this.pbFolder.Size = new System.Drawing.Size(53, 53);
            this.pbFolder.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbFolder.TabIndex = 25;
            this.pbFolder.TabStop = false;
            this.pbFolder.Visible = false;
            this.pbFolder.Click += new System.EventHandler(this.pbFolder_Click);
            // 
            // pbHelp
            // 
            this.pbHelp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbHelp.Image = ((System.Drawing.Image)(resources.GetObject("pbHelp.Image")));
            this.pbHelp.Location = new System.Drawing.Point(1046, 18);
            this.pbHelp.Name = "pbHelp";
            this.pbHelp.Size = new System.Drawing.Size(52, 51);
            this.pbHelp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbHelp.TabIndex = 26;
            this.pbHelp.TabStop = false;
            this.pbHelp.Click += new System.EventHandler(this.pbHelp_Click);
            // 
            // btnFile6
            // 
            this.btnFile6.Location = new System.Drawing.Point(20, 293);
            this.btnFile6.Name = "btnFile6";
            this.btnFile6.Size = new System.Drawing.Size(94, 35);
            this.btnFile6.TabIndex = 0;
            this.btnFile6.Text = "File 6";
            this.btnFile6.UseVisualStyleBackColor = true;
            this.btnFile6.Visible = false;
            this.btnFile6.Click += new System.EventHandler(this.btnFile6_Click);
            // 
            // btnFile7
            // 
            this.btnFile7.Location = new System.Drawing.Point(20, 353);
            this.btnFile7.Name = "btnFile7";
            this.btnFile7.Size = new System.Drawing.Size(94, 35);
            this.btnFile7.TabIndex = 0;
            this.btnFile7.Text = "File 7";
            this.btnFile7.UseVisualStyleBackColor = true;
            this.btnFile7.Visible = false;
            this.btnFile7.Click += new System.EventHandler(this.btnFile7_Click);
            // 
            // frmPdfMerge
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(1110, 553);
            this.Controls.Add(this.pbHelp);
            this.Controls.Add(this.btnMerge);
            this.Controls.Add(this.pbFolder);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.lblTargetFile);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPdfMerge";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Nối nhiều file PDF - Merging multiple PDF files";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPdfMerge_Closing);
            this.Load += new System.EventHandler(this.frmPdfMerge_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFolder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbHelp)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnFile1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lblFile5;
        private System.Windows.Forms.Label lblFile3;
        private System.Windows.Forms.Label lblFile4;
        private System.Windows.Forms.Label lblFile2;
        private System.Windows.Forms.Label lblFile1;
        private System.Windows.Forms.Label lblFile6;
        private System.Windows.Forms.Label lblFile7;
        private System.Windows.Forms.Button btnFile5;
        private System.Windows.Forms.Button btnFile4;
        private System.Windows.Forms.Button btnFile3;
        private System.Windows.Forms.Button btnFile2;
        private System.Windows.Forms.Button btnMerge;
        private System.Windows.Forms.Label lblTargetFile;
        private System.Windows.Forms.PictureBox pbLogo;
        private System.Windows.Forms.PictureBox pbFolder;
        private System.Windows.Forms.PictureBox pbHelp;
        private System.Windows.Forms.Button btnFile7;
        private System.Windows.Forms.Button btnFile6;
    }
}
