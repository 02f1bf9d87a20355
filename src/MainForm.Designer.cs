using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Management;
using System.Security.Principal;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Net.Http;
using PdfiumViewer;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;

namespace drasaTro
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region InitializeComponent

		/// <summary>
		/// The fill-docked page view is added to Controls first, so it docks last and fills the
		/// space the edge panels leave.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.miFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileNew = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileRecentFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepFile1 = new System.Windows.Forms.ToolStripSeparator();
            this.miFileSave = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepFileBeforeGrayscale = new System.Windows.Forms.ToolStripSeparator();
            this.miFileConvertGrayscale = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepFileAfterGrayscale = new System.Windows.Forms.ToolStripSeparator();
            this.miFileLocateCurrent = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileOpenTempFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepFile3 = new System.Windows.Forms.ToolStripSeparator();
            this.miFileAppend = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileAppendPdf = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileAppendImages = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileAppendBlank = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileMergePdfs = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepFileMerge = new System.Windows.Forms.ToolStripSeparator();
            this.miFileProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileSecurity = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepFile4 = new System.Windows.Forms.ToolStripSeparator();
            this.miFileClose = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.miEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.miEditUndo = new System.Windows.Forms.ToolStripMenuItem();
            this.miEditRedo = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepEdit1 = new System.Windows.Forms.ToolStripSeparator();
            this.miEditSelectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.miEditDeselectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepEdit2 = new System.Windows.Forms.ToolStripSeparator();
            this.miEditCropSelection = new System.Windows.Forms.ToolStripMenuItem();
            this.miEditDeleteSelPages = new System.Windows.Forms.ToolStripMenuItem();
            this.miView = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewZoomToFit = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewZoomToWidth = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewActualSize = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepView1 = new System.Windows.Forms.ToolStripSeparator();
            this.miViewMode = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewModeSinglePage = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewModeContinuous = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewModeTwoPages = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewFullScreen = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepView2 = new System.Windows.Forms.ToolStripSeparator();
            this.miViewPanels = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewPanelsThumbnails = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewPanelsBookmarks = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewPanelsComments = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewToolbar = new System.Windows.Forms.ToolStripMenuItem();
            this.miPage = new System.Windows.Forms.ToolStripMenuItem();
            this.miPageInsertPdf = new System.Windows.Forms.ToolStripMenuItem();
            this.miPageInsertImages = new System.Windows.Forms.ToolStripMenuItem();
            this.miPageInsertBlank = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepPageAfterInsertBlank = new System.Windows.Forms.ToolStripSeparator();
            this.miPageAppendPdf = new System.Windows.Forms.ToolStripMenuItem();
            this.miPageAppendImages = new System.Windows.Forms.ToolStripMenuItem();
            this.miPageAppendBlank = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepPageInsert = new System.Windows.Forms.ToolStripSeparator();
            this.miPageMovePages = new System.Windows.Forms.ToolStripMenuItem();
            this.miPageDeleteCurPage = new System.Windows.Forms.ToolStripMenuItem();
            this.miPageExtractPages = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepPage1 = new System.Windows.Forms.ToolStripSeparator();
            this.miPageSplitPdf = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepPage2 = new System.Windows.Forms.ToolStripSeparator();
            this.miPageConvertGrayscale = new System.Windows.Forms.ToolStripMenuItem();
            this.miTools = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsEraseRegion = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsFreehandDraw = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsInsertText = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsInsertImage = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsMakeTransparent = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepTools1 = new System.Windows.Forms.ToolStripSeparator();
            this.miToolsAnnotations = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsAnnHighlight = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsAnnUnderline = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsAnnStrikeout = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsAnnStickyNote = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsAnnTextBox = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsShapes = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsShapesRect = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsShapesEllipse = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsShapesArrow = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepTools2 = new System.Windows.Forms.ToolStripSeparator();
            this.miToolsRedact = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsRedactMark = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsRedactApply = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsRedactRemMeta = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsOcr = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsOcrCurPage = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsOcrAllPages = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepTools3 = new System.Windows.Forms.ToolStripSeparator();
            this.miToolsHeaderFooter = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsWatermark = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsPageNumbering = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepTools4 = new System.Windows.Forms.ToolStripSeparator();
            this.miToolsFindText = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepTools5 = new System.Windows.Forms.ToolStripSeparator();
            this.miToolsConvertBw = new System.Windows.Forms.ToolStripMenuItem();
            this.miHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.miHelpUserGuide = new System.Windows.Forms.ToolStripMenuItem();
            this.miHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSepHelp1 = new System.Windows.Forms.ToolStripSeparator();
            this.miHelpRegister = new System.Windows.Forms.ToolStripMenuItem();
            this.miHelpPaidFeatures = new System.Windows.Forms.ToolStripMenuItem();
            this.miToolsTextEditMode = new System.Windows.Forms.ToolStripMenuItem();
            this.txtDebug = new System.Windows.Forms.TextBox();
            this.leftPanel = new System.Windows.Forms.Panel();
            this.cbNameCardTop = new System.Windows.Forms.CheckBox();
            this.cbNameCardBottom = new System.Windows.Forms.CheckBox();
            this.btnShowNameCard = new System.Windows.Forms.Button();
            this.btnSaveNameCard = new System.Windows.Forms.Button();
            this.lblAlwaysOnTop = new System.Windows.Forms.Label();
            this.lblHelp = new System.Windows.Forms.Label();
            this.mainImageScrollPanel = new drasaTro.MainImageScrollPanel();
            this.pbMain = new System.Windows.Forms.PictureBox();
            this.pnlMainTextHandle = new System.Windows.Forms.Panel();
            this.btnMainOverlayCommit = new System.Windows.Forms.Button();
            this.btnMainOverlayCancel = new System.Windows.Forms.Button();
            this.pnlCropHandle = new System.Windows.Forms.Panel();
            this.btnCropOverlayCommit = new System.Windows.Forms.Button();
            this.btnCropOverlayCancel = new System.Windows.Forms.Button();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tssMenuOrSuggestion = new System.Windows.Forms.ToolStripStatusLabel();
            this.tspConvertProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.tssRectSize = new System.Windows.Forms.ToolStripStatusLabel();
            this.wbMarketing = new System.Windows.Forms.WebBrowser();
            this.imageListPanel = new System.Windows.Forms.Panel();
            this.lbImages = new drasaTro.ThumbnailListBox();
            this.rightPanel = new System.Windows.Forms.Panel();
            this.mainEditToolPanel = new System.Windows.Forms.Panel();
            this.lblToolbar = new System.Windows.Forms.Label();
            this.btnMainZoomFit = new System.Windows.Forms.Button();
            this.btnMainEraseTool = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.panelMainBgColor = new System.Windows.Forms.Panel();
            this.btnMainEyedropBg = new System.Windows.Forms.Button();
            this.btnMainBrushTool = new System.Windows.Forms.Button();
            this.panelMainBrushColor = new System.Windows.Forms.Panel();
            this.btnMainEyedropBrush = new System.Windows.Forms.Button();
            this.btnMainTextTool = new System.Windows.Forms.Button();
            this.panelMainFontColor = new System.Windows.Forms.Panel();
            this.btnMainEyedropFont = new System.Windows.Forms.Button();
            this.cmbMainFontFamily = new System.Windows.Forms.ComboBox();
            this.nudMainFontSize = new System.Windows.Forms.NumericUpDown();
            this.btnMainBold = new System.Windows.Forms.Button();
            this.btnMainItalic = new System.Windows.Forms.Button();
            this.btnMainUnderline = new System.Windows.Forms.Button();
            this.btnMakeTransparent = new System.Windows.Forms.Button();
            this.btnMainInsertImage = new System.Windows.Forms.Button();
            this.btnMainZoomActual = new System.Windows.Forms.Button();
            this.btnMainPickBgColor = new System.Windows.Forms.Button();
            this.btnMainPickFontColor = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.menuStrip1.SuspendLayout();
            this.mainImageScrollPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbMain)).BeginInit();
            this.pbMain.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.imageListPanel.SuspendLayout();
            this.mainEditToolPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMainFontSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFile,
            this.miEdit,
            this.miView,
            this.miPage,
            this.miTools,
            this.miHelp});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1229, 24);
            this.menuStrip1.TabIndex = 18;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // miFile
            // 
            this.miFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFileNew,
            this.miFileOpen,
            this.miFileRecentFiles,
            this.tsSepFile1,
            this.miFileSave,
            this.miFileSaveAs,
            this.tsSepFileBeforeGrayscale,
            this.miFileConvertGrayscale,
            this.tsSepFileAfterGrayscale,
            this.miFileLocateCurrent,
            this.miFileOpenTempFolder,
            this.tsSepFile3,
            this.miFileAppend,
            this.miFileMergePdfs,
            this.tsSepFileMerge,
            this.miFileProperties,
            this.miFileSecurity,
            this.tsSepFile4,
            this.miFileClose,
            this.miFileExit});
            this.miFile.Name = "miFile";
            this.miFile.Size = new System.Drawing.Size(37, 20);
            this.miFile.Text = "&File";
            // 
            // miFileNew
            // 
            this.miFileNew.Name = "miFileNew";
            this.miFileNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.miFileNew.Size = new System.Drawing.Size(204, 22);
            this.miFileNew.Text = "&New";
            // 
            // miFileOpen
            // 
            this.miFileOpen.Name = "miFileOpen";
            this.miFileOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.miFileOpen.Size = new System.Drawing.Size(204, 22);
            this.miFileOpen.Text = "&Open...";
            // 
            // miFileRecentFiles
            // 
            this.miFileRecentFiles.Name = "miFileRecentFiles";
            this.miFileRecentFiles.Size = new System.Drawing.Size(204, 22);
            this.miFileRecentFiles.Text = "Recent &Files";
            // 
            // tsSepFile1
            // 
            this.tsSepFile1.Name = "tsSepFile1";
            this.tsSepFile1.Size = new System.Drawing.Size(201, 6);
            // 
            // miFileSave
            // 
            this.miFileSave.Name = "miFileSave";
            this.miFileSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.miFileSave.Size = new System.Drawing.Size(204, 22);
            this.miFileSave.Text = "&Save";
            // 
            // miFileSaveAs
            // 
            this.miFileSaveAs.Name = "miFileSaveAs";
            this.miFileSaveAs.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.S)));
            this.miFileSaveAs.Size = new System.Drawing.Size(204, 22);
            this.miFileSaveAs.Text = "Save &As...";
            // 
            // tsSepFileBeforeGrayscale
            // 
            this.tsSepFileBeforeGrayscale.Name = "tsSepFileBeforeGrayscale";
            this.tsSepFileBeforeGrayscale.Size = new System.Drawing.Size(201, 6);
            // 
            // miFileConvertGrayscale
            // 
            this.miFileConvertGrayscale.Name = "miFileConvertGrayscale";
            this.miFileConvertGrayscale.Size = new System.Drawing.Size(204, 22);
            this.miFileConvertGrayscale.Text = "Convert file to &Grayscale";
            // 
            // tsSepFileAfterGrayscale
            // 
            this.tsSepFileAfterGrayscale.Name = "tsSepFileAfterGrayscale";
            this.tsSepFileAfterGrayscale.Size = new System.Drawing.Size(201, 6);
            // 
            // miFileLocateCurrent
            // 
            this.miFileLocateCurrent.Name = "miFileLocateCurrent";
            this.miFileLocateCurrent.Size = new System.Drawing.Size(204, 22);
            this.miFileLocateCurrent.Text = "&Locate current file";
            // 
            // miFileOpenTempFolder
            // 
            this.miFileOpenTempFolder.Name = "miFileOpenTempFolder";
            this.miFileOpenTempFolder.Size = new System.Drawing.Size(204, 22);
            this.miFileOpenTempFolder.Text = "Open &temp image folder";
            // 
            // tsSepFile3
            // 
            this.tsSepFile3.Name = "tsSepFile3";
            this.tsSepFile3.Size = new System.Drawing.Size(201, 6);
            // 
            // miFileAppend
            // 
            this.miFileAppend.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFileAppendPdf,
            this.miFileAppendImages,
            this.miFileAppendBlank});
            this.miFileAppend.Name = "miFileAppend";
            this.miFileAppend.Size = new System.Drawing.Size(204, 22);
            this.miFileAppend.Text = "&Append...";
            // 
            // miFileAppendPdf
            // 
            this.miFileAppendPdf.Name = "miFileAppendPdf";
            this.miFileAppendPdf.Size = new System.Drawing.Size(234, 22);
            this.miFileAppendPdf.Text = "Pages from another &PDF file...";
            // 
            // miFileAppendImages
            // 
            this.miFileAppendImages.Name = "miFileAppendImages";
            this.miFileAppendImages.Size = new System.Drawing.Size(234, 22);
            this.miFileAppendImages.Text = "Pages from other &image files...";
            // 
            // miFileAppendBlank
            // 
            this.miFileAppendBlank.Name = "miFileAppendBlank";
            this.miFileAppendBlank.Size = new System.Drawing.Size(234, 22);
            this.miFileAppendBlank.Text = "A &blank page";
            // 
            // miFileMergePdfs
            // 
            this.miFileMergePdfs.Name = "miFileMergePdfs";
            this.miFileMergePdfs.Size = new System.Drawing.Size(204, 22);
            this.miFileMergePdfs.Text = "&Merge PDF Files...";
            // 
            // tsSepFileMerge
            // 
            this.tsSepFileMerge.Name = "tsSepFileMerge";
            this.tsSepFileMerge.Size = new System.Drawing.Size(201, 6);
            // 
            // miFileProperties
            // 
            this.miFileProperties.Name = "miFileProperties";
            this.miFileProperties.Size = new System.Drawing.Size(204, 22);
            this.miFileProperties.Text = "P&roperties...";
            // 
            // miFileSecurity
            // 
            this.miFileSecurity.Name = "miFileSecurity";
            this.miFileSecurity.Size = new System.Drawing.Size(204, 22);
            this.miFileSecurity.Text = "Sec&urity (*)";
            // 
            // tsSepFile4
            // 
            this.tsSepFile4.Name = "tsSepFile4";
            this.tsSepFile4.Size = new System.Drawing.Size(201, 6);
            // 
            // miFileClose
            // 
            this.miFileClose.Name = "miFileClose";
            this.miFileClose.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.W)));
            this.miFileClose.Size = new System.Drawing.Size(204, 22);
            this.miFileClose.Text = "&Close";
            // 
            // miFileExit
            // 
            this.miFileExit.Name = "miFileExit";
            this.miFileExit.Size = new System.Drawing.Size(204, 22);
            this.miFileExit.Text = "E&xit";
            // 
            // miEdit
            // 
            this.miEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miEditUndo,
            this.miEditRedo,
            this.tsSepEdit1,
            this.miEditSelectAll,
            this.miEditDeselectAll,
            this.tsSepEdit2,
            this.miEditCropSelection,
            this.miEditDeleteSelPages});
            this.miEdit.Name = "miEdit";
            this.miEdit.Size = new System.Drawing.Size(39, 20);
            this.miEdit.Text = "&Edit";
            // 
            // miEditUndo
            // 
            this.miEditUndo.Name = "miEditUndo";
            this.miEditUndo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
            this.miEditUndo.Size = new System.Drawing.Size(188, 22);
            this.miEditUndo.Text = "&Undo";
            // 
            // miEditRedo
            // 
            this.miEditRedo.Name = "miEditRedo";
            this.miEditRedo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Y)));
            this.miEditRedo.Size = new System.Drawing.Size(188, 22);
            this.miEditRedo.Text = "&Redo";
            // 
            // tsSepEdit1
            // 
            this.tsSepEdit1.Name = "tsSepEdit1";
            this.tsSepEdit1.Size = new System.Drawing.Size(185, 6);
            // 
            // miEditSelectAll
            // 
            this.miEditSelectAll.Name = "miEditSelectAll";
            this.miEditSelectAll.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
            this.miEditSelectAll.Size = new System.Drawing.Size(188, 22);
            this.miEditSelectAll.Text = "Select &All";
            // 
            // miEditDeselectAll
            // 
            this.miEditDeselectAll.Name = "miEditDeselectAll";
            this.miEditDeselectAll.Size = new System.Drawing.Size(188, 22);
            this.miEditDeselectAll.Text = "&Deselect All";
            // 
            // tsSepEdit2
            // 
            this.tsSepEdit2.Name = "tsSepEdit2";
            this.tsSepEdit2.Size = new System.Drawing.Size(185, 6);
            // 
            // miEditCropSelection
            // 
            this.miEditCropSelection.Name = "miEditCropSelection";
            this.miEditCropSelection.Size = new System.Drawing.Size(188, 22);
            this.miEditCropSelection.Text = "&Crop Selection";
            // 
            // miEditDeleteSelPages
            // 
            this.miEditDeleteSelPages.Name = "miEditDeleteSelPages";
            this.miEditDeleteSelPages.Size = new System.Drawing.Size(188, 22);
            this.miEditDeleteSelPages.Text = "Delete Selected &Pages";
            // 
            // miView
            // 
            this.miView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewZoomToFit,
            this.miViewZoomToWidth,
            this.miViewActualSize,
            this.tsSepView1,
            this.miViewMode,
            this.miViewFullScreen,
            this.tsSepView2,
            this.miViewPanels,
            this.miViewToolbar});
            this.miView.Name = "miView";
            this.miView.Size = new System.Drawing.Size(44, 20);
            this.miView.Text = "&View";
            // 
            // miViewZoomToFit
            // 
            this.miViewZoomToFit.Name = "miViewZoomToFit";
            this.miViewZoomToFit.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.ShiftKey | System.Windows.Forms.Keys.Control) 
            | System.Windows.Forms.Keys.Space)));
            this.miViewZoomToFit.Size = new System.Drawing.Size(195, 22);
            this.miViewZoomToFit.Text = "Zoom to &Fit";
            // 
            // miViewZoomToWidth
            // 
            this.miViewZoomToWidth.Name = "miViewZoomToWidth";
            this.miViewZoomToWidth.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.LButton) 
            | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.ShiftKey) 
            | System.Windows.Forms.Keys.Space)));
            this.miViewZoomToWidth.Size = new System.Drawing.Size(195, 22);
            this.miViewZoomToWidth.Text = "Zoom to &Width";
            // 
            // miViewActualSize
            // 
            this.miViewActualSize.Name = "miViewActualSize";
            this.miViewActualSize.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.LButton) 
            | System.Windows.Forms.Keys.ShiftKey) 
            | System.Windows.Forms.Keys.Space)));
            this.miViewActualSize.Size = new System.Drawing.Size(195, 22);
            this.miViewActualSize.Text = "Zoom to &100%";
            // 
            // tsSepView1
            // 
            this.tsSepView1.Name = "tsSepView1";
            this.tsSepView1.Size = new System.Drawing.Size(192, 6);
            // 
            // miViewMode
            // 
            this.miViewMode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewModeSinglePage,
            this.miViewModeContinuous,
            this.miViewModeTwoPages});
            this.miViewMode.Name = "miViewMode";
            this.miViewMode.Size = new System.Drawing.Size(195, 22);
            this.miViewMode.Text = "View &Mode";
            // 
            // miViewModeSinglePage
            // 
            this.miViewModeSinglePage.CheckOnClick = true;
            this.miViewModeSinglePage.Name = "miViewModeSinglePage";
            this.miViewModeSinglePage.Size = new System.Drawing.Size(136, 22);
            this.miViewModeSinglePage.Text = "&Single Page";
            // 
            // miViewModeContinuous
            // 
            this.miViewModeContinuous.CheckOnClick = true;
            this.miViewModeContinuous.Name = "miViewModeContinuous";
            this.miViewModeContinuous.Size = new System.Drawing.Size(136, 22);
            this.miViewModeContinuous.Text = "&Continuous";
            // 
            // miViewModeTwoPages
            // 
            this.miViewModeTwoPages.CheckOnClick = true;
            this.miViewModeTwoPages.Name = "miViewModeTwoPages";
            this.miViewModeTwoPages.Size = new System.Drawing.Size(136, 22);
            this.miViewModeTwoPages.Text = "&Two Pages";
            // 
            // miViewFullScreen
            // 
            this.miViewFullScreen.CheckOnClick = true;
            this.miViewFullScreen.Name = "miViewFullScreen";
            this.miViewFullScreen.ShortcutKeys = System.Windows.Forms.Keys.F11;
            this.miViewFullScreen.Size = new System.Drawing.Size(195, 22);
            this.miViewFullScreen.Text = "Full &Screen";
            // 
            // tsSepView2
            // 
            this.tsSepView2.Name = "tsSepView2";
            this.tsSepView2.Size = new System.Drawing.Size(192, 6);
            // 
            // miViewPanels
            // 
            this.miViewPanels.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewPanelsThumbnails,
            this.miViewPanelsBookmarks,
            this.miViewPanelsComments});
            this.miViewPanels.Name = "miViewPanels";
            this.miViewPanels.Size = new System.Drawing.Size(195, 22);
            this.miViewPanels.Text = "&Panels";
            // 
            // miViewPanelsThumbnails
            // 
            this.miViewPanelsThumbnails.Name = "miViewPanelsThumbnails";
            this.miViewPanelsThumbnails.Size = new System.Drawing.Size(136, 22);
            this.miViewPanelsThumbnails.Text = "&Thumbnails";
            // 
            // miViewPanelsBookmarks
            // 
            this.miViewPanelsBookmarks.Name = "miViewPanelsBookmarks";
            this.miViewPanelsBookmarks.Size = new System.Drawing.Size(136, 22);
            this.miViewPanelsBookmarks.Text = "&Bookmarks";
            // 
            // miViewPanelsComments
            // 
            this.miViewPanelsComments.Name = "miViewPanelsComments";
            this.miViewPanelsComments.Size = new System.Drawing.Size(136, 22);
            this.miViewPanelsComments.Text = "&Comments";
            // 
            // miViewToolbar
            // 
            this.miViewToolbar.Name = "miViewToolbar";
            this.miViewToolbar.Size = new System.Drawing.Size(195, 22);
            this.miViewToolbar.Text = "&Toolbar";
            // 
            // miPage
            // 
            this.miPage.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miPageInsertPdf,
            this.miPageInsertImages,
            this.miPageInsertBlank,
            this.tsSepPageAfterInsertBlank,
            this.miPageAppendPdf,
            this.miPageAppendImages,
            this.miPageAppendBlank,
            this.tsSepPageInsert,
            this.miPageMovePages,
            this.miPageDeleteCurPage,
            this.miPageExtractPages,
            this.tsSepPage1,
            this.miPageSplitPdf,
            this.tsSepPage2,
            this.miPageConvertGrayscale});
            this.miPage.Name = "miPage";
            this.miPage.Size = new System.Drawing.Size(45, 20);
            this.miPage.Text = "&Page";
            // 
            // miPageInsertPdf
            // 
            this.miPageInsertPdf.Name = "miPageInsertPdf";
            this.miPageInsertPdf.Size = new System.Drawing.Size(279, 22);
            this.miPageInsertPdf.Text = "&Insert pages from another PDF file...";
            // 
            // miPageInsertImages
            // 
            this.miPageInsertImages.Name = "miPageInsertImages";
            this.miPageInsertImages.Size = new System.Drawing.Size(279, 22);
            this.miPageInsertImages.Text = "Insert pages from other &image files...";
            // 
            // miPageInsertBlank
            // 
            this.miPageInsertBlank.Name = "miPageInsertBlank";
            this.miPageInsertBlank.Size = new System.Drawing.Size(279, 22);
            this.miPageInsertBlank.Text = "Insert a &blank page";
            // 
            // tsSepPageAfterInsertBlank
            // 
            this.tsSepPageAfterInsertBlank.Name = "tsSepPageAfterInsertBlank";
            this.tsSepPageAfterInsertBlank.Size = new System.Drawing.Size(276, 6);
            // 
            // miPageAppendPdf
            // 
            this.miPageAppendPdf.Name = "miPageAppendPdf";
            this.miPageAppendPdf.Size = new System.Drawing.Size(279, 22);
            this.miPageAppendPdf.Text = "&Append pages from another PDF file...";
            // 
            // miPageAppendImages
            // 
            this.miPageAppendImages.Name = "miPageAppendImages";
            this.miPageAppendImages.Size = new System.Drawing.Size(279, 22);
            this.miPageAppendImages.Text = "Append pages from other i&mage files...";
            // 
            // miPageAppendBlank
            // 
            this.miPageAppendBlank.Name = "miPageAppendBlank";
            this.miPageAppendBlank.Size = new System.Drawing.Size(279, 22);
            this.miPageAppendBlank.Text = "Append a blan&k page";
            // 
            // tsSepPageInsert
            // 
            this.tsSepPageInsert.Name = "tsSepPageInsert";
            this.tsSepPageInsert.Size = new System.Drawing.Size(276, 6);
            // 
            // miPageMovePages
            // 
            this.miPageMovePages.Name = "miPageMovePages";
            this.miPageMovePages.Size = new System.Drawing.Size(279, 22);
            this.miPageMovePages.Text = "&Move page(s) to…";
            // 
            // miPageDeleteCurPage
            // 
            this.miPageDeleteCurPage.Name = "miPageDeleteCurPage";
            this.miPageDeleteCurPage.Size = new System.Drawing.Size(279, 22);
            this.miPageDeleteCurPage.Text = "&Delete Current Page";
            // 
            // miPageExtractPages
            // 
            this.miPageExtractPages.Name = "miPageExtractPages";
            this.miPageExtractPages.Size = new System.Drawing.Size(279, 22);
            this.miPageExtractPages.Text = "E&xtract Pages... (*)";
            // 
            // tsSepPage1
            // 
            this.tsSepPage1.Name = "tsSepPage1";
            this.tsSepPage1.Size = new System.Drawing.Size(276, 6);
            // 
            // miPageSplitPdf
            // 
            this.miPageSplitPdf.Name = "miPageSplitPdf";
            this.miPageSplitPdf.Size = new System.Drawing.Size(279, 22);
            this.miPageSplitPdf.Text = "&Split at this page into 2 PDF files... (*)";
            // 
            // tsSepPage2
            // 
            this.tsSepPage2.Name = "tsSepPage2";
            this.tsSepPage2.Size = new System.Drawing.Size(276, 6);
            // 
            // miPageConvertGrayscale
            // 
            this.miPageConvertGrayscale.Name = "miPageConvertGrayscale";
            this.miPageConvertGrayscale.Size = new System.Drawing.Size(279, 22);
            this.miPageConvertGrayscale.Text = "Convert page to &Grayscale";
            // 
            // miTools
            // 
            this.miTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miToolsEraseRegion,
            this.miToolsFreehandDraw,
            this.miToolsInsertText,
            this.miToolsInsertImage,
            this.miToolsMakeTransparent,
            this.tsSepTools1,
            this.miToolsAnnotations,
            this.miToolsShapes,
            this.tsSepTools2,
            this.miToolsRedact,
            this.miToolsOcr,
            this.tsSepTools3,
            this.miToolsHeaderFooter,
            this.miToolsWatermark,
            this.miToolsPageNumbering,
            this.tsSepTools4,
            this.miToolsFindText,
            this.tsSepTools5,
            this.miToolsConvertBw});
            this.miTools.Name = "miTools";
            this.miTools.Size = new System.Drawing.Size(46, 20);
            this.miTools.Text = "&Tools";
            // 
            // miToolsEraseRegion
            // 
            this.miToolsEraseRegion.Image = global::drasaTro.Properties.Resources.eraser_24;
            this.miToolsEraseRegion.Name = "miToolsEraseRegion";
            this.miToolsEraseRegion.Size = new System.Drawing.Size(296, 22);
            this.miToolsEraseRegion.Text = "&Erase a selection (Del)";
            // 
            // miToolsFreehandDraw
            // 
            this.miToolsFreehandDraw.Name = "miToolsFreehandDraw";
            this.miToolsFreehandDraw.Size = new System.Drawing.Size(296, 22);
            this.miToolsFreehandDraw.Text = "&Freehand brush";
            // 
            // miToolsInsertText
            // 
            this.miToolsInsertText.Name = "miToolsInsertText";
            this.miToolsInsertText.Size = new System.Drawing.Size(296, 22);
            this.miToolsInsertText.Text = "Insert Te&xt";
            // 
            // miToolsInsertImage
            // 
            this.miToolsInsertImage.Name = "miToolsInsertImage";
            this.miToolsInsertImage.Size = new System.Drawing.Size(296, 22);
            this.miToolsInsertImage.Text = "&Insert image";
            // 
            // miToolsMakeTransparent
            // 
            this.miToolsMakeTransparent.Name = "miToolsMakeTransparent";
            this.miToolsMakeTransparent.Size = new System.Drawing.Size(296, 22);
            this.miToolsMakeTransparent.Text = "&Make transparent (*)";
            // 
            // tsSepTools1
            // 
            this.tsSepTools1.Name = "tsSepTools1";
            this.tsSepTools1.Size = new System.Drawing.Size(293, 6);
            // 
            // miToolsAnnotations
            // 
            this.miToolsAnnotations.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miToolsAnnHighlight,
            this.miToolsAnnUnderline,
            this.miToolsAnnStrikeout,
            this.miToolsAnnStickyNote,
            this.miToolsAnnTextBox});
            this.miToolsAnnotations.Name = "miToolsAnnotations";
            this.miToolsAnnotations.Size = new System.Drawing.Size(296, 22);
            this.miToolsAnnotations.Text = "&Annotations";
            // 
            // miToolsAnnHighlight
            // 
            this.miToolsAnnHighlight.Name = "miToolsAnnHighlight";
            this.miToolsAnnHighlight.Size = new System.Drawing.Size(137, 22);
            this.miToolsAnnHighlight.Text = "&Highlight";
            // 
            // miToolsAnnUnderline
            // 
            this.miToolsAnnUnderline.Name = "miToolsAnnUnderline";
            this.miToolsAnnUnderline.Size = new System.Drawing.Size(137, 22);
            this.miToolsAnnUnderline.Text = "&Underline";
            // 
            // miToolsAnnStrikeout
            // 
            this.miToolsAnnStrikeout.Name = "miToolsAnnStrikeout";
            this.miToolsAnnStrikeout.Size = new System.Drawing.Size(137, 22);
            this.miToolsAnnStrikeout.Text = "&Strikeout (*)";
            // 
            // miToolsAnnStickyNote
            // 
            this.miToolsAnnStickyNote.Name = "miToolsAnnStickyNote";
            this.miToolsAnnStickyNote.Size = new System.Drawing.Size(137, 22);
            this.miToolsAnnStickyNote.Text = "Stic&ky Note";
            // 
            // miToolsAnnTextBox
            // 
            this.miToolsAnnTextBox.Name = "miToolsAnnTextBox";
            this.miToolsAnnTextBox.Size = new System.Drawing.Size(137, 22);
            this.miToolsAnnTextBox.Text = "Text &Box (*)";
            // 
            // miToolsShapes
            // 
            this.miToolsShapes.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miToolsShapesRect,
            this.miToolsShapesEllipse,
            this.miToolsShapesArrow});
            this.miToolsShapes.Name = "miToolsShapes";
            this.miToolsShapes.Size = new System.Drawing.Size(296, 22);
            this.miToolsShapes.Text = "&Shapes (*)";
            // 
            // miToolsShapesRect
            // 
            this.miToolsShapesRect.Name = "miToolsShapesRect";
            this.miToolsShapesRect.Size = new System.Drawing.Size(142, 22);
            this.miToolsShapesRect.Text = "&Rectangle (*)";
            // 
            // miToolsShapesEllipse
            // 
            this.miToolsShapesEllipse.Name = "miToolsShapesEllipse";
            this.miToolsShapesEllipse.Size = new System.Drawing.Size(142, 22);
            this.miToolsShapesEllipse.Text = "&Ellipse (*)";
            // 
            // miToolsShapesArrow
            // 
            this.miToolsShapesArrow.Name = "miToolsShapesArrow";
            this.miToolsShapesArrow.Size = new System.Drawing.Size(142, 22);
            this.miToolsShapesArrow.Text = "&Arrow (*)";
            // 
            // tsSepTools2
            // 
            this.tsSepTools2.Name = "tsSepTools2";
            this.tsSepTools2.Size = new System.Drawing.Size(293, 6);
            // 
            // miToolsRedact
            // 
            this.miToolsRedact.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miToolsRedactMark,
            this.miToolsRedactApply,
            this.miToolsRedactRemMeta});
            this.miToolsRedact.Name = "miToolsRedact";
            this.miToolsRedact.Size = new System.Drawing.Size(296, 22);
            this.miToolsRedact.Text = "&Redact (**)";
            // 
            // miToolsRedactMark
            // 
            this.miToolsRedactMark.Name = "miToolsRedactMark";
            this.miToolsRedactMark.Size = new System.Drawing.Size(196, 22);
            this.miToolsRedactMark.Text = "&Mark for Redaction (**)";
            // 
            // miToolsRedactApply
            // 
            this.miToolsRedactApply.Name = "miToolsRedactApply";
            this.miToolsRedactApply.Size = new System.Drawing.Size(196, 22);
            this.miToolsRedactApply.Text = "&Apply Reded (**)";
            // 
            // miToolsRedactRemMeta
            // 
            this.miToolsRedactRemMeta.Name = "miToolsRedactRemMeta";
            this.miToolsRedactRemMeta.Size = new System.Drawing.Size(196, 22);
            this.miToolsRedactRemMeta.Text = "Remove &Metadata (**)";
            // 
            // miToolsOcr
            // 
            this.miToolsOcr.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miToolsOcrCurPage,
            this.miToolsOcrAllPages});
            this.miToolsOcr.Name = "miToolsOcr";
            this.miToolsOcr.Size = new System.Drawing.Size(296, 22);
            this.miToolsOcr.Text = "OC&R";
            // 
            // miToolsOcrCurPage
            // 
            this.miToolsOcrCurPage.Name = "miToolsOcrCurPage";
            this.miToolsOcrCurPage.Size = new System.Drawing.Size(159, 22);
            this.miToolsOcrCurPage.Text = "&Current Page (*)";
            // 
            // miToolsOcrAllPages
            // 
            this.miToolsOcrAllPages.Name = "miToolsOcrAllPages";
            this.miToolsOcrAllPages.Size = new System.Drawing.Size(159, 22);
            this.miToolsOcrAllPages.Text = "&All Pages (**)";
            // 
            // tsSepTools3
            // 
            this.tsSepTools3.Name = "tsSepTools3";
            this.tsSepTools3.Size = new System.Drawing.Size(293, 6);
            // 
            // miToolsHeaderFooter
            // 
            this.miToolsHeaderFooter.Name = "miToolsHeaderFooter";
            this.miToolsHeaderFooter.Size = new System.Drawing.Size(296, 22);
            this.miToolsHeaderFooter.Text = "&Header/Footer... (*)";
            // 
            // miToolsWatermark
            // 
            this.miToolsWatermark.Name = "miToolsWatermark";
            this.miToolsWatermark.Size = new System.Drawing.Size(296, 22);
            this.miToolsWatermark.Text = "&Watermark... (*)";
            // 
            // miToolsPageNumbering
            // 
            this.miToolsPageNumbering.Name = "miToolsPageNumbering";
            this.miToolsPageNumbering.Size = new System.Drawing.Size(296, 22);
            this.miToolsPageNumbering.Text = "Page &Numbering... (*)";
            // 
            // tsSepTools4
            // 
            this.tsSepTools4.Name = "tsSepTools4";
            this.tsSepTools4.Size = new System.Drawing.Size(293, 6);
            // 
            // miToolsFindText
            // 
            this.miToolsFindText.Name = "miToolsFindText";
            this.miToolsFindText.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
            this.miToolsFindText.Size = new System.Drawing.Size(296, 22);
            this.miToolsFindText.Text = "&Find Text...";
            // 
            // tsSepTools5
            // 
            this.tsSepTools5.Name = "tsSepTools5";
            this.tsSepTools5.Size = new System.Drawing.Size(293, 6);
            // 
            // miToolsConvertBw
            // 
            this.miToolsConvertBw.Name = "miToolsConvertBw";
            this.miToolsConvertBw.Size = new System.Drawing.Size(296, 22);
            this.miToolsConvertBw.Text = "Convert to &black background && white text";
            // 
            // miHelp
            // 
            this.miHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miHelpUserGuide,
            this.miHelpAbout,
            this.tsSepHelp1,
            this.miHelpRegister,
            this.miHelpPaidFeatures});
            this.miHelp.Name = "miHelp";
            this.miHelp.Size = new System.Drawing.Size(44, 20);
            this.miHelp.Text = "&Help";
            // 
            // miHelpUserGuide
            // 
            this.miHelpUserGuide.Name = "miHelpUserGuide";
            this.miHelpUserGuide.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.miHelpUserGuide.Size = new System.Drawing.Size(281, 22);
            this.miHelpUserGuide.Text = "&User Guide";
            // 
            // miHelpAbout
            // 
            this.miHelpAbout.Name = "miHelpAbout";
            this.miHelpAbout.Size = new System.Drawing.Size(281, 22);
            this.miHelpAbout.Text = "&Contact us";
            // 
            // tsSepHelp1
            // 
            this.tsSepHelp1.Name = "tsSepHelp1";
            this.tsSepHelp1.Size = new System.Drawing.Size(278, 6);
            // 
            // miHelpRegister
            // 
            this.miHelpRegister.Enabled = false;
            this.miHelpRegister.Name = "miHelpRegister";
            this.miHelpRegister.Size = new System.Drawing.Size(281, 22);
            this.miHelpRegister.Text = "&Register to use features marked with (*)";
            // 
            // miHelpPaidFeatures
            // 
            this.miHelpPaidFeatures.Enabled = false;
            this.miHelpPaidFeatures.Name = "miHelpPaidFeatures";
            this.miHelpPaidFeatures.Size = new System.Drawing.Size(281, 22);
            this.miHelpPaidFeatures.Text = "&Pay to use features marked with (**)";
            // 
            // miToolsTextEditMode
            // 
            this.miToolsTextEditMode.Name = "miToolsTextEditMode";
            this.miToolsTextEditMode.Size = new System.Drawing.Size(32, 19);
            // 
            // txtDebug
            // 
            this.txtDebug.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.txtDebug.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDebug.ForeColor = System.Drawing.Color.Black;
            this.txtDebug.Location = new System.Drawing.Point(3, 591);
            this.txtDebug.Multiline = true;
            this.txtDebug.Name = "txtDebug";
            this.txtDebug.ReadOnly = true;
            this.txtDebug.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDebug.Size = new System.Drawing.Size(68, 39);
            this.txtDebug.TabIndex = 0;
            this.txtDebug.TabStop = false;
            this.txtDebug.Visible = false;
            this.txtDebug.WordWrap = false;
            // 
            // leftPanel
            // 
            this.leftPanel.Location = new System.Drawing.Point(0, 0);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new System.Drawing.Size(0, 0);
            this.leftPanel.TabIndex = 0;
            this.leftPanel.Visible = false;
            // 
            // cbNameCardTop
            // 
            this.cbNameCardTop.AutoSize = true;
            this.cbNameCardTop.Location = new System.Drawing.Point(8, 258);
            this.cbNameCardTop.Name = "cbNameCardTop";
            this.cbNameCardTop.Size = new System.Drawing.Size(76, 19);
            this.cbNameCardTop.TabIndex = 5;
            this.cbNameCardTop.Text = "Card Top";
            this.cbNameCardTop.CheckedChanged += new System.EventHandler(this.cbNameCardTop_CheckedChanged);
            // 
            // cbNameCardBottom
            // 
            this.cbNameCardBottom.AutoSize = true;
            this.cbNameCardBottom.Location = new System.Drawing.Point(8, 275);
            this.cbNameCardBottom.Name = "cbNameCardBottom";
            this.cbNameCardBottom.Size = new System.Drawing.Size(73, 19);
            this.cbNameCardBottom.TabIndex = 6;
            this.cbNameCardBottom.Text = "Card Bot";
            this.cbNameCardBottom.CheckedChanged += new System.EventHandler(this.cbNameCardBottom_CheckedChanged);
            // 
            // btnShowNameCard
            // 
            this.btnShowNameCard.Location = new System.Drawing.Point(4, 300);
            this.btnShowNameCard.Name = "btnShowNameCard";
            this.btnShowNameCard.Size = new System.Drawing.Size(64, 57);
            this.btnShowNameCard.TabIndex = 7;
            this.btnShowNameCard.Text = "Show Card";
            this.btnShowNameCard.Visible = false;
            this.btnShowNameCard.Click += new System.EventHandler(this.btnShowNameCard_Click);
            // 
            // btnSaveNameCard
            // 
            this.btnSaveNameCard.Location = new System.Drawing.Point(3, 363);
            this.btnSaveNameCard.Name = "btnSaveNameCard";
            this.btnSaveNameCard.Size = new System.Drawing.Size(64, 51);
            this.btnSaveNameCard.TabIndex = 8;
            this.btnSaveNameCard.Text = "Save Card";
            this.btnSaveNameCard.Visible = false;
            this.btnSaveNameCard.Click += new System.EventHandler(this.btnSaveNameCard_Click);
            // 
            // lblAlwaysOnTop
            // 
            this.lblAlwaysOnTop.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblAlwaysOnTop.Font = new System.Drawing.Font("Segoe UI Symbol", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAlwaysOnTop.Location = new System.Drawing.Point(3, 3);
            this.lblAlwaysOnTop.Name = "lblAlwaysOnTop";
            this.lblAlwaysOnTop.Size = new System.Drawing.Size(28, 28);
            this.lblAlwaysOnTop.TabIndex = 1;
            this.lblAlwaysOnTop.Text = "🔓";
            this.lblAlwaysOnTop.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip1.SetToolTip(this.lblAlwaysOnTop, "Always on Top - Luôn nổi ở trên");
            this.lblAlwaysOnTop.Click += new System.EventHandler(this.lblAlwaysOnTop_Click);
            // 
            // lblHelp
            // 
            this.lblHelp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblHelp.Font = new System.Drawing.Font("Segoe UI Symbol", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHelp.Location = new System.Drawing.Point(38, 2);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.Size = new System.Drawing.Size(28, 28);
            this.lblHelp.TabIndex = 2;
            this.lblHelp.Text = "❓";
            this.lblHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip1.SetToolTip(this.lblHelp, "Quick Intro - Hướng dẫn nhanh");
            this.lblHelp.Click += new System.EventHandler(this.lblHelp_Click);
            // 
            // mainImageScrollPanel
            // 
            this.mainImageScrollPanel.AutoScroll = true;
            this.mainImageScrollPanel.Controls.Add(this.pbMain);
            this.mainImageScrollPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainImageScrollPanel.Location = new System.Drawing.Point(160, 58);
            this.mainImageScrollPanel.Name = "mainImageScrollPanel";
            this.mainImageScrollPanel.Size = new System.Drawing.Size(1042, 637);
            this.mainImageScrollPanel.TabIndex = 1;
            // 
            // pbMain
            // 
            this.pbMain.Controls.Add(this.pnlMainTextHandle);
            this.pbMain.Controls.Add(this.btnMainOverlayCommit);
            this.pbMain.Controls.Add(this.btnMainOverlayCancel);
            this.pbMain.Controls.Add(this.pnlCropHandle);
            this.pbMain.Controls.Add(this.btnCropOverlayCommit);
            this.pbMain.Controls.Add(this.btnCropOverlayCancel);
            this.pbMain.Location = new System.Drawing.Point(0, 0);
            this.pbMain.Name = "pbMain";
            this.pbMain.Size = new System.Drawing.Size(962, 623);
            this.pbMain.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbMain.TabIndex = 1;
            this.pbMain.TabStop = false;
            // 
            // pnlMainTextHandle
            // 
            this.pnlMainTextHandle.BackColor = System.Drawing.Color.SteelBlue;
            this.pnlMainTextHandle.Location = new System.Drawing.Point(16, 16);
            this.pnlMainTextHandle.Name = "pnlMainTextHandle";
            this.pnlMainTextHandle.Size = new System.Drawing.Size(20, 20);
            this.pnlMainTextHandle.TabIndex = 2;
            this.pnlMainTextHandle.Visible = false;
            // 
            // btnMainOverlayCommit
            // 
            this.btnMainOverlayCommit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(160)))), ((int)(((byte)(80)))));
            this.btnMainOverlayCommit.FlatAppearance.BorderSize = 0;
            this.btnMainOverlayCommit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMainOverlayCommit.ForeColor = System.Drawing.Color.White;
            this.btnMainOverlayCommit.Location = new System.Drawing.Point(40, 14);
            this.btnMainOverlayCommit.Name = "btnMainOverlayCommit";
            this.btnMainOverlayCommit.Size = new System.Drawing.Size(24, 22);
            this.btnMainOverlayCommit.TabIndex = 3;
            this.btnMainOverlayCommit.Text = "✔";
            this.btnMainOverlayCommit.UseVisualStyleBackColor = false;
            this.btnMainOverlayCommit.Visible = false;
            // 
            // btnMainOverlayCancel
            // 
            this.btnMainOverlayCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(50)))), ((int)(((byte)(50)))));
            this.btnMainOverlayCancel.FlatAppearance.BorderSize = 0;
            this.btnMainOverlayCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMainOverlayCancel.ForeColor = System.Drawing.Color.White;
            this.btnMainOverlayCancel.Location = new System.Drawing.Point(66, 14);
            this.btnMainOverlayCancel.Name = "btnMainOverlayCancel";
            this.btnMainOverlayCancel.Size = new System.Drawing.Size(24, 22);
            this.btnMainOverlayCancel.TabIndex = 4;
            this.btnMainOverlayCancel.Text = "✖";
            this.btnMainOverlayCancel.UseVisualStyleBackColor = false;
            this.btnMainOverlayCancel.Visible = false;
            // 
            // pnlCropHandle
            // 
            this.pnlCropHandle.BackColor = System.Drawing.Color.SteelBlue;
            this.pnlCropHandle.Location = new System.Drawing.Point(16, 16);
            this.pnlCropHandle.Name = "pnlCropHandle";
            this.pnlCropHandle.Size = new System.Drawing.Size(20, 20);
            this.pnlCropHandle.TabIndex = 5;
            this.pnlCropHandle.Visible = false;
            // 
            // btnCropOverlayCommit
            // 
            this.btnCropOverlayCommit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(160)))), ((int)(((byte)(80)))));
            this.btnCropOverlayCommit.FlatAppearance.BorderSize = 0;
            this.btnCropOverlayCommit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCropOverlayCommit.ForeColor = System.Drawing.Color.White;
            this.btnCropOverlayCommit.Location = new System.Drawing.Point(40, 14);
            this.btnCropOverlayCommit.Name = "btnCropOverlayCommit";
            this.btnCropOverlayCommit.Size = new System.Drawing.Size(24, 22);
            this.btnCropOverlayCommit.TabIndex = 6;
            this.btnCropOverlayCommit.Text = "✔";
            this.btnCropOverlayCommit.UseVisualStyleBackColor = false;
            this.btnCropOverlayCommit.Visible = false;
            // 
            // btnCropOverlayCancel
            // 
            this.btnCropOverlayCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(50)))), ((int)(((byte)(50)))));
            this.btnCropOverlayCancel.FlatAppearance.BorderSize = 0;
            this.btnCropOverlayCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCropOverlayCancel.ForeColor = System.Drawing.Color.White;
            this.btnCropOverlayCancel.Location = new System.Drawing.Point(66, 14);
            this.btnCropOverlayCancel.Name = "btnCropOverlayCancel";
            this.btnCropOverlayCancel.Size = new System.Drawing.Size(24, 22);
            this.btnCropOverlayCancel.TabIndex = 7;
            this.btnCropOverlayCancel.Text = "✖";
            this.btnCropOverlayCancel.UseVisualStyleBackColor = false;
            this.btnCropOverlayCancel.Visible = false;
            // 
            // bottomPanel
            // 
            this.bottomPanel.BackColor = System.Drawing.SystemColors.ControlDark;
            this.bottomPanel.Controls.Add(this.panelBottom);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 695);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(1229, 66);
            this.bottomPanel.TabIndex = 2;
            // 
            // panelBottom
            // 
            this.panelBottom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelBottom.Controls.Add(this.statusStrip1);
            this.panelBottom.Controls.Add(this.wbMarketing);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBottom.Location = new System.Drawing.Point(0, 0);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(1229, 66);
            this.panelBottom.TabIndex = 0;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tssMenuOrSuggestion,
            this.tspConvertProgress,
            this.tssRectSize});
            this.statusStrip1.Location = new System.Drawing.Point(0, 40);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1227, 24);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tssMenuOrSuggestion
            // 
            this.tssMenuOrSuggestion.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.tssMenuOrSuggestion.Name = "tssMenuOrSuggestion";
            this.tssMenuOrSuggestion.Size = new System.Drawing.Size(916, 19);
            this.tssMenuOrSuggestion.Spring = true;
            this.tssMenuOrSuggestion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tspConvertProgress
            // 
            this.tspConvertProgress.AutoSize = false;
            this.tspConvertProgress.Name = "tspConvertProgress";
            this.tspConvertProgress.Size = new System.Drawing.Size(140, 18);
            this.tspConvertProgress.Visible = false;
            // 
            // tssRectSize
            // 
            this.tssRectSize.Name = "tssRectSize";
            this.tssRectSize.Size = new System.Drawing.Size(296, 19);
            this.tssRectSize.Text = "T 0000, L 0000 - W 0000 (000.0 mm), H 0000 (000.0 mm)";
            this.tssRectSize.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // wbMarketing
            // 
            this.wbMarketing.Dock = System.Windows.Forms.DockStyle.Top;
            this.wbMarketing.Location = new System.Drawing.Point(0, 0);
            this.wbMarketing.MinimumSize = new System.Drawing.Size(20, 20);
            this.wbMarketing.Name = "wbMarketing";
            this.wbMarketing.ScriptErrorsSuppressed = true;
            this.wbMarketing.Size = new System.Drawing.Size(1227, 40);
            this.wbMarketing.TabIndex = 0;
            // 
            // imageListPanel
            // 
            this.imageListPanel.Controls.Add(this.lbImages);
            this.imageListPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.imageListPanel.Location = new System.Drawing.Point(0, 24);
            this.imageListPanel.Name = "imageListPanel";
            this.imageListPanel.Size = new System.Drawing.Size(160, 671);
            this.imageListPanel.TabIndex = 3;
            // 
            // lbImages
            // 
            this.lbImages.BuildPageContextMenu = null;
            this.lbImages.DebugOutput = null;
            this.lbImages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbImages.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lbImages.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.lbImages.FormattingEnabled = true;
            this.lbImages.IntegralHeight = false;
            this.lbImages.IsPdf = false;
            this.lbImages.ItemHeight = 180;
            this.lbImages.Location = new System.Drawing.Point(0, 0);
            this.lbImages.Name = "lbImages";
            this.lbImages.Size = new System.Drawing.Size(160, 671);
            this.lbImages.TabIndex = 0;
            this.lbImages.SelectedIndexChanged += new System.EventHandler(this.lbImages_SelectedIndexChanged);
            // 
            // rightPanel
            // 
            this.rightPanel.BackColor = System.Drawing.SystemColors.ControlDark;
            this.rightPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.rightPanel.Location = new System.Drawing.Point(1202, 24);
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Size = new System.Drawing.Size(27, 671);
            this.rightPanel.TabIndex = 4;
            // 
            // mainEditToolPanel
            // 
            this.mainEditToolPanel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.mainEditToolPanel.Controls.Add(this.lblToolbar);
            this.mainEditToolPanel.Controls.Add(this.btnMainZoomFit);
            this.mainEditToolPanel.Controls.Add(this.btnMainEraseTool);
            this.mainEditToolPanel.Controls.Add(this.btnSave);
            this.mainEditToolPanel.Controls.Add(this.lblAlwaysOnTop);
            this.mainEditToolPanel.Controls.Add(this.panelMainBgColor);
            this.mainEditToolPanel.Controls.Add(this.lblHelp);
            this.mainEditToolPanel.Controls.Add(this.btnMainEyedropBg);
            this.mainEditToolPanel.Controls.Add(this.btnMainBrushTool);
            this.mainEditToolPanel.Controls.Add(this.panelMainBrushColor);
            this.mainEditToolPanel.Controls.Add(this.btnMainEyedropBrush);
            this.mainEditToolPanel.Controls.Add(this.btnMainTextTool);
            this.mainEditToolPanel.Controls.Add(this.panelMainFontColor);
            this.mainEditToolPanel.Controls.Add(this.btnMainEyedropFont);
            this.mainEditToolPanel.Controls.Add(this.cmbMainFontFamily);
            this.mainEditToolPanel.Controls.Add(this.nudMainFontSize);
            this.mainEditToolPanel.Controls.Add(this.btnMainBold);
            this.mainEditToolPanel.Controls.Add(this.btnMainItalic);
            this.mainEditToolPanel.Controls.Add(this.btnMainUnderline);
            this.mainEditToolPanel.Controls.Add(this.btnMakeTransparent);
            this.mainEditToolPanel.Controls.Add(this.btnMainInsertImage);
            this.mainEditToolPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.mainEditToolPanel.Location = new System.Drawing.Point(160, 24);
            this.mainEditToolPanel.Name = "mainEditToolPanel";
            this.mainEditToolPanel.Size = new System.Drawing.Size(1042, 34);
            this.mainEditToolPanel.TabIndex = 5;
            // 
            // lblToolbar
            // 
            this.lblToolbar.AutoSize = true;
            this.lblToolbar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.lblToolbar.Location = new System.Drawing.Point(240, 10);
            this.lblToolbar.Name = "lblToolbar";
            this.lblToolbar.Size = new System.Drawing.Size(14, 15);
            this.lblToolbar.TabIndex = 17;
            this.lblToolbar.Text = "?";
            this.lblToolbar.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblToolbar.Visible = false;
            // 
            // btnMainZoomFit
            // 
            this.btnMainZoomFit.Location = new System.Drawing.Point(143, 4);
            this.btnMainZoomFit.Name = "btnMainZoomFit";
            this.btnMainZoomFit.Size = new System.Drawing.Size(87, 26);
            this.btnMainZoomFit.TabIndex = 0;
            this.btnMainZoomFit.Text = "Zoom Actual";
            this.btnMainZoomFit.UseVisualStyleBackColor = true;
            this.btnMainZoomFit.Click += new System.EventHandler(this.btnMainZoomToggle_Click);
            // 
            // btnMainEraseTool
            // 
            this.btnMainEraseTool.Image = global::drasaTro.Properties.Resources.eraser_24;
            this.btnMainEraseTool.Location = new System.Drawing.Point(272, 4);
            this.btnMainEraseTool.Name = "btnMainEraseTool";
            this.btnMainEraseTool.Size = new System.Drawing.Size(26, 26);
            this.btnMainEraseTool.TabIndex = 2;
            this.btnMainEraseTool.UseVisualStyleBackColor = true;
            this.btnMainEraseTool.Click += new System.EventHandler(this.btnMainEraseTool_Click);
            // 
            // btnSave
            // 
            this.btnSave.Enabled = false;
            this.btnSave.Image = global::drasaTro.Properties.Resources.save_24;
            this.btnSave.Location = new System.Drawing.Point(79, 4);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(26, 26);
            this.btnSave.TabIndex = 4;
            this.btnSave.Text = " ";
            this.toolTip1.SetToolTip(this.btnSave, "Save changes");
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // panelMainBgColor
            // 
            this.panelMainBgColor.BackColor = System.Drawing.Color.White;
            this.panelMainBgColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelMainBgColor.Cursor = System.Windows.Forms.Cursors.Hand;
            this.panelMainBgColor.Location = new System.Drawing.Point(302, 6);
            this.panelMainBgColor.Name = "panelMainBgColor";
            this.panelMainBgColor.Size = new System.Drawing.Size(22, 22);
            this.panelMainBgColor.TabIndex = 3;
            this.panelMainBgColor.Click += new System.EventHandler(this.panelMainBgColor_Click);
            // 
            // btnMainEyedropBg
            // 
            this.btnMainEyedropBg.Image = global::drasaTro.Properties.Resources.picker_24;
            this.btnMainEyedropBg.Location = new System.Drawing.Point(328, 4);
            this.btnMainEyedropBg.Name = "btnMainEyedropBg";
            this.btnMainEyedropBg.Size = new System.Drawing.Size(26, 26);
            this.btnMainEyedropBg.TabIndex = 4;
            this.btnMainEyedropBg.UseVisualStyleBackColor = true;
            this.btnMainEyedropBg.Click += new System.EventHandler(this.btnMainEyedropBg_Click);
            // 
            // btnMainBrushTool
            // 
            this.btnMainBrushTool.Image = global::drasaTro.Properties.Resources.brush_24;
            this.btnMainBrushTool.Location = new System.Drawing.Point(382, 4);
            this.btnMainBrushTool.Name = "btnMainBrushTool";
            this.btnMainBrushTool.Size = new System.Drawing.Size(26, 26);
            this.btnMainBrushTool.TabIndex = 5;
            this.btnMainBrushTool.UseVisualStyleBackColor = true;
            this.btnMainBrushTool.Click += new System.EventHandler(this.btnMainBrushTool_Click);
            // 
            // panelMainBrushColor
            // 
            this.panelMainBrushColor.BackColor = System.Drawing.Color.LightGray;
            this.panelMainBrushColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelMainBrushColor.Cursor = System.Windows.Forms.Cursors.Hand;
            this.panelMainBrushColor.Location = new System.Drawing.Point(412, 6);
            this.panelMainBrushColor.Name = "panelMainBrushColor";
            this.panelMainBrushColor.Size = new System.Drawing.Size(22, 22);
            this.panelMainBrushColor.TabIndex = 6;
            this.panelMainBrushColor.Click += new System.EventHandler(this.panelMainBrushColor_Click);
            // 
            // btnMainEyedropBrush
            // 
            this.btnMainEyedropBrush.Image = global::drasaTro.Properties.Resources.picker_24;
            this.btnMainEyedropBrush.Location = new System.Drawing.Point(438, 4);
            this.btnMainEyedropBrush.Name = "btnMainEyedropBrush";
            this.btnMainEyedropBrush.Size = new System.Drawing.Size(26, 26);
            this.btnMainEyedropBrush.TabIndex = 7;
            this.btnMainEyedropBrush.UseVisualStyleBackColor = true;
            this.btnMainEyedropBrush.Click += new System.EventHandler(this.btnMainEyedropBrush_Click);
            // 
            // btnMainTextTool
            // 
            this.btnMainTextTool.Image = global::drasaTro.Properties.Resources.text_24;
            this.btnMainTextTool.Location = new System.Drawing.Point(492, 4);
            this.btnMainTextTool.Name = "btnMainTextTool";
            this.btnMainTextTool.Size = new System.Drawing.Size(26, 26);
            this.btnMainTextTool.TabIndex = 8;
            this.btnMainTextTool.Text = " ";
            this.btnMainTextTool.UseVisualStyleBackColor = true;
            this.btnMainTextTool.Click += new System.EventHandler(this.btnMainTextTool_Click);
            // 
            // panelMainFontColor
            // 
            this.panelMainFontColor.BackColor = System.Drawing.Color.Black;
            this.panelMainFontColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelMainFontColor.Cursor = System.Windows.Forms.Cursors.Hand;
            this.panelMainFontColor.Location = new System.Drawing.Point(522, 6);
            this.panelMainFontColor.Name = "panelMainFontColor";
            this.panelMainFontColor.Size = new System.Drawing.Size(22, 22);
            this.panelMainFontColor.TabIndex = 9;
            this.panelMainFontColor.Click += new System.EventHandler(this.panelMainFontColor_Click);
            // 
            // btnMainEyedropFont
            // 
            this.btnMainEyedropFont.Image = global::drasaTro.Properties.Resources.picker_24;
            this.btnMainEyedropFont.Location = new System.Drawing.Point(548, 4);
            this.btnMainEyedropFont.Name = "btnMainEyedropFont";
            this.btnMainEyedropFont.Size = new System.Drawing.Size(26, 26);
            this.btnMainEyedropFont.TabIndex = 10;
            this.btnMainEyedropFont.UseVisualStyleBackColor = true;
            this.btnMainEyedropFont.Click += new System.EventHandler(this.btnMainEyedropFont_Click);
            // 
            // cmbMainFontFamily
            // 
            this.cmbMainFontFamily.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMainFontFamily.FormattingEnabled = true;
            this.cmbMainFontFamily.Location = new System.Drawing.Point(582, 5);
            this.cmbMainFontFamily.Name = "cmbMainFontFamily";
            this.cmbMainFontFamily.Size = new System.Drawing.Size(140, 23);
            this.cmbMainFontFamily.TabIndex = 11;
            // 
            // nudMainFontSize
            // 
            this.nudMainFontSize.Location = new System.Drawing.Point(728, 5);
            this.nudMainFontSize.Maximum = new decimal(new int[] {
            144,
            0,
            0,
            0});
            this.nudMainFontSize.Minimum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this.nudMainFontSize.Name = "nudMainFontSize";
            this.nudMainFontSize.Size = new System.Drawing.Size(48, 21);
            this.nudMainFontSize.TabIndex = 12;
            this.nudMainFontSize.Value = new decimal(new int[] {
            12,
            0,
            0,
            0});
            // 
            // btnMainBold
            // 
            this.btnMainBold.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.btnMainBold.Location = new System.Drawing.Point(782, 4);
            this.btnMainBold.Name = "btnMainBold";
            this.btnMainBold.Size = new System.Drawing.Size(26, 26);
            this.btnMainBold.TabIndex = 13;
            this.btnMainBold.Text = "B";
            this.btnMainBold.UseVisualStyleBackColor = true;
            this.btnMainBold.Click += new System.EventHandler(this.btnMainBold_Click);
            // 
            // btnMainItalic
            // 
            this.btnMainItalic.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Italic);
            this.btnMainItalic.Location = new System.Drawing.Point(812, 4);
            this.btnMainItalic.Name = "btnMainItalic";
            this.btnMainItalic.Size = new System.Drawing.Size(26, 26);
            this.btnMainItalic.TabIndex = 14;
            this.btnMainItalic.Text = "I";
            this.btnMainItalic.UseVisualStyleBackColor = true;
            this.btnMainItalic.Click += new System.EventHandler(this.btnMainItalic_Click);
            // 
            // btnMainUnderline
            // 
            this.btnMainUnderline.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Underline);
            this.btnMainUnderline.Location = new System.Drawing.Point(842, 4);
            this.btnMainUnderline.Name = "btnMainUnderline";
            this.btnMainUnderline.Size = new System.Drawing.Size(26, 26);
            this.btnMainUnderline.TabIndex = 15;
            this.btnMainUnderline.Text = "U";
            this.btnMainUnderline.UseVisualStyleBackColor = true;
            this.btnMainUnderline.Click += new System.EventHandler(this.btnMainUnderline_Click);
            // 
            // btnMakeTransparent
            // 
            this.btnMakeTransparent.Image = global::drasaTro.Properties.Resources.make_transparent_24;
            this.btnMakeTransparent.Location = new System.Drawing.Point(940, 4);
            this.btnMakeTransparent.Name = "btnMakeTransparent";
            this.btnMakeTransparent.Size = new System.Drawing.Size(26, 26);
            this.btnMakeTransparent.TabIndex = 16;
            this.btnMakeTransparent.UseVisualStyleBackColor = true;
            this.btnMakeTransparent.Visible = false;
            this.btnMakeTransparent.Click += new System.EventHandler(this.btnMakeTransparent_Click);
            // 
            // btnMainInsertImage
            // 
            this.btnMainInsertImage.Image = global::drasaTro.Properties.Resources.image2;
            this.btnMainInsertImage.Location = new System.Drawing.Point(896, 4);
            this.btnMainInsertImage.Name = "btnMainInsertImage";
            this.btnMainInsertImage.Size = new System.Drawing.Size(26, 26);
            this.btnMainInsertImage.TabIndex = 16;
            this.btnMainInsertImage.Text = "Img";
            this.btnMainInsertImage.UseVisualStyleBackColor = true;
            this.btnMainInsertImage.Click += new System.EventHandler(this.btnMainInsertImage_Click);
            // 
            // btnMainZoomActual
            // 
            this.btnMainZoomActual.Location = new System.Drawing.Point(0, 0);
            this.btnMainZoomActual.Name = "btnMainZoomActual";
            this.btnMainZoomActual.Size = new System.Drawing.Size(1, 1);
            this.btnMainZoomActual.TabIndex = 0;
            this.btnMainZoomActual.Visible = false;
            // 
            // btnMainPickBgColor
            // 
            this.btnMainPickBgColor.Location = new System.Drawing.Point(0, 0);
            this.btnMainPickBgColor.Name = "btnMainPickBgColor";
            this.btnMainPickBgColor.Size = new System.Drawing.Size(1, 1);
            this.btnMainPickBgColor.TabIndex = 0;
            this.btnMainPickBgColor.Visible = false;
            this.btnMainPickBgColor.Click += new System.EventHandler(this.btnMainPickBgColor_Click);
            // 
            // btnMainPickFontColor
            // 
            this.btnMainPickFontColor.Location = new System.Drawing.Point(0, 0);
            this.btnMainPickFontColor.Name = "btnMainPickFontColor";
            this.btnMainPickFontColor.Size = new System.Drawing.Size(1, 1);
            this.btnMainPickFontColor.TabIndex = 0;
            this.btnMainPickFontColor.Visible = false;
            this.btnMainPickFontColor.Click += new System.EventHandler(this.btnMainPickFontColor_Click);
            // 
            // pbLogo
            // 
            this.pbLogo.Image = global::drasaTro.Properties.Resources.VXT_logo_240x240_transparent;
            this.pbLogo.Location = new System.Drawing.Point(1, 0);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(79, 70);
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLogo.TabIndex = 0;
            this.pbLogo.TabStop = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1229, 761);
            this.Controls.Add(this.mainImageScrollPanel);
            this.Controls.Add(this.mainEditToolPanel);
            this.Controls.Add(this.rightPanel);
            this.Controls.Add(this.imageListPanel);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.menuStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(1245, 800);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.mainImageScrollPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbMain)).EndInit();
            this.pbMain.ResumeLayout(false);
            this.bottomPanel.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.imageListPanel.ResumeLayout(false);
            this.mainEditToolPanel.ResumeLayout(false);
            this.mainEditToolPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMainFontSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
	}
}
