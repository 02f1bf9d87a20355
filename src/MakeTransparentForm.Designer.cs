using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace drasaTro
{
    partial class MakeTransparentForm
    {
        private IContainer components = null;
        private TabControl tabControl1;
        private TabPage tabManualTransparent;
        private TabPage tabAutoTransparent;
        private Panel previewPanel;
        private PictureBox pbPreview;
        private Label label1;
        private Button btnOk;
        private Button btnCancel;
        private Panel topPanel;
        private Button btnReset;
        private Label lblToleranceValue;
        private TrackBar trackTolerance;
        private Label lblTolerance;
        private CheckBox chkMatchOuterOnly;
        private Label lblZoomValue;
        private TrackBar trackZoom;
        private Label lblZoom;

        private PictureBox pbPreviewAuto;

        private Button btnOkAuto;
        private Timer timerAutoTransparent;
        private Label lblProcessStatus;
        private Button btnCancelAuto;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MakeTransparentForm));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabAutoTransparent = new System.Windows.Forms.TabPage();
            this.btnCancelAuto = new System.Windows.Forms.Button();
            this.lblProcessStatus = new System.Windows.Forms.Label();
            this.btnOkAuto = new System.Windows.Forms.Button();
            this.pbPreviewAuto = new System.Windows.Forms.PictureBox();
            this.tabManualTransparent = new System.Windows.Forms.TabPage();
            this.previewPanel = new System.Windows.Forms.Panel();
            this.pbPreview = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.topPanel = new System.Windows.Forms.Panel();
            this.btnReset = new System.Windows.Forms.Button();
            this.lblToleranceValue = new System.Windows.Forms.Label();
            this.trackTolerance = new System.Windows.Forms.TrackBar();
            this.lblTolerance = new System.Windows.Forms.Label();
            this.chkMatchOuterOnly = new System.Windows.Forms.CheckBox();
            this.lblZoomValue = new System.Windows.Forms.Label();
            this.trackZoom = new System.Windows.Forms.TrackBar();
            this.lblZoom = new System.Windows.Forms.Label();
            this.timerAutoTransparent = new System.Windows.Forms.Timer(this.components);
            this.tabControl1.SuspendLayout();
            this.tabAutoTransparent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreviewAuto)).BeginInit();
            this.tabManualTransparent.SuspendLayout();
            this.previewPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).BeginInit();
            this.topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackTolerance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackZoom)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabAutoTransparent);
            this.tabControl1.Controls.Add(this.tabManualTransparent);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(745, 627);
            this.tabControl1.TabIndex = 0;
            // 
            // tabAutoTransparent
            // 
            this.tabAutoTransparent.Controls.Add(this.btnCancelAuto);
            this.tabAutoTransparent.Controls.Add(this.lblProcessStatus);
            this.tabAutoTransparent.Controls.Add(this.btnOkAuto);
            this.tabAutoTransparent.Controls.Add(this.pbPreviewAuto);
            this.tabAutoTransparent.Location = new System.Drawing.Point(4, 24);
            this.tabAutoTransparent.Name = "tabAutoTransparent";
            this.tabAutoTransparent.Padding = new System.Windows.Forms.Padding(3);
            this.tabAutoTransparent.Size = new System.Drawing.Size(737, 599);
            this.tabAutoTransparent.TabIndex = 1;
            this.tabAutoTransparent.Text = "Auto Transparent";
            this.tabAutoTransparent.UseVisualStyleBackColor = true;
            // 
            // btnCancelAuto
            // 
            this.btnCancelAuto.Location = new System.Drawing.Point(634, 82);
            this.btnCancelAuto.Name = "btnCancelAuto";
            this.btnCancelAuto.Size = new System.Drawing.Size(73, 28);
            this.btnCancelAuto.TabIndex = 12;
            this.btnCancelAuto.Text = "Cancel";
            this.btnCancelAuto.UseVisualStyleBackColor = true;
            this.btnCancelAuto.Visible = false;
            // 
            // lblProcessStatus
            // 
            this.lblProcessStatus.AutoSize = true;
            this.lblProcessStatus.Location = new System.Drawing.Point(505, 22);
            this.lblProcessStatus.Name = "lblProcessStatus";
            this.lblProcessStatus.Size = new System.Drawing.Size(41, 15);
            this.lblProcessStatus.TabIndex = 11;
            this.lblProcessStatus.Text = "Status";
            // 
            // btnOkAuto
            // 
            this.btnOkAuto.Location = new System.Drawing.Point(508, 82);
            this.btnOkAuto.Name = "btnOkAuto";
            this.btnOkAuto.Size = new System.Drawing.Size(82, 28);
            this.btnOkAuto.TabIndex = 10;
            this.btnOkAuto.Text = "OK";
            this.btnOkAuto.UseVisualStyleBackColor = true;
            this.btnOkAuto.Visible = false;
            // 
            // pbPreviewAuto
            // 
            this.pbPreviewAuto.Location = new System.Drawing.Point(0, 0);
            this.pbPreviewAuto.Name = "pbPreviewAuto";
            this.pbPreviewAuto.Size = new System.Drawing.Size(480, 480);
            this.pbPreviewAuto.TabIndex = 1;
            this.pbPreviewAuto.TabStop = false;
            // 
            // tabManualTransparent
            // 
            this.tabManualTransparent.Controls.Add(this.previewPanel);
            this.tabManualTransparent.Controls.Add(this.topPanel);
            this.tabManualTransparent.Location = new System.Drawing.Point(4, 24);
            this.tabManualTransparent.Name = "tabManualTransparent";
            this.tabManualTransparent.Padding = new System.Windows.Forms.Padding(3);
            this.tabManualTransparent.Size = new System.Drawing.Size(737, 599);
            this.tabManualTransparent.TabIndex = 0;
            this.tabManualTransparent.Text = "Manual Transparent";
            this.tabManualTransparent.UseVisualStyleBackColor = true;
            // 
            // previewPanel
            // 
            this.previewPanel.AutoScroll = true;
            this.previewPanel.Controls.Add(this.pbPreview);
            this.previewPanel.Controls.Add(this.label1);
            this.previewPanel.Controls.Add(this.btnOk);
            this.previewPanel.Controls.Add(this.btnCancel);
            this.previewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.previewPanel.Location = new System.Drawing.Point(3, 101);
            this.previewPanel.Name = "previewPanel";
            this.previewPanel.Size = new System.Drawing.Size(731, 495);
            this.previewPanel.TabIndex = 3;
            // 
            // pbPreview
            // 
            this.pbPreview.Location = new System.Drawing.Point(10, 10);
            this.pbPreview.Name = "pbPreview";
            this.pbPreview.Size = new System.Drawing.Size(480, 480);
            this.pbPreview.TabIndex = 0;
            this.pbPreview.TabStop = false;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Silver;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(497, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 145);
            this.label1.TabIndex = 11;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(519, 192);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(72, 28);
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(628, 192);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(73, 28);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // topPanel
            // 
            this.topPanel.Controls.Add(this.btnReset);
            this.topPanel.Controls.Add(this.lblToleranceValue);
            this.topPanel.Controls.Add(this.trackTolerance);
            this.topPanel.Controls.Add(this.lblTolerance);
            this.topPanel.Controls.Add(this.chkMatchOuterOnly);
            this.topPanel.Controls.Add(this.lblZoomValue);
            this.topPanel.Controls.Add(this.trackZoom);
            this.topPanel.Controls.Add(this.lblZoom);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(3, 3);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(731, 98);
            this.topPanel.TabIndex = 2;
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(598, 10);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(62, 28);
            this.btnReset.TabIndex = 8;
            this.btnReset.Text = "Reset";
            this.btnReset.UseVisualStyleBackColor = true;
            // 
            // lblToleranceValue
            // 
            this.lblToleranceValue.AutoSize = true;
            this.lblToleranceValue.Location = new System.Drawing.Point(531, 51);
            this.lblToleranceValue.Name = "lblToleranceValue";
            this.lblToleranceValue.Size = new System.Drawing.Size(25, 15);
            this.lblToleranceValue.TabIndex = 7;
            this.lblToleranceValue.Text = "0%";
            // 
            // trackTolerance
            // 
            this.trackTolerance.Location = new System.Drawing.Point(296, 50);
            this.trackTolerance.Maximum = 50;
            this.trackTolerance.Name = "trackTolerance";
            this.trackTolerance.Size = new System.Drawing.Size(233, 45);
            this.trackTolerance.TabIndex = 6;
            this.trackTolerance.TickFrequency = 5;
            this.trackTolerance.Value = 2;
            // 
            // lblTolerance
            // 
            this.lblTolerance.AutoSize = true;
            this.lblTolerance.Location = new System.Drawing.Point(225, 54);
            this.lblTolerance.Name = "lblTolerance";
            this.lblTolerance.Size = new System.Drawing.Size(65, 15);
            this.lblTolerance.TabIndex = 5;
            this.lblTolerance.Text = "Tolerance:";
            // 
            // chkMatchOuterOnly
            // 
            this.chkMatchOuterOnly.AutoSize = true;
            this.chkMatchOuterOnly.Location = new System.Drawing.Point(15, 52);
            this.chkMatchOuterOnly.Name = "chkMatchOuterOnly";
            this.chkMatchOuterOnly.Size = new System.Drawing.Size(145, 19);
            this.chkMatchOuterOnly.TabIndex = 4;
            this.chkMatchOuterOnly.Text = "Match Outer Only (bg)";
            this.chkMatchOuterOnly.UseVisualStyleBackColor = true;
            // 
            // lblZoomValue
            // 
            this.lblZoomValue.AutoSize = true;
            this.lblZoomValue.Location = new System.Drawing.Point(384, 15);
            this.lblZoomValue.Name = "lblZoomValue";
            this.lblZoomValue.Size = new System.Drawing.Size(39, 15);
            this.lblZoomValue.TabIndex = 3;
            this.lblZoomValue.Text = "100%";
            // 
            // trackZoom
            // 
            this.trackZoom.Location = new System.Drawing.Point(61, 9);
            this.trackZoom.Maximum = 100;
            this.trackZoom.Minimum = 10;
            this.trackZoom.Name = "trackZoom";
            this.trackZoom.Size = new System.Drawing.Size(317, 45);
            this.trackZoom.TabIndex = 2;
            this.trackZoom.TickFrequency = 10;
            this.trackZoom.Value = 50;
            // 
            // lblZoom
            // 
            this.lblZoom.AutoSize = true;
            this.lblZoom.Location = new System.Drawing.Point(12, 15);
            this.lblZoom.Name = "lblZoom";
            this.lblZoom.Size = new System.Drawing.Size(42, 15);
            this.lblZoom.TabIndex = 1;
            this.lblZoom.Text = "Zoom:";
            // 
            // timerAutoTransparent
            // 
            this.timerAutoTransparent.Interval = 1000;
            // 
            // MakeTransparentForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.ClientSize = new System.Drawing.Size(745, 627);
            this.Controls.Add(this.tabControl1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "MakeTransparentForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Make a transparent background image";
            this.tabControl1.ResumeLayout(false);
            this.tabAutoTransparent.ResumeLayout(false);
            this.tabAutoTransparent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreviewAuto)).EndInit();
            this.tabManualTransparent.ResumeLayout(false);
            this.previewPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).EndInit();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackTolerance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackZoom)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
