using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace drasaTro
{
    public partial class MainForm : Form
    {
        // ── Constants ────────────────────────────────────────
        public const int MAX_PAGES = 99;
        private const string APP_NAME = "drasaTro";

        // ── Image state ──────────────────────────────────────
        private Bitmap originalImage;           // full-resolution source
        private string imageFullPath;


        // ── Selection / crop state ───────────────────────────
        private Rectangle selRect = Rectangle.Empty;
        private ContextMenuStrip _pageContextMenu; // the last selection or divide box menu, disposed when the next one is shown
        private Point selStart;
        private Point selEnd;
        private bool selDragging;
        private bool selRectIsNameCard;
        private bool _cropDragging;
        private Point _cropDragStart;
        private Rectangle _cropDragOrigRect;

        private static Cursor _zoomInCursor;
        private static Cursor _zoomOutCursor;

        // ── Drag interaction ─────────────────────────────────────────────────────
        // Mouse-down anywhere starts nothing yet.  We record _panDownPt / _rectDownPt.
        // Dead zone: ≤ DRAG_DEAD_ZONE px → treat mouse-up as a click (zoom/deselect).
        // Beyond dead zone: start the appropriate pan or rect-move mode.
        private const int DRAG_DEAD_ZONE = 4;
        private Point   _panDownPt;
        private bool    _panActive;
        private Point   _panScrollOrigin;
        private Point   _rectDownPt;
        private bool    _rectDragConfirmed;  // true once dead zone exceeded for rect
        private bool    _rectMoveActive;     // true = actively moving the selection rect
        private Point   _rectMoveOrigin;     // image-px origin of the move gesture
        private Rectangle _rectMoveStart;    // selRect at gesture start
        private bool _leftClickConsumed;
        private bool _pbMainSawLeftDown;

        private DialogClickThroughFilter _dialogClickThroughFilter;

        // Resize state
        private Point _resizeOriginPt;
        private Rectangle _resizeOriginRect;

        // Name cards
        private Bitmap memNameCardTop;
        private Bitmap memNameCardBottom;
        private string nameCardTopPath;
        private string nameCardBottomPath;

        // ── PDF pages as image files on disk ─────────────────
        private string[] pageFiles;          // PNG/JPG paths of each page
        private bool navigating;
        private bool _pageClipboardIsCut;
        private readonly List<string> _pageClipboardFiles = new List<string>();

        // ── PDF state (temp folder + per-page PNGs) ──────────
        private bool _isPdf;
        private string _pdfSourcePath;
        private string _pdfTempFolder;
        private const float PdfPageRenderDpi = 150f;
        // Legacy multi-image session (only one working image is edited at a time)
        private string _imageSourcePath;
        private string[] _imageSourceFiles;
        private readonly HashSet<string> _dirtyImageOriginals = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The set ignores case so that one file reached through differently cased paths counts
        /// once.
        /// </summary>
        private BwInvertOptions _bwInvertOptions = BwInvertOptions.Default;
        // Unsaved-document tracking (prompt on close if there is anything to save).
        private bool _documentDirty;
        private FullScreenPageWheelFilter _fullScreenWheelFilter;
        private bool _bwConvertBusy;
        private ToolStripControlHost _statusProgressHost;
        private PercentProgressBar _statusProgressBar;
        private const int MaxUndoLevels = 7;
        private readonly List<UndoEntry> _undoStack = new List<UndoEntry>();
        private readonly List<UndoEntry> _redoStack = new List<UndoEntry>();
        private bool _undoApplying;
        private bool _statusShowingMenuTip;

        // Page index currently shown in the single-page view (or current page in contin. view)
        private int pageIndex = -1;
        private MainEditTool _mainEditTool = MainEditTool.None;
        private bool _mainZoomActual;
        // True while we expand pbMain to fit the image for zoom (AutoScroll must be ignored).
        private bool _inMainZoomLayout;
        // Blocks MainImageScrollPanel programmatic pan / wheel zoom without Ctrl.
        private bool _holdMainScroll;
        private bool _restoringMainScroll;
        private Point _heldMainScroll;
        private int _scrollGuardTicks;
        private Timer _scrollGuardTimer;
        private const string PdfWorkingPageExt = ".png";
        private bool _clickBeganOnEditTool;
        private int _suppressZoomToggleTick;
        private PageDisplayMode _pageDisplayMode = PageDisplayMode.SinglePage;
        private DocViewHost _docViewPanel;
        private bool _docViewClickNavigating;
        private Image[] _docViewCache;           // lazy full-res page images
        private Size[] _docViewNatSize;           // natural pixel size per page
        private string[] _docViewPageList;        // pageFiles array the sizes and cache were read from
        private Rectangle[] _docViewPageRects;     // current canvas rect per page (screen-space)
        private int _docViewColW;              // width of the page-column in canvas pixels
        private int _docViewScrollY;           // current scroll offset (pixels)
        private int _docViewContentH;          // total virtual content height (pixels)
        private VScrollBar _docViewVScroll;          // own scroll bar
        private bool _docViewScrollSync;          // guard against re-entrant VScroll.ValueChanged
        private const int DocViewPad = 12;               // side padding
        private const int DocViewGap = 10;               // vertical gap between pages
        private Timer _docViewLoadTimer;           // debounce decode after wheel scroll
        private const int DocViewCacheMax = 8;               // max full-res images to keep decoded
        private const int DocViewCachePadPages = 2;               // pages beyond viewport to pre-decode
        // Home "spread" of two-pages view; -1 = not yet synced from single-page view (first open).
        private int _docViewSpreadBase = -1;

        // ── Full-screen display mode ──────────────────────────────────────────
        private bool _fullScreen;
        private FormWindowState _fullScreenPrevState;
        private FormBorderStyle _fullScreenPrevBorder;
        private Rectangle _fullScreenPrevBounds;
        private Size _fullScreenPrevMinSize;
        private bool _fullScreenPrevTopMost;
        private Label _fullScreenHint;
        private Timer _fullScreenHintTimer;

        // ── Combined editing tools (inline toolbar strip) ────────────────
        // Brush color is editable (Color dialog from its panel), initial = LightGray.
        private Color _mainBgColor = Color.White;
        private Color _mainBrushColor = Color.LightGray;
        // Current drawing color for text mode; independent of background lock.
        private Color _mainFontColor = Color.Black;

        // ── On/Off per-tool state ───────────────────────────────────────────────
        private bool _mainBold;
        private bool _mainItalic;
        private bool _mainUnderline;

        // ── Erase drag state ─────────────────────────────────────────────────────
        private bool _mainErasing;
        private Point _mainEraseStart;
        private Point _mainEraseEnd;

        // ── Brush drag state ─────────────────────────────────────────
        private bool _mainBrushing;
        private Point _mainBrushLastPt;
        private Bitmap _mainBrushUndoSnapshot;
        private Cursor _mainBrushCursor;
        private const float MainBrushPenWidth = 20f;

        // ── Text tool state ─────────────────────────────────────
        private bool _mainTextActive;        // true = a text box is placed and awaiting OK/Cancel

        private bool _mainTextCreating;       // true = user is Click+Dragging to establish text area size
        private Point _mainTextCreateStart;      // start point (screen coords) of Click+Drag

        private bool _mainTextDragging;       // true = currently Drag-moving the text area

        private Point _mainTextDragStart;      // mouse-down position at start of Drag move
        private Rectangle _mainTextRectStart;     // text area at time drag began (Drag move delta)
        private Rectangle _mainTextRect = Rectangle.Empty;
        private int _mainTextResizeHandle = -1;

        // Click position in text = insertion caret index (0…char count).
        private int _mainTextCaret;
        private StringBuilder _mainLiveText = new StringBuilder();
        private Timer _mainTextCursorTimer;
        // Inset from text area edges to the first text line (drawing + hit-test). Larger = more cushion at top.
        private const float MainTextBoxPad = 4.2f;
        private bool _mainTextCursorOn = true;
        private Bitmap _mainInsertImageBitmap;
        private Bitmap _mainInsertImageOriginal;
        private Rectangle _mainInsertImageRect = Rectangle.Empty;
        private bool _mainInsertImagePlaced;
        private bool _mainInsertImageDragging;
        private MainInsertImageDragMode _mainInsertImageDragMode;
        private Point _mainInsertDragStart;
        private Rectangle _mainInsertRectStart;
        private string _mainInsertImageSourcePath;
        private int _mainInsertFolderSlot;

        private const string REG_INSERT_FOLDER_PREFIX = "insertImageQuickFolder";
        private const int INSERT_QUICK_FOLDER_MAX = 3;
        private static string appVersion;
        private static string appTitle;
        private const string APP_REGISTRY_KEY = @"SOFTWARE\PrilaVik\drasaTro";
        private string downloadPath = Environment.GetEnvironmentVariable("USERPROFILE") + @"\Downloads";

        private string eventCodeParam;
        private string eventNote;
        private const string WEB_BROWSER_MAIN_URL = @"https://companion.example/mktg/common/current/index2.php";
        private const string WEB_BROWSER_HELP_URL = @"https://companion.example/help/drasaTro/current/index.php";
        private const string WEB_BROWSER_MKTG_2_URL = @"https://companion.example/mktg/common/current/index2.php";


        private const string OPEN_OR_DRAG = "Open a image file, paste an image, or drag & drop a image file here!\n";

        private const string REG_LAST_FOLDER = "lastOpenFolder";
        private const string REG_RECENT_PREFIX = "recentFile";
        private const string REG_RECENT_PAGE_PREFIX = "recentPage";   // 0-based last-viewed page, parallel to recentFileN
        /// <summary>
        /// This is the count of registry slot pairs, recentFile0..6 with recentPage0..6. Changing
        /// it changes which slots are read, written and blanked.
        /// </summary>
        private const int RECENT_FILE_MAX = 7;
        private const string REG_SAVED_WH_PREFIX = "savedRectWH";
        private const int SAVED_WH_MAX = 3;
        private const string REG_SAVED_TL_PREFIX = "savedRectTL";
        private const int SAVED_TL_MAX = 3;

        private const string REG_INSERTED_IMAGE_PREFIX = "insertedImage";
        private const int INSERT_FILE_MAX = 7;
        private bool _insertImageRightClickPending;

        // ── Page Numbering settings (registry keys + defaults) ────────────────
        private const string REG_PAGENUM_LOC = "pageNumLocation";   // 0=BR 1=BC 2=BL 3=TR 4=TC 5=TL
        private const string REG_PAGENUM_TOTAL = "pageNumShowTotal";  // "1"/"0"
        private const string REG_PAGENUM_SKIP  = "pageNumSkip";       // "0".."9" pages left unnumbered
        private const string REG_PAGENUM_START = "pageNumStart";      // "1".."9"
        private const string REG_PAGENUM_PREFIX = "pageNumPrefix";     // "None", "Page", "Trang"
        private const string REG_PAGENUM_FONT = "pageNumFontSize";   // number / "auto"
        private const string REG_PAGENUM_OX = "pageNumOffsetX";     // px from edge (h-centre ignores)
        private const string REG_PAGENUM_OY = "pageNumOffsetY";     // px from edge (v-centre ignores)
        private const string REG_PAGENUM_COLOR = "pageNumColor";     // hex / empty = auto

        // Text-edit tool font preferences.
        private const string REG_FONT_FAMILY = "editFontFamily";
        private const string REG_FONT_SIZE = "editFontSize";
        private const string REG_FONT_BOLD = "editFontBold";
        private const string REG_FONT_ITALIC = "editFontItalic";
        private const string REG_FONT_UNDERLINE = "editFontUnderline";

        // ── Selection rectangle handles ──────────────────────────────────────────
        private const int   SEL_HANDLE_SIZE = 8;   // px square
        /// <summary>
        /// SEL_HANDLE_SIZE is the side length of each of these eight handles.
        /// </summary>
        private int _resizeHandleIndex = -1; // -1=none, 0=TL,1=TC,2=TR,3=ML,4=MR,5=BL,6=BC,7=BR
        // ── Page Divide (Tools ▸ Divide) ──────────────────────────────────────
        // Four independently adjustable free-form rectangles (image coords).
        private bool _divideMode;
        private readonly DivideCropRect[] _divideRects = new DivideCropRect[4];
        private int _divideActiveSlot = -1;   // 0..3 selected rect, -1 = none (after a mode exit)
        private int _divideDrawSlot = -1;     // slot being Click+Dragged to create/resize
        private int _divideResizeHandle = -1; // -1 none, 0TL,1TC,2TR,3ML,4MR,5BL,6BC,7BR
        private bool _divideDrawDragging;
        private Point _divideDrawStart;
        private Point _divideDrawCur;
        private bool _divideMoving;
        private Point _divideDragOrigin;
        private DivideCropRect _divideDragStart;
        private Button btnDivideRotLeft;
        private Button btnDivideRotRight;
        private int _dividePairStart;
        private bool _divideOverlaysVisible;
        // Guards the A5-specific save behaviour while toggling divide mode on/off.
        private bool _divideSkipA5SaveOnToggle;
        private ToolStripMenuItem miToolsDivide;
        private ToolStripMenuItem miToolsDivideToggle;
        private ToolStripMenuItem miToolsDivideRect1;
        private ToolStripMenuItem miToolsDivideRect2;
        private ToolStripMenuItem miToolsDivideRect3;
        private ToolStripMenuItem miToolsDivideRect4;
        private ToolStripMenuItem miToolsDivideApply;

        private IContainer components;
        private Panel leftPanel; private PictureBox pbLogo;
        private Label lblAlwaysOnTop; private Label lblHelp;
        private Button btnSave;
        private CheckBox cbNameCardTop; private CheckBox cbNameCardBottom;
        private Button btnShowNameCard; private Button btnSaveNameCard;
        private MainImageScrollPanel mainImageScrollPanel;
        private PictureBox pbMain;
        private Panel pnlMainTextHandle;
        private Button btnMainOverlayCommit;
        private Button btnMainOverlayCancel;
        private Panel bottomPanel;
        private Panel imageListPanel; private ThumbnailListBox lbImages;
        private Panel rightPanel;
        private TextBox txtDebug;
        // ── Combined editing strip: one widget per tool ───────────────────
        private Panel mainEditToolPanel;
        private Button btnMainZoomFit;
        private Button btnMainZoomActual;
        private Button btnMainEraseTool;
        private Button btnMainBrushTool;
        private Button btnMainTextTool;
        private Button btnMainInsertImage;
        private ComboBox cmbMainFontFamily;
        private NumericUpDown nudMainFontSize;
        private Button btnMainBold;
        private Button btnMainItalic;
        private Button btnMainUnderline;
        // ── Crop overlay (floats over pbMain) ──
        private Panel pnlCropHandle;
        private Button btnCropOverlayCommit;
        private Button btnCropOverlayCancel;
        private Button btnMainPickBgColor;
        private Panel panelMainBgColor;
        private Button btnMainPickFontColor;
        private Panel panelMainBrushColor;
        private Panel panelMainFontColor;
        private Button btnMainEyedropBg;
        private Button btnMainEyedropBrush;
        private Button btnMainEyedropFont;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem miFile;
        private ToolStripMenuItem miEdit;
        private ToolStripMenuItem miView;
        private ToolStripMenuItem miPage;
        private ToolStripMenuItem miTools;
        private ToolStripMenuItem miHelp;
        // File
        private ToolStripMenuItem miFileNew;
        private ToolStripMenuItem miFileOpen;
        private ToolStripMenuItem miFileRecentFiles;
        private ToolStripSeparator tsSepFile1;
        private ToolStripMenuItem miFileSave;
        private ToolStripMenuItem miFileSaveAs;
        private ToolStripMenuItem miFileConvertGrayscale;
        private ToolStripSeparator tsSepFileBeforeGrayscale;
        private ToolStripSeparator tsSepFileAfterGrayscale;
        private ToolStripMenuItem miFileLocateCurrent;
        private ToolStripMenuItem miFileOpenTempFolder;
        private ToolStripSeparator tsSepFile3;
        private ToolStripMenuItem miFileAppend;
        private ToolStripMenuItem miFileAppendPdf;
        private ToolStripMenuItem miFileAppendImages;
        private ToolStripMenuItem miFileAppendBlank;
        private ToolStripMenuItem miFileMergePdfs;
        private ToolStripSeparator tsSepFileMerge;
        private ToolStripMenuItem miFileProperties;
        private ToolStripMenuItem miFileSecurity;
        private ToolStripSeparator tsSepFile4;
        private ToolStripMenuItem miFileClose;
        private ToolStripMenuItem miFileExit;
        // Edit
        private ToolStripMenuItem miEditUndo;
        private ToolStripMenuItem miEditRedo;
        private ToolStripSeparator tsSepEdit1;
        private ToolStripMenuItem miEditSelectAll;
        private ToolStripMenuItem miEditDeselectAll;
        private ToolStripSeparator tsSepEdit2;
        private ToolStripMenuItem miEditCropSelection;
        private ToolStripMenuItem miEditDeleteSelPages;
        // View
        private ToolStripMenuItem miViewZoomToFit;
        private ToolStripMenuItem miViewZoomToWidth;
        private ToolStripMenuItem miViewActualSize;
        private ToolStripSeparator tsSepView1;
        private ToolStripMenuItem miViewMode;
        private ToolStripMenuItem miViewModeSinglePage;
        private ToolStripMenuItem miViewModeContinuous;
        private ToolStripMenuItem miViewModeTwoPages;
        private ToolStripMenuItem miViewFullScreen;
        private ToolStripSeparator tsSepView2;
        private ToolStripMenuItem miViewPanels;
        private ToolStripMenuItem miViewPanelsThumbnails;
        private ToolStripMenuItem miViewPanelsBookmarks;
        private ToolStripMenuItem miViewPanelsComments;
        private ToolStripMenuItem miViewToolbar;
        // Page
        private ToolStripMenuItem miPageInsertPdf;
        private ToolStripMenuItem miPageInsertImages;
        private ToolStripMenuItem miPageInsertBlank;
        private ToolStripSeparator tsSepPageAfterInsertBlank;
        private ToolStripMenuItem miPageAppendPdf;
        private ToolStripMenuItem miPageAppendImages;
        private ToolStripMenuItem miPageAppendBlank;
        private ToolStripSeparator tsSepPageInsert;
        private ToolStripMenuItem miPageMovePages;
        private ToolStripMenuItem miPageDeleteCurPage;
        private ToolStripMenuItem miPageExtractPages;
        private ToolStripSeparator tsSepPage1;
        private ToolStripMenuItem miPageSplitPdf;
        private ToolStripSeparator tsSepPage2;
        private ToolStripMenuItem miPageConvertGrayscale;
        // Tools
        private ToolStripMenuItem miToolsTextEditMode;
        private ToolStripMenuItem miToolsInsertImage;
        private ToolStripMenuItem miToolsMakeTransparent;
        private ToolStripMenuItem miToolsInsertText;
        private ToolStripMenuItem miToolsEraseRegion;
        private ToolStripMenuItem miToolsFreehandDraw;
        private ToolStripSeparator tsSepTools1;
        private ToolStripMenuItem miToolsAnnotations;
        private ToolStripMenuItem miToolsAnnHighlight;
        private ToolStripMenuItem miToolsAnnUnderline;
        private ToolStripMenuItem miToolsAnnStrikeout;
        private ToolStripMenuItem miToolsAnnStickyNote;
        private ToolStripMenuItem miToolsAnnTextBox;
        private ToolStripMenuItem miToolsShapes;
        private ToolStripMenuItem miToolsShapesRect;
        private ToolStripMenuItem miToolsShapesEllipse;
        private ToolStripMenuItem miToolsShapesArrow;
        private ToolStripSeparator tsSepTools2;
        private ToolStripMenuItem miToolsRedact;
        private ToolStripMenuItem miToolsRedactMark;
        private ToolStripMenuItem miToolsRedactApply;
        private ToolStripMenuItem miToolsRedactRemMeta;
        private ToolStripMenuItem miToolsOcr;
        private ToolStripMenuItem miToolsOcrCurPage;
        private ToolStripMenuItem miToolsOcrAllPages;
        private ToolStripSeparator tsSepTools3;
        private ToolStripMenuItem miToolsHeaderFooter;
        private ToolStripMenuItem miToolsWatermark;
        private ToolStripMenuItem miToolsPageNumbering;
        private ToolStripSeparator tsSepTools4;
        private ToolStripMenuItem miToolsFindText;
        private ToolStripSeparator tsSepTools5;
        private ToolStripMenuItem miToolsConvertBw;
        // Help
        private ToolStripMenuItem miHelpUserGuide;
        private ToolStripMenuItem miHelpAbout;
        private ToolStripSeparator tsSepHelp1;
        private ToolStripMenuItem miHelpRegister;
        private ToolStripMenuItem miHelpPaidFeatures;
        private Panel panelBottom;
        private WebBrowser wbMarketing;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel tssMenuOrSuggestion;
        private ToolStripProgressBar tspConvertProgress;
        private ToolStripStatusLabel tssRectSize;
        private ToolTip toolTip1;
        private Button btnMakeTransparent;  // live grayscale → transparent alpha
        private string _tssRectSizeBlank = "";

        private Label lblToolbar;

        public MainForm()
        {
            // The designer controls are created first; mainImageScrollPanel must exist before its
            // Resize handler is attached.
            InitializeComponent();
            InitStatusProgressBar();
            // vxFormUtil is given the application key before anything in this form reads or writes
            // the recent-file and folder values through it.
            vxFormUtil.Initialize(APP_REGISTRY_KEY);
            mainImageScrollPanel.Resize += MainImageScrollPanel_Resize;
        }

        /// <summary>
        /// Rebuilds the MRU list from registry slots recentFile0..recentFile6, in slot order. Slots
        /// that are empty or whose file no longer exists are skipped, so a list index does not have
        /// to match the slot number it came from. When this list is persisted again, those gaps
        /// close up and missing files drop out for good.
        /// </summary>
        private List<RecentFileEntry> GetRecentFileEntries()
        {
            var list = new List<RecentFileEntry>();
            for (int i = 0; i < RECENT_FILE_MAX; i++)
            {
                string path = vxFormUtil.ReadOneItemFromRegistry(REG_RECENT_PREFIX + i, null);
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) continue;
                int page = 0;
                // TryParse leaves page at 0 when the stored text is missing, empty or not a
                // number. Cleared slots hold "", so they read back as page 0 rather than failing.
                int.TryParse(vxFormUtil.ReadOneItemFromRegistry(REG_RECENT_PAGE_PREFIX + i, "0"), out page);
                // A negative stored page is treated as the first page. Every reader and writer
                // here keeps PageIndex at 0 or above.
                if (page < 0) page = 0;
                list.Add(new RecentFileEntry { Path = path, PageIndex = page });
            }
            return list;
        }

        private void PersistRecentFileEntries(List<RecentFileEntry> list)
        {
            // This trims the caller's list in place, so after the call the list holds at most
            // RECENT_FILE_MAX entries. Callers insert at the front and rely on this to drop the
            // oldest entry.
            if (list.Count > RECENT_FILE_MAX)
                list.RemoveRange(RECENT_FILE_MAX, list.Count - RECENT_FILE_MAX);
            // All RECENT_FILE_MAX slots are written every time. If the list shrank, the slots it
            // no longer fills get blanked, so no stale entry from a longer list survives.
            for (int i = 0; i < RECENT_FILE_MAX; i++)
            {
                if (i < list.Count)
                {
                    vxFormUtil.WriteOneItemToRegistry(REG_RECENT_PREFIX + i, list[i].Path);
                    // The path and page slots are written as a pair at the same index.
                    // GetRecentFileEntries depends on recentPageN belonging to recentFileN.
                    vxFormUtil.WriteOneItemToRegistry(REG_RECENT_PAGE_PREFIX + i,
                        Math.Max(0, list[i].PageIndex).ToString());
                }
                else
                {
                    vxFormUtil.WriteOneItemToRegistry(REG_RECENT_PREFIX + i, "");
                    vxFormUtil.WriteOneItemToRegistry(REG_RECENT_PAGE_PREFIX + i, "");
                }
            }
        }

        /// <summary>
        /// Resolve a page index restored from the Recent-Files list against what the
        /// document actually has now (file may have shrunk or grown since last session).
        /// Falls back to the last page when the requested index is out of range.
        /// </summary>
        private int ResolveRestoredPageIndex(int requested, int pageCount)
        {
            // With no pages there is nothing to clamp to, so 0 comes back silently without a
            // message.
            if (pageCount <= 0) return 0;
            // An in-range index comes back unchanged with no message. The notice below appears
            // only when a clamp actually happened.
            if (requested >= 0 && requested < pageCount) return requested;
            // A negative request falls back to the first page, and one past the end falls back to
            // the last page. For example, requested 12 with pageCount 5 gives fallback 4. The
            // message then reads "page 13 ... has 5 page(s) ... Opening page 5", because it shows
            // 1-based numbers.
            int fallback = requested < 0 ? 0 : pageCount - 1;
            MessageBox.Show(
                this,
                ConfirmMessage(
                    $"Could not restore page {requested + 1} (this file has {pageCount} page(s)). Opening page {fallback + 1}.\n\n" +
                    $"Không mở được trang {requested + 1} (file có {pageCount} trang). Đang mở trang {fallback + 1}."),
                AppNameAndVersion,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return fallback;
        }

        /// <summary>
        /// Returns the remembered page index for the given file path, or null
        /// if the file is not in the MRU list.
        /// </summary>
        private int? TryGetRecentPageIndex(string path)
        {
            // Null means "not remembered", which callers can tell apart from a remembered page 0.
            if (string.IsNullOrEmpty(path)) return null;
            var entries = GetRecentFileEntries();
            for (int i = 0; i < entries.Count; i++)
                if (string.Equals(entries[i].Path, path, StringComparison.OrdinalIgnoreCase))
                    return Math.Max(0, entries[i].PageIndex);
            return null;
        }

        /// <summary>
        /// Push / refresh a path at the top of the MRU list and remember the
        /// 0-based page index the user is currently viewing (so we can jump
        /// straight back to it next time the file is reopened).
        /// Pass an explicit pageIndexOverride when the caller already knows the page
        /// (e.g. right after loading, before _isPdf/pageIndex is reset).
        /// </summary>
        private void AddRecentFile(string path, int? pageIndexOverride = null)
        {
            if (string.IsNullOrEmpty(path)) return;
            // The override wins even when it is 0. Without it, a negative pageIndex (nothing shown
            // yet) is stored as page 0.
            int page = pageIndexOverride ?? Math.Max(0, pageIndex);
            var entries = GetRecentFileEntries();
            // Any existing entry for the same file is removed before inserting. This keeps each
            // path in the list once, and moving it to the top does not push another file out.
            entries.RemoveAll(f => string.Equals(f.Path, path, StringComparison.OrdinalIgnoreCase));
            // The new entry goes to the front. PersistRecentFileEntries then cuts the list at
            // RECENT_FILE_MAX, so the eighth, oldest entry is discarded.
            entries.Insert(0, new RecentFileEntry { Path = path, PageIndex = Math.Max(0, page) });
            PersistRecentFileEntries(entries);
            // The last-open folder follows every file added here, so the next Open dialog starts
            // beside it.
            vxFormUtil.WriteOneItemToRegistry(REG_LAST_FOLDER, Path.GetDirectoryName(path));
            // The menu is rebuilt from the registry just written, so it shows the new order and
            // page at once.
            PopulateRecentFilesMenu();
        }

        /// <summary>
        /// Update the stored page for the currently active document whenever
        /// the user navigates.
        /// No-op if nothing is currently loaded.
        /// </summary>
        private void RememberRecentPage()
        {
            // pageIndex below 0 means no page is on screen, so nothing is written.
            if (pageIndex < 0) return;
            // For a PDF the page is stored against the source PDF path, not the working page image
            // on disk. The MRU list holds the source path.
            if (_isPdf && !string.IsNullOrEmpty(_pdfSourcePath))
            {
                UpdateRecentPageForPath(_pdfSourcePath, pageIndex);
                return;
            }

            string img = GetCurrentImageSourcePath();
            if (string.IsNullOrEmpty(img)) return;
            var entries = GetRecentFileEntries();
            int idx = entries.FindIndex(e => string.Equals(e.Path, img, StringComparison.OrdinalIgnoreCase));
            // When the current image is not listed itself, the first MRU entry that is any file of
            // the open image set is updated instead.
            if (idx < 0 && _imageSourceFiles != null)
                idx = entries.FindIndex(e =>
                    _imageSourceFiles.Any(p => string.Equals(p, e.Path, StringComparison.OrdinalIgnoreCase)));
            // Only files already in the MRU list get their page updated. This method never adds a
            // new entry.
            if (idx < 0) return;
            entries[idx].PageIndex = pageIndex;
            PersistRecentFileEntries(entries);
        }

        /// <summary>
        /// Update the stored page for an explicit source path (e.g. the PDF source
        /// while the UI is currently showing an extracted working image).
        /// No-op if the path is not in the MRU list.
        /// </summary>
        private void UpdateRecentPageForPath(string path, int page)
        {
            // Unlike RememberRecentPage, this takes the path explicitly, so it works no matter
            // which file the UI is showing right now.
            if (string.IsNullOrEmpty(path)) return;
            var entries = GetRecentFileEntries();
            int idx = entries.FindIndex(e => string.Equals(e.Path, path, StringComparison.OrdinalIgnoreCase));
            if (idx < 0) return;
            // The page is clamped to 0 or above here as well, keeping the non-negative rule for
            // stored pages.
            entries[idx].PageIndex = Math.Max(0, page);
            PersistRecentFileEntries(entries);
        }

        private void PopulateRecentFilesMenu()
        {
            // This can be reached before the menu item exists; the guard skips the rebuild until
            // then.
            if (miFileRecentFiles == null) return;

            // Items are cleared first so repeated rebuilds do not stack duplicate entries.
            miFileRecentFiles.DropDownItems.Clear();

            var list = GetRecentFileEntries();

            if (list.Count == 0)
            {
                // A disabled placeholder keeps the submenu from opening empty.
                miFileRecentFiles.DropDownItems.Add(new ToolStripMenuItem("(none)") { Enabled = false });
                return;
            }

            for (int i = 0; i < list.Count; i++)
            {
                var entry = list[i]; // keep captured by value so Click always uses the right page
                // The path is a fresh local on each pass, so every Click handler holds its own
                // file rather than the last one in the loop.
                string path = entry.Path;
                var mi = new ToolStripMenuItem(
                    $"{i + 1}.  {Path.GetFileName(path)}  (p.{entry.PageIndex + 1})  —  {ShortenPath(Path.GetDirectoryName(path), 48)}")
                {
                    ToolTipText = path
                };
                // The handler receives only the path; the page in the label is not passed to the
                // loader from here.
                mi.Click += (ss, ee) => LoadFileFromPath(path, true);
                miFileRecentFiles.DropDownItems.Add(mi);
            }
        }

        /// <summary>Returns the best starting folder for Open / Save dialogs.
        /// Priority: last-used folder → currently loaded file's folder → empty (dialog decides).</summary>
        private string GetLastOpenFolder()
        {
            // 1. Dedicated "last folder" key — most reliable, written on every open/save
            string lastFolder = vxFormUtil.ReadOneItemFromRegistry(REG_LAST_FOLDER, "");
            // A remembered folder that has since been deleted or disconnected is skipped, so the
            // dialog is not pointed at a path that is gone.
            if (!string.IsNullOrEmpty(lastFolder) && Directory.Exists(lastFolder))
                return lastFolder;

            // 2. Folder of the currently loaded file (legacy path key kept in sync)
            string lastFile = vxFormUtil.ReadOneItemFromRegistry("imageFullPath", "");
            if (!string.IsNullOrEmpty(lastFile))
            {
                string folder = Path.GetDirectoryName(lastFile);
                // Path.GetDirectoryName returns null for a root path, and Directory.Exists(null)
                // is false, so that case falls through to the empty result.
                if (Directory.Exists(folder))
                    return folder;
            }

            // 3. Give up — let the dialog open at its own default (usually Documents)
            return "";
        }
    }
}
