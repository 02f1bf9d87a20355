/*
 * Runs a page-based document session in which every page is an image file in a temporary session
 * folder, whether the source was a folder of images (copied in) or a PDF (rendered page by page).
 * pageFiles and pageIndex name the pages and the shown one, and originalImage holds the shown
 * page's pixels; most operations write a page file and then reload or refresh from disk. Before
 * leaving a page or reading page files, the shown page's edits are flushed to its file, and the
 * navigating flag is set around LoadImageFromPath so that it keeps the index the caller chose.
 * Rotate, deskew, reorder, extract and delete marks work on these files, and
 * RebuildPdfFromTempFolder turns the kept pages into a PDF. A second view shows all pages stacked
 * or two at a time, laid out from their pixel sizes, with decoded pages kept in a cache that a
 * timer fills.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Advanced;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;


using System.Runtime.InteropServices;

using PdfiumViewer;


namespace drasaTro
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Writes the composed card shown in pbMain as a JPEG with the encoder's default settings,
		/// then ends the name card session. The top and bottom part files are deleted, their
		/// registry entries are emptied, the in-memory parts are disposed and the check boxes and
		/// buttons are reset.
		/// </summary>
		private void btnSaveNameCard_Click(object sender, EventArgs e)
		{

			// With no image shown there is nothing to write, and the name card state is left as it
			// is.
			if (pbMain.Image == null)
			{
				return;
			}
			// The card goes beside the open document, not into its temporary working folder.
			string docPath = GetCurrentDocumentFullPath();
			string outDir = string.IsNullOrEmpty(docPath)
			   ? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
			   : Path.GetDirectoryName(docPath);


			// The name carries the time to the second, so saves made in different seconds get
			// different files in the same folder.
			string fileName = DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + "_namecard.jpg";
			string outPath = Path.Combine(outDir, fileName);

			pbMain.Image.Save(outPath, System.Drawing.Imaging.ImageFormat.Jpeg);

			// The part paths are cleared in memory and in the registry, so a restart does not
			// bring back parts that were already used.
			TryDeleteFile(nameCardTopPath);
			TryDeleteFile(nameCardBottomPath);
			nameCardTopPath = null;
			nameCardBottomPath = null;
			vxFormUtil.WriteOneItemToRegistry("nameCardTopPath", "");
			vxFormUtil.WriteOneItemToRegistry("nameCardBottomPath", "");

			memNameCardTop?.Dispose();
			memNameCardTop = null;
			memNameCardBottom?.Dispose();
			memNameCardBottom = null;
			cbNameCardTop.Checked = false;
			cbNameCardBottom.Checked = false;
			btnSaveNameCard.Visible = false;
			UpdateNameCardButtons();
		}

		/// <summary>
		/// With a page list, the work goes to the file-based ApplyDeskewToPage, which handles undo
		/// and reloading. Without one, originalImage is rotated in memory after an undo point is
		/// captured. The bounding box grows to hold the rotated page: for a 1000x1400 image at 1
		/// degree, cos is about 0.99985 and sin about 0.01745, so newW = (int)(999.85 + 24.43) =
		/// 1024 and newH = (int)(17.45 + 1399.79) = 1417.
		/// </summary>
		private void DeskewCurrentPage(float angle)
		{
			if (pageFiles != null && pageIndex >= 0 && pageIndex < pageFiles.Length)
			{
				ApplyDeskewToPage(pageIndex, angle);
				MarkDocumentDirty();
				return;
			}
			if (originalImage == null)
			{
				return;
			}
			// The undo point is captured before originalImage is disposed and replaced below.
			CaptureUndoPoint();

			int w = originalImage.Width;
			int h = originalImage.Height;

			double rad = angle * Math.PI / 180.0;
			double cos = Math.Abs(Math.Cos(rad));
			double sin = Math.Abs(Math.Sin(rad));

			// new image size after rotation
			int newW = (int)(w * cos + h * sin);
			int newH = (int)(w * sin + h * cos);

			// The source's pixel format and DPI are kept, so the result saves with the same
			// resolution as before.
			Bitmap result = new Bitmap(newW, newH, originalImage.PixelFormat);
			result.SetResolution(originalImage.HorizontalResolution,originalImage.VerticalResolution);

			using (Graphics g = Graphics.FromImage(result))
			{
				// fill background (usually white)
				g.Clear(Color.White);

				// move origin to center of new image
				g.TranslateTransform(newW / 2f, newH / 2f);

				// GDI+ prepends each transform by default, so each pixel is first shifted by half
				// the old size, then rotated about the origin, and finally moved to the new
				// image's centre. The uncovered corners keep the white fill.
				g.RotateTransform(angle);

				// move back so that the image is centered
				g.TranslateTransform(-w / 2f, -h / 2f);

				g.InterpolationMode = InterpolationMode.HighQualityBicubic;

				g.DrawImage(originalImage, 0, 0);
			}

			// The old bitmap can only be disposed here, after DrawImage has finished reading it.
			originalImage.Dispose();
			originalImage = result;
			pbMain.Image = originalImage;
			// The selection is cleared because its coordinates refer to the old, smaller image.
			selRect = Rectangle.Empty;
			pbMain.Invalidate();
			// A failed flush leaves the rotated image in memory only; the document is still marked
			// dirty.
			try
			{
				FlushCurrentPageToWorkingFile();
			}
			catch
			{
			}
			MarkDocumentDirty();
		}

		/// <summary>
		/// Lists the .png, .jpg, .jpeg and .bmp files in the folder of currentPath, sorted by name
		/// without regard to case and cut to the first MAX_PAGES. The index is then set to
		/// currentPath's place in the list. An empty path or a missing folder leaves pageFiles null
		/// and pageIndex -1.
		/// </summary>
		private void BuildPageList(string currentPath)
		{
			pageFiles = null;
			pageIndex = -1;

			if (string.IsNullOrEmpty(currentPath))
				return;

			string folder = Path.GetDirectoryName(currentPath);
			if (!Directory.Exists(folder))
				return;

			string[] exts = { ".png", ".jpg", ".jpeg", ".bmp" };

			var files = new List<string>();
			foreach (var ext in exts)
				files.AddRange(Directory.GetFiles(folder, "*" + ext));

			files.Sort(StringComparer.OrdinalIgnoreCase);

			if (files.Count > MAX_PAGES)
				files = files.GetRange(0, MAX_PAGES);

			pageFiles = files.ToArray();
			// Array.IndexOf compares strings exactly, so a path that differs in case, or one cut
			// off by the cap, falls back to page 0.
			pageIndex = Array.IndexOf(pageFiles, currentPath);
			if (pageIndex < 0 && pageFiles.Length > 0)
				pageIndex = 0;
		}
		// In the two-page view one step moves a whole spread.
		private int PageNavStep()
		{
			return _pageDisplayMode == PageDisplayMode.TwoPages ? 2 : 1;
		}
		/// <summary>
		/// Steps back one page, or one spread in the two-page view, stopping at page 0. With the
		/// two-page view on page 1 the target is -1, which is clamped to 0; already on page 0
		/// nothing happens.
		/// </summary>
		private void GotoPrevPage()
		{
			if (pageFiles == null || pageFiles.Length == 0)
					return;
			int step = PageNavStep();
			int newIndex = pageIndex - step;
			if (newIndex < 0)
				newIndex = 0;
			if (newIndex == pageIndex)
				return;
			// The old index is kept so that its thumbnail can be redrawn from the file that was
			// just flushed.
			int prevIdx = pageIndex;
			try
			{
				FlushCurrentPageToWorkingFile();
			}
			catch
			{
			}
			if (prevIdx >= 0 && prevIdx < pageFiles.Length)
				lbImages.RefreshThumbnail(prevIdx);
			pageIndex = newIndex;
			// While navigating is set, LoadImageFromPath keeps the pageIndex set here instead of
			// rebuilding the list. The finally block resets the flag even when loading throws.
			navigating = true;
			try
			{
				LoadImageFromPath(pageFiles[pageIndex]);
			}
			finally
			{
				navigating = false;
			}
		}
		/// <summary>
		/// Forward counterpart of GotoPrevPage, stopping at the last page. With 5 pages, index 3
		/// and a step of 2, the target 5 is clamped to 4.
		/// </summary>
		private void GotoNextPage()
		{
			if (pageFiles == null || pageFiles.Length == 0)
					return;
			int step = PageNavStep();
			int newIndex = pageIndex + step;
			if (newIndex >= pageFiles.Length)
				newIndex = pageFiles.Length - 1;
			if (newIndex == pageIndex)
				return;
			int prevIdx = pageIndex;
			try
			{
				FlushCurrentPageToWorkingFile();
			}
			catch
			{
			}
			if (prevIdx >= 0 && prevIdx < pageFiles.Length)
				lbImages.RefreshThumbnail(prevIdx);
			pageIndex = newIndex;
			navigating = true;
			try
			{
				LoadImageFromPath(pageFiles[pageIndex]);
			}
			finally
			{
				navigating = false;
			}
		}
		/// <summary>
		/// As in DeskewCurrentPage, a page list sends the work to the file-based ApplyRotateToPage.
		/// Otherwise the loaded image is turned in place with RotateFlip and flushed to its working
		/// file.
		/// </summary>
		private void RotateCurrentPage(RotateFlipType rft)
		{
			if (pageFiles != null && pageIndex >= 0 && pageIndex < pageFiles.Length)
			{
				ApplyRotateToPage(pageIndex, rft);
				MarkDocumentDirty();
				return;
			}
			if (originalImage == null)
			{
				return;
			}
			// RotateFlip swaps width and height for quarter turns, and the selection is cleared
			// because its coordinates no longer fit.
			originalImage.RotateFlip(rft);
			pbMain.Image = originalImage;
			selRect = Rectangle.Empty;
			pbMain.Invalidate();
			try
			{
				FlushCurrentPageToWorkingFile();
			}
			catch
			{
			}
			MarkDocumentDirty();
		}
		/// <summary>
		/// Switches pbMain to actual size, where the edit tools work, and shows a bilingual tip; it
		/// does nothing while no page is loaded.
		/// </summary>
		private void EnterPageEditMode()
		{
			if (originalImage == null)
				return;
			ApplyMainZoomActual();
			SetStatusTip("Edit mode (100% zoom): use Erase, Text, or Insert Image on the toolbar. / Chế độ sửa (zoom 100%): dùng Xóa, Chữ hoặc Chèn ảnh trên thanh công cụ.");

		}
		/// <summary>
		/// Deletes the file if it exists. An empty path or any IO error is passed over silently, so
		/// callers can use it on stale paths.
		/// </summary>
		private void TryDeleteFile(string path)
		{
			if (string.IsNullOrEmpty(path))
				return;
			try
			{
				if (File.Exists(path))
					File.Delete(path);
			}
			catch
			{
				// ignore errors
			}
		}
		/// <summary>
		/// Accepts a drop as a copy only when the first dropped file has one of the five supported
		/// extensions; any other data gets the no-drop cursor.
		/// </summary>
		private void MainForm_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var files = (string[])e.Data.GetData(DataFormats.FileDrop);
				if (files != null && files.Length > 0)
				{
					// Only the first dropped file is checked, by its lower-case extension.
					string ext = Path.GetExtension(files[0]).ToLower();
					if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp" || ext == ".pdf")
					{
						e.Effect = DragDropEffects.Copy;
						return;
					}
				}
			}
			e.Effect = DragDropEffects.None;
		}
		/// <summary>
		/// Checks again, because the drop event carries its own data. Only the first file is
		/// opened, and an unsupported type gets a message.
		/// </summary>
		private void MainForm_DragDrop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop))
					return;
			var files = (string[])e.Data.GetData(DataFormats.FileDrop);
			if (files == null || files.Length == 0)
				return;
			string path = files[0];
			string ext = Path.GetExtension(path).ToLower();
			if (ext != ".png" && ext != ".jpg" && ext != ".jpeg" && ext != ".bmp" && ext != ".pdf")
			{
				MessageBox.Show("Unsupported file type.");
				return;
			}
			LoadFileFromPath(path);
		}

		/// <summary>
		/// Opens a PDF or an image folder session, replacing the current document. If the user
		/// cancels the save prompt, nothing changes. The page of the document being left is
		/// recorded before its session is torn down.
		/// </summary>
		private void LoadFileFromPath(string path, bool promptIfDirty = true)
		{
			if (promptIfDirty && !PromptSaveIfDirty())
				return;
			ExitDivideMode();
			RememberRecentPage();
			// The saved page is read before AddRecentFile records this path with that page, or
			// with 0 when none was saved.
			int? restoredPage = TryGetRecentPageIndex(path);
			ClearUndoRedoStacks();
			AddRecentFile(path, restoredPage ?? 0);
			// The thumbnail list is emptied first, so it never shows the old document's pages
			// during the load.
			lbImages.SetFiles(null, -1);
			if (Path.GetExtension(path).ToLower() == ".pdf")
			{
				_imageSourcePath = null;
				ClearDocumentDirty();
				_isPdf = true;
				// restoreFromRecent tells LoadPdfFromPath to resolve the saved page rather than
				// clamp it directly.
				LoadPdfFromPath(path, restoredPage ?? 0, restoreFromRecent: restoredPage.HasValue);
				RefreshMenuEnabledState();
				return;
			}
			_isPdf = false;
			lbImages.IsPdf = false;
			ClearDocumentDirty();
			// On failure the session method has already shown an error, so the title and menus are
			// not refreshed.
			if (!LoadImageFolderSession(path, restoredPage))
				return;
			UpdateWindowTitle();
			RefreshStatusSuggestion();
			RefreshMenuEnabledState();
		}

		/// <summary>
		/// In an image session each page maps back to the file it was copied from. A missing or
		/// empty entry, or a cleared map, falls back to the single selected source path.
		/// </summary>
		private string GetCurrentImageSourcePath()
		{
			if (_imageSourceFiles != null && pageIndex >= 0 && pageIndex < _imageSourceFiles.Length
				&& !string.IsNullOrEmpty(_imageSourceFiles[pageIndex]))
			{
				return _imageSourceFiles[pageIndex];
			}
			return _imageSourcePath;
		}

		/// <summary>
		/// Returns the folder's supported images sorted by name without regard to case, or an empty
		/// list when the folder is empty or does not exist.
		/// </summary>
		private static List<string> ListImageFilesInFolderSorted(string folder)
		{
			var files = new List<string>();
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
				return files;
			foreach (string ext in new[] { ".png", ".jpg", ".jpeg", ".bmp" })
				files.AddRange(Directory.GetFiles(folder, "*" + ext));
			files.Sort(StringComparer.OrdinalIgnoreCase);
			return files;
		}

		/// <summary>
		/// Copies the selected file's folder of images into a new session folder as Page-001.ext,
		/// Page-002.ext and so on, so edits never touch the originals. _imageSourceFiles keeps the
		/// original path at the same index as each working copy. Returns false, after a message, on
		/// a missing file or any IO failure.
		/// </summary>
		private bool LoadImageFolderSession(string selectedPath, int? restorePageIndex = null)
		{
			try
			{
				if (string.IsNullOrEmpty(selectedPath) || !File.Exists(selectedPath))
					return false;

				CleanupPdfTempFolder();
				_imageSourceFiles = null;

				List<string> orderedPaths = ListImageFilesInFolderSorted(Path.GetDirectoryName(selectedPath));
				// When the folder listing finds nothing, for example because the selected file has
				// another extension, the selected file alone becomes the session.
				if (orderedPaths.Count == 0)
					orderedPaths.Add(selectedPath);

				// Too many files are cut to a window of MAX_PAGES around the selected one. For
				// example, with a cap of 10, 30 files and the selection at 25, start = max(0,
				// min(20, 20)) = 20, so files 20 to 29 are kept; a selection at 2 gives min(-3,
				// 20) = -3 and start 0.
				if (orderedPaths.Count > MAX_PAGES)
				{
					int selIdx = orderedPaths.FindIndex(f =>
						string.Equals(f, selectedPath, StringComparison.OrdinalIgnoreCase));
					if (selIdx < 0)
						selIdx = 0;
					int windowStart = Math.Max(0, Math.Min(selIdx - MAX_PAGES / 2, orderedPaths.Count - MAX_PAGES));
					orderedPaths = orderedPaths.GetRange(windowStart, MAX_PAGES);
				}

				// Every subfolder of the application's temp root is deleted, including leftovers
				// of earlier sessions; a folder that cannot be deleted is skipped.
				string tempRoot = Path.Combine(Path.GetTempPath(), APP_NAME);
				Directory.CreateDirectory(tempRoot);
				foreach (string dir in Directory.GetDirectories(tempRoot))
				{
					try { Directory.Delete(dir, true); } catch { }
				}

				// A GUID folder name keeps each session's files apart from any leftover that could
				// not be deleted.
				string sessionRoot = Path.Combine(tempRoot, Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(sessionRoot);

				var sessionPaths = new List<string>();
				int newPageIndex = 0;
				for (int i = 0; i < orderedPaths.Count; i++)
				{
					string src = orderedPaths[i];
					string ext = Path.GetExtension(src);
					if (string.IsNullOrEmpty(ext))
						ext = PdfWorkingPageExt;
					// The index is padded to three digits, so names sort in page order, and the
					// extension is kept so the working copy stays in the same format. A third file
					// named scan.JPG becomes Page-003.JPG.
					string dest = Path.Combine(sessionRoot, string.Format("Page-{0:D3}{1}", i + 1, ext));
					File.Copy(src, dest, overwrite: true);
					sessionPaths.Add(dest);
					// The selected page is found by a comparison that ignores case, because the
					// listing may spell the path differently.
					if (string.Equals(src, selectedPath, StringComparison.OrdinalIgnoreCase))
						newPageIndex = i;
				}

				// A page saved in the recent list wins over the selected file's position.
				if (restorePageIndex.HasValue && sessionPaths.Count > 0)
					newPageIndex = ResolveRestoredPageIndex(restorePageIndex.Value, sessionPaths.Count);

				// The session folder is stored in the same field as a PDF's folder, so
				// CleanupPdfTempFolder deletes it when the next document opens.
				_pdfTempFolder = sessionRoot;
				_isPdf = false;
				lbImages.IsPdf = false;
				_imageSourceFiles = orderedPaths.ToArray();
				_imageSourcePath = selectedPath;
				pageFiles = sessionPaths.ToArray();
				pageIndex = newPageIndex;
				// imageFullPath is set to the working copy, not to the original, before the load.
				imageFullPath = pageFiles[pageIndex];

				navigating = true;
				try
				{
					LoadImageFromPath(pageFiles[pageIndex]);
				}
				finally
				{
					navigating = false;
				}

				PopulateImageList();
				lbImages.EnsureIndexVisible(pageIndex);
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Failed to load images: " + ex.Message, "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// Makes a single-file session: the app temp root is cleared, and the file is copied as
		/// Working.ext into a new GUID folder that becomes _pdfTempFolder. Returns the copy's path,
		/// or null after an error message.
		/// </summary>
		private string CreateImageWorkingCopy(string sourcePath)
		{
			try
			{
				CleanupPdfTempFolder();
				string tempRoot = Path.Combine(Path.GetTempPath(), APP_NAME);
				Directory.CreateDirectory(tempRoot);
				foreach (string dir in Directory.GetDirectories(tempRoot))
				{
					try { Directory.Delete(dir, true); } catch { }
				}
				string sessionDir = Path.Combine(tempRoot, Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(sessionDir);
				string ext = Path.GetExtension(sourcePath);
				if (string.IsNullOrEmpty(ext))
					ext = PdfWorkingPageExt;
				string workingPath = Path.Combine(sessionDir, "Working" + ext);
				File.Copy(sourcePath, workingPath, overwrite: true);
				_pdfTempFolder = sessionDir;
				return workingPath;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Failed to create working copy: " + ex.Message, "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
		}

		/// <summary>
		/// Allows a PDF of at most MAX_PAGES pages. A larger one gets a bilingual notice titled
		/// with the window text, falling back to appTitle and then APP_NAME, and returns false.
		/// </summary>
		private bool EnsurePdfPageCountAllowed(int pageCount)
		{
			if (pageCount <= MAX_PAGES)
				return true;
			string english =
				"This free version supports up to " + MAX_PAGES + " pages per PDF.\n" +
				"This file has " + pageCount + " pages and cannot be opened.";
			string vietnamese =
				"Phiên bản miễn phí chỉ hỗ trợ tối đa " + MAX_PAGES + " trang mỗi PDF.\n" +
				"File này có " + pageCount + " trang và không thể mở.";
			MessageBox.Show(
				english + "\n\n" + vietnamese,
				this.Text ?? appTitle ?? APP_NAME,
				MessageBoxButtons.OK,
				MessageBoxIcon.Information);
			return false;
		}

		/// <summary>
		/// Checks whether addCount more pages fit under MAX_PAGES, counting a missing page list as
		/// 0 pages. For example, with a cap of 50 and 48 pages, adding 5 gives 53, so the notice
		/// reports room for 2 more and returns false. A count of zero or less always passes.
		/// </summary>
		private bool EnsureRoomForMorePages(int addCount)
		{
			if (addCount <= 0)
				return true;
			int currentCount = pageFiles?.Length ?? 0;
			if (currentCount + addCount <= MAX_PAGES)
				return true;
			int room = Math.Max(0, MAX_PAGES - currentCount);
			string english =
				"This free version supports up to " + MAX_PAGES + " pages.\n" +
				"Current document: " + currentCount + " page(s). You can add at most " + room + " more.";
			string vietnamese =
				"Phiên bản miễn phí chỉ hỗ trợ tối đa " + MAX_PAGES + " trang.\n" +
				"Tài liệu hiện tại: " + currentCount + " trang. Chỉ có thể thêm tối đa " + room + " trang nữa.";
			MessageBox.Show(
				english + "\n\n" + vietnamese,
				this.Text ?? appTitle ?? APP_NAME,
				MessageBoxButtons.OK,
				MessageBoxIcon.Information);
			return false;
		}

		/// <summary>
		/// Renders every PDF page with PdfiumViewer at PdfPageRenderDpi and saves each as a PNG
		/// carrying that DPI into a new GUID folder, then opens the chosen page. The view goes back
		/// to a single page first, because the other views read the page files that are about to be
		/// replaced. A page count over the cap or a render failure deletes the new folder and
		/// closes the session.
		/// </summary>
		private void LoadPdfFromPath(string pdfPath, int focusPage = 0, bool restoreFromRecent = false)
		{
			if (_pageDisplayMode != PageDisplayMode.SinglePage)
				SetPageDisplayMode(PageDisplayMode.SinglePage);
			// This also sets _isPdf to false; it is set true again below, once every page has been
			// written.
			CleanupPdfTempFolder();

			string tempRoot = Path.Combine(Path.GetTempPath(), APP_NAME);
			Directory.CreateDirectory(tempRoot);

			// clean leftover pages...
			foreach (var dir in Directory.GetDirectories(tempRoot))
			{
				try { Directory.Delete(dir, true); } catch { }
			}

			// create a unique temp folder for THIS PDF
			string pdfTempDir = Path.Combine(tempRoot, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(pdfTempDir);

			BeginLongOpCursor();
			try
			{
				using (var doc = PdfiumViewer.PdfDocument.Load(pdfPath))
				{
					int count = doc.PageCount;
					if (!EnsurePdfPageCountAllowed(count))
					{
						try { Directory.Delete(pdfTempDir, true); } catch { }
						CloseCurrentDocumentSession();
						return;
					}
					// Progress runs from 1 to the page count, with one step reported before each
					// page is rendered.
					BeginStatusProgress(count);

					for (int i = 0; i < count; i++)
					{
						ReportStatusProgress(
							i + 1,
							count,
							string.Format(
								"Loading pages {0} of {1}.... / Đang tải trang {2} / {3}....",
								i + 1, count, i + 1, count));

						using (Image img = doc.Render(
							i,
							PdfPageRenderDpi,
							PdfPageRenderDpi,
							PdfiumViewer.PdfRenderFlags.CorrectFromDpi))
						{
							string outPath = PdfWorkingPagePath(pdfTempDir, i + 1);
							SavePngWithDpi(img, outPath, PdfPageRenderDpi);
						}
					}
				}
			}
			catch (Exception ex)
			{
				try
				{
					Directory.Delete(pdfTempDir, true);
				}
				catch
				{
				}

				CloseCurrentDocumentSession();
				MessageBox.Show(
					"Failed to extract PDF pages: " + ex.Message,
					"Error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				return;
			}
			finally
			{
				FinishLongOpUi();
			}

			// Session state is set only after extraction succeeded, so a failure leaves no
			// half-filled PDF session behind.
			_isPdf = true;
			_pdfSourcePath = pdfPath;
			_pdfTempFolder = pdfTempDir;
			_imageSourcePath = null;
			_imageSourceFiles = null;
			ClearDocumentDirty();
			lbImages.IsPdf = true;
			txtDebug.AppendText("Temp folder: " + pdfTempDir + Environment.NewLine);
			txtDebug.SelectionStart = txtDebug.Text.Length;
			txtDebug.ScrollToCaret();
			// The registry remembers the source PDF, not the temp folder, as the last opened file.
			vxFormUtil.WriteOneItemToRegistry("imageFullPath", pdfPath);

			pageFiles = ListPdfWorkingPageFiles(pdfTempDir);
			if (pageFiles == null || pageFiles.Length == 0)
				return;
			// A recent page goes through ResolveRestoredPageIndex; otherwise focusPage is clamped,
			// so 9 with 5 pages gives 4 and -1 gives 0.
			pageIndex = restoreFromRecent
				? ResolveRestoredPageIndex(focusPage, pageFiles.Length)
				: Math.Max(0, Math.Min(focusPage, pageFiles.Length - 1));
			navigating = true;
			try
			{
				LoadImageFromPath(pageFiles[pageIndex]);
			}
			finally
			{
				navigating = false;
			}
			// Errors from scrolling the thumbnail list are ignored, so the page stays open.
			try
			{
				lbImages.EnsureIndexVisible(pageIndex);
			}
			catch
			{
			}

		}


		/// <summary>
		/// Finds the JPEG encoder by its format GUID among the installed GDI+ encoders and throws
		/// when there is none.
		/// </summary>
		private static ImageCodecInfo GetJpegCodec()
		{
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
			{
				if (codec.FormatID == ImageFormat.Jpeg.Guid)
					return codec;
			}
			throw new InvalidOperationException("JPEG codec not found.");
		}

		/// <summary>
		/// Builds an output name in the source PDF's folder from its base name, a dash and the
		/// current time to the minute. Two saves within the same minute produce the same path.
		/// </summary>
		private string BuildPdfOutputPath()
		{
			string folder = Path.GetDirectoryName(_pdfSourcePath);
			string name = Path.GetFileNameWithoutExtension(_pdfSourcePath);

			string ts = DateTime.Now.ToString("yyyyMMdd-HHmm");
			string newName = name + "-" + ts + ".pdf";

			return Path.Combine(folder, newName);
		}

		/// <summary>
		/// Renames the page files to Page-001, Page-002 and so on in array order, in two passes.
		/// Every file first moves to a Page-T### name and then to its final name, so no rename
		/// lands on a file that has not moved yet. When pages 1 and 2 are swapped, files holds
		/// Page-002 and Page-001: pass one makes them Page-T001 and Page-T002, and pass two makes
		/// them Page-001 and Page-002. currentImagePath follows its file through both passes.
		/// </summary>
		private static void RenamePageFilesInOrder(ref string[] files, ref string currentImagePath)
		{
			if (files == null || files.Length == 0)
					return;
			// All pages are taken to live in the first file's folder.
			string folder = Path.GetDirectoryName(files[0]);
			if (string.IsNullOrEmpty(folder))
				return;

			var tempPaths = new string[files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				string srcExt = Path.GetExtension(files[i]);
				if (string.IsNullOrEmpty(srcExt))
					srcExt = PdfWorkingPageExt;
				string tempName = string.Format("Page-T{0:D3}{1}", i + 1, srcExt);
				string tempPath = Path.Combine(folder, tempName);
				if (!string.IsNullOrEmpty(currentImagePath) &&
					string.Equals(currentImagePath, files[i], StringComparison.OrdinalIgnoreCase))
				{
					currentImagePath = tempPath;
				}
				if (!string.Equals(files[i], tempPath, StringComparison.OrdinalIgnoreCase))
				{
					// A file already at the temp name is removed first, because File.Move does not
					// overwrite.
					if (File.Exists(tempPath))
						File.Delete(tempPath);
					File.Move(files[i], tempPath);
				}
				tempPaths[i] = tempPath;
			}
			for (int i = 0; i < tempPaths.Length; i++)
			{
				string dstExt = Path.GetExtension(tempPaths[i]);
				if (string.IsNullOrEmpty(dstExt))
					dstExt = PdfWorkingPageExt;
				string finalName = string.Format("Page-{0:D3}{1}", i + 1, dstExt);
				string finalPath = Path.Combine(folder, finalName);
				if (!string.Equals(tempPaths[i], finalPath, StringComparison.OrdinalIgnoreCase))
				{
					if (File.Exists(finalPath))
						File.Delete(finalPath);
					File.Move(tempPaths[i], finalPath);
				}
				if (string.Equals(currentImagePath, tempPaths[i], StringComparison.OrdinalIgnoreCase))
					currentImagePath = finalPath;
				files[i] = finalPath;
			}
		}

		/// <summary>
		/// Writes a new PDF of all pages not marked for deletion, in list order, to outputPath. If
		/// every page is marked, nothing is written. With 5 pages and pages 1 and 3 marked,
		/// keepCount is 3, and progress reads 1 of 3, 2 of 3 and 3 of 3 for pages 0, 2 and 4.
		/// Exceptions from adding or saving pages reach the caller; the finally block only restores
		/// the UI.
		/// </summary>
		private void RebuildPdfFromTempFolder(string outputPath)
		{
			if (pageFiles == null || pageFiles.Length == 0)
					return;
			var deleteIndices = new HashSet<int>(lbImages.GetMarkedDeleteIndices());
			int keepCount = 0;
			for (int i = 0; i < pageFiles.Length; i++)
			{
				if (!deleteIndices.Contains(i))
					keepCount++;
			}
			if (keepCount < 1)
					return;
			BeginLongOpCursor();
			try
			{
				using (PdfSharp.Pdf.PdfDocument doc = new PdfSharp.Pdf.PdfDocument())
				{
					ConfigurePdfImageCompression(doc);
					int keepIdx = 0;
					BeginStatusProgress(keepCount);
					for (int i = 0; i < pageFiles.Length; i++)
					{
						if (deleteIndices.Contains(i))
							continue;
						keepIdx++;
						ReportStatusProgress(
							keepIdx,
							keepCount,
							string.Format(
								"Saving page {0} of {1}.... / Đang lưu trang {2} / {3}....",
								keepIdx, keepCount, keepIdx, keepCount));
						AddWorkingPageToPdf(doc, pageFiles[i]);
					}
					doc.Save(outputPath);
				}
			}
			finally
			{
				FinishLongOpUi();
			}
		}

		/// <summary>
		/// Resets the PDF flags and deletes the current session folder, which image sessions use as
		/// well. A delete that fails is ignored, and the folder field is cleared either way.
		/// </summary>
		private void CleanupPdfTempFolder()
		{
			_isPdf = false;
			_pdfSourcePath = null;
			lbImages.IsPdf = false;

			if (_pdfTempFolder != null && Directory.Exists(_pdfTempFolder))
			{
				try { Directory.Delete(_pdfTempFolder, true); } catch { }
			}
			_pdfTempFolder = null;
		}
		/// <summary>
		/// Loads a page file into originalImage and brings every dependent view up to date. GDI+
		/// needs a stream to stay open as long as an image made from it, so the pixels are copied
		/// into a new 32bpp ARGB bitmap before the stream closes, and the file is left unlocked for
		/// later rewrites. Any failure shows a message and leaves the rest of the state as it was.
		/// </summary>
		private void LoadImageFromPath(string path)
		{
			try
			{
				imageFullPath = path;
				using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (var img = Image.FromStream(fs, false, true))
				{
					originalImage?.Dispose();
					// The previous bitmap is disposed only once the new file has decoded, so a bad
					// file leaves the old one set.
					originalImage = CopyImagePixels(img, PixelFormat.Format32bppArgb);
				}
				// PDF pages get the render DPI again, because the pixel copy need not carry the
				// file's resolution.
				if (_isPdf)
					originalImage.SetResolution(PdfPageRenderDpi, PdfPageRenderDpi);
				// remember folder + index
				if (!navigating)
				{
					// When this is called directly rather than by navigation, the index is derived
					// from the path: a PDF falls back to page 0, and a loose image builds a folder
					// page list.
					if (_isPdf)
					{
						pageIndex = Array.IndexOf(pageFiles, path);
						if (pageIndex < 0)
								pageIndex = 0;
					}
					else if (pageFiles == null || pageFiles.Length == 0)
						BuildPageList(imageFullPath);
					else
					{
						int idx = Array.IndexOf(pageFiles, path);
						if (idx >= 0)
							pageIndex = idx;
					}
				}
				else if (!_isPdf && pageFiles != null)
				{
					// While navigating, an image session still resyncs the index when the path is
					// in the list; a PDF keeps the caller's index.
					int idx = Array.IndexOf(pageFiles, path);
					if (idx >= 0)
							pageIndex = idx;
				}
				SyncImageSourcePathFromPageIndex();
				UpdateWindowTitle();
				pbMain.Image = originalImage;
				UpdateSaveButtonState();
				selRect = Rectangle.Empty;
				selDragging = false;
				OnDividePageChanged();
				// In the multi-page views the document view follows the new page; zoom-to-fit only
				// applies to the single-page canvas.
				if (_pageDisplayMode != PageDisplayMode.SinglePage)
				{
					SyncDocViewAfterPageChange();
					RefreshMainToolHighlights();
				}
				else
				{
					ApplyMainZoomFit();
				}
				pbMain.Invalidate();
				// The registry keeps the document's source path: the PDF, else the original image,
				// and only without either the working file.
				if (_isPdf && !string.IsNullOrEmpty(_pdfSourcePath))
				{
					vxFormUtil.WriteOneItemToRegistry("imageFullPath", _pdfSourcePath);
				}
				else if (!string.IsNullOrEmpty(_imageSourcePath))
				{
					vxFormUtil.WriteOneItemToRegistry("imageFullPath", _imageSourcePath);
				}
				else
				{
					vxFormUtil.WriteOneItemToRegistry("imageFullPath", imageFullPath);
				}
				PopulateImageList();
				try
				{
					lbImages.EnsureIndexVisible(pageIndex);
				}
				catch
				{
				}
				UpdateEditToolPanelVisibility();
				RefreshMenuEnabledState();
				RememberRecentPage();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Failed to load image: " + ex.Message);
			}
		}

		/// <summary>
		/// Makes _imageSourcePath, and the registry entry, follow the page now shown in an image
		/// session; PDF sessions and a cleared map leave both unchanged.
		/// </summary>
		private void SyncImageSourcePathFromPageIndex()
		{
			if (_isPdf)
				return;
			if (_imageSourceFiles != null && pageIndex >= 0 && pageIndex < _imageSourceFiles.Length)
			{
				_imageSourcePath = _imageSourceFiles[pageIndex];
				if (!string.IsNullOrEmpty(_imageSourcePath))
					vxFormUtil.WriteOneItemToRegistry("imageFullPath", _imageSourcePath);
			}
		}

		/// <summary>
		/// After pages change places, working page n no longer matches source file n, so the map
		/// and the recorded dirty originals are dropped; PDF sessions keep theirs.
		/// </summary>
		private void InvalidateImageSourceMap()
		{
			if (_isPdf)
				return;
			_imageSourceFiles = null;
			_dirtyImageOriginals.Clear();
		}
		/// <summary>
		/// The selection handler is detached so that setting the selection here does not start a
		/// second navigation. When the list already shows the same files, only the selection moves,
		/// and the existing thumbnails are kept.
		/// </summary>
		private void PopulateImageList()
		{
			lbImages.SelectedIndexChanged -= lbImages_SelectedIndexChanged;
			if (pageFiles != null && lbImages.MatchesFiles(pageFiles))
				lbImages.SetSelectedIndex(pageIndex);
			else
				lbImages.SetFiles(pageFiles, pageIndex);
			lbImages.SelectedIndexChanged += lbImages_SelectedIndexChanged;
		}
		/// <summary>
		/// A user's pick in the thumbnail list runs the same flush, thumbnail refresh and guarded
		/// load as the previous and next buttons. Picking the current page, or an index out of
		/// range, does nothing.
		/// </summary>
		private void lbImages_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (pageFiles == null)
					return;
			int idx = lbImages.SelectedIndex;
			if (idx < 0 || idx >= pageFiles.Length || idx == pageIndex)
				return;
			int prevIdx = pageIndex;
			try
			{
				FlushCurrentPageToWorkingFile();
			}
			catch
			{
			}
			if (prevIdx >= 0 && prevIdx < pageFiles.Length)
				lbImages.RefreshThumbnail(prevIdx);
			pageIndex = idx;
			navigating = true;
			try
			{
				LoadImageFromPath(pageFiles[pageIndex]);
			}
			finally
			{
				navigating = false;
			}
		}
		/// <summary>
		/// Jumps to page idx with the same flush-then-load order as the other navigation paths; the
		/// context-menu Edit action and clicks in the document view come through here.
		/// </summary>
		private void LbImages_NavigateTo(int idx)
		{
			if (pageFiles == null || idx < 0 || idx >= pageFiles.Length)
				return;
			if (idx == pageIndex)
				return;
			int prevIdx = pageIndex;
			try
			{
				FlushCurrentPageToWorkingFile();
			}
			catch
			{
			}
			if (prevIdx >= 0 && prevIdx < pageFiles.Length)
				lbImages.RefreshThumbnail(prevIdx);
			pageIndex = idx;
			navigating = true;
			try
			{
				LoadImageFromPath(pageFiles[idx]);
			}
			finally
			{
				navigating = false;
			}
		}
		/// <summary>
		/// The shown page goes through RotateCurrentPage, which also keeps originalImage in step;
		/// any other page is rotated in its file only. Rotate90FlipNone turns clockwise.
		/// </summary>
		private void LbImages_RotateRight(object sender, ThumbnailActionEventArgs e)
		{
			if (e.ItemIndex == pageIndex)
				RotateCurrentPage(RotateFlipType.Rotate90FlipNone);
			else
				ApplyRotateToPage(e.ItemIndex, RotateFlipType.Rotate90FlipNone);
		}
		/// <summary>
		/// Rotate270FlipNone is a quarter turn counterclockwise.
		/// </summary>
		private void LbImages_RotateLeft(object sender, ThumbnailActionEventArgs e)
		{
			if (e.ItemIndex == pageIndex)
				RotateCurrentPage(RotateFlipType.Rotate270FlipNone);
			else
				ApplyRotateToPage(e.ItemIndex, RotateFlipType.Rotate270FlipNone);
		}
		private void LbImages_Rotate180(object sender, ThumbnailActionEventArgs e)
		{
			if (e.ItemIndex == pageIndex)
				RotateCurrentPage(RotateFlipType.Rotate180FlipNone);
			else
				ApplyRotateToPage(e.ItemIndex, RotateFlipType.Rotate180FlipNone);
		}
		private void LbImages_DeskewRight(object sender, ThumbnailActionEventArgs e)
		{
			// A positive angle turns the page clockwise.
			if (e.ItemIndex == pageIndex)
				DeskewCurrentPage(1f);
			else
				ApplyDeskewToPage(e.ItemIndex, 1f);
		}
		/// <summary>
		/// Turns the page 1 degree counterclockwise, the opposite of LbImages_DeskewRight.
		/// </summary>
		private void LbImages_DeskewLeft(object sender, ThumbnailActionEventArgs e)
		{
			if (e.ItemIndex == pageIndex)
				DeskewCurrentPage(-1f);
			else
				ApplyDeskewToPage(e.ItemIndex, -1f);
		}
		private void LbImages_Edit(object sender, ThumbnailActionEventArgs e)
		{
			// Editing happens in the single-page view at 100%.
			if (_pageDisplayMode != PageDisplayMode.SinglePage)
				SetPageDisplayMode(PageDisplayMode.SinglePage);
			// The page is loaded before edit mode, so actual-size zoom applies to the clicked
			// page.
			LbImages_NavigateTo(e.ItemIndex);
			EnterPageEditMode();
		}
		private void LbImages_ClearBgColor(object sender, ThumbnailActionEventArgs e)
		{
			ClearPageBackground(e.ItemIndex);
		}
		private void LbImages_SelectToggle(object sender, ThumbnailActionEventArgs e)
		{
			// The list has already flipped the tick before raising this event, and the shown page
			// stays as it is.
			int n = lbImages.GetCheckedPageIndices().Length;
			// Page numbers shown are one-based: index 4 ticked with three ticks in all reads "Page
			// 5 selected – 3 page(s) checked".
			SetStatusTip("Page " + (e.ItemIndex + 1) + (e.IsChecked ? " selected" : " deselected") + " – " + n + " page(s) checked. / " +
				"Trang " + (e.ItemIndex + 1) + (e.IsChecked ? " đã chọn" : " đã bỏ chọn") + " – " + n + " trang được chọn.");
		}
		private void LbImages_MarkDelete(object sender, ThumbnailActionEventArgs e)
		{
			// At least one page stays unmarked, because a save with every page marked writes
			// nothing.
			if (lbImages.GetMarkedDeleteIndices().Length + 1 >= pageFiles.Length)
			{
				SetStatusTip("At least one page must be kept. / Phải giữ lại ít nhất một trang.");
				return;
			}
			lbImages.MarkDeleteItem(e.ItemIndex);
			// Repaints the cross drawn over a marked current page.
			pbMain.Invalidate();
			// Only the marked page is passed, so the dirty state names the page concerned.
			MarkDocumentDirty(e.ItemIndex);
			SetStatusTip("Page marked for deletion when saving. / Trang được đánh dấu xóa khi lưu.");
		}
		private void LbImages_UnmarkDelete(object sender, ThumbnailActionEventArgs e)
		{
			lbImages.UnmarkDeleteItem(e.ItemIndex);
			pbMain.Invalidate();
			MarkDocumentDirty(e.ItemIndex);
			SetStatusTip("Page unmarked for deletion when saving. / Trang được bỏ đánh dấu xóa khi lưu.");
		}
		/// <summary>
		/// Writes the clicked page, or the checked pages, into a new PDF whose path the user picks.
		/// The feature gate can stop it before anything happens. The shown page is flushed first,
		/// because pages are read from their files.
		/// </summary>
		private void LbImages_Extract(object sender, ThumbnailActionEventArgs e)
		{
			if (!FeatureGate.TryUseRegisteredFeature(this, "miPageExtractPages"))
				return;
			int[] ix = ResolvePageOpIndices(e.ItemIndex);
			try
			{
				FlushCurrentPageToWorkingFile();
			}
			catch
			{
			}
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				// One page suggests name_p7.pdf, several suggest name_extract.pdf, next to the
				// source PDF when there is one.
				string baseName = string.IsNullOrEmpty(_pdfSourcePath) ? "document" : Path.GetFileNameWithoutExtension(_pdfSourcePath);
				sfd.Title = "Extract page(s) to PDF…";
				sfd.Filter = "PDF Document|*.pdf";
				sfd.FileName = baseName + (ix.Length == 1 ? "_p" + (ix[0] + 1) : "_extract") + ".pdf";
				if (!string.IsNullOrEmpty(_pdfSourcePath))
					sfd.InitialDirectory = Path.GetDirectoryName(_pdfSourcePath);
				if (sfd.ShowDialog(this) != DialogResult.OK)
					return;
				try
				{
					using (PdfSharp.Pdf.PdfDocument doc = new PdfSharp.Pdf.PdfDocument())
					{
						ConfigurePdfImageCompression(doc);
						// Pages go in the order ResolvePageOpIndices returns them; unlike
						// RebuildPdfFromTempFolder, pages marked for deletion are not skipped.
						foreach (int i in ix)
							AddWorkingPageToPdf(doc, pageFiles[i]);
						doc.Save(sfd.FileName);
					}
					TrackPdfFeature("Extract pages");
					MessageBox.Show("Extracted " + ix.Length + " page(s) to:\n" + sfd.FileName, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Extract failed:\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
		private void LbImages_MoveUp(object sender, ThumbnailActionEventArgs e)
		{
			MovePagesOneStep(e.ItemIndex, -1);
		}
		private void LbImages_MoveDown(object sender, ThumbnailActionEventArgs e)
		{
			MovePagesOneStep(e.ItemIndex, 1);
		}
		/// <summary>
		/// Lets the user pick a target page and side, then rebuilds the order and applies it with
		/// ReorderPages.
		/// </summary>
		private void LbImages_MoveTo(object sender, ThumbnailActionEventArgs e)
		{
			int[] srcs = ResolvePageOpIndices(e.ItemIndex);
			// The dialog's tiles are read from the files, so the shown page's edits go there
			// first.
			try
			{
				FlushCurrentPageToWorkingFile();
			}
			catch
			{
			}
			using (var dlg = new MovePageDialog(pageFiles, srcs))
			{
				if (dlg.ShowDialog(this) != DialogResult.OK || dlg.DestinationIndex < 0)
					return;
				// DestinationIndex counts in the order before the move, so the target page is
				// found again by path once the moved pages are out of the list.
				string destPath = pageFiles[dlg.DestinationIndex];
				string[] moved = srcs.Select(i => pageFiles[i]).ToArray();
				var order = new List<string>(pageFiles);
				order.RemoveAll(p => moved.Contains(p));
				// With pages A B C D E, moving B before E: without B the list is A C D E, E sits
				// at 3, and B goes in at 3, giving A C D B E. Moving it after E instead gives A C
				// D E B.
				int pos = order.IndexOf(destPath) + (dlg.MoveBefore ? 0 : 1);
				order.InsertRange(pos, moved);
				// An order that did not change returns without an undo entry or a dirty mark.
				if (order.SequenceEqual(pageFiles))
					return;
				// Only a move of several pages ticks them again, at their new positions pos to pos
				// + count - 1.
				ReorderPages(order, moved[0], moved.Length > 1 ? Enumerable.Range(pos, moved.Length) : Enumerable.Empty<int>());
				SetStatusTip("Moved " + moved.Length + " page(s). / Đã di chuyển " + moved.Length + " trang.");
			}
		}
		/// <summary>
		/// Moves the clicked page, or the checked pages when several are checked, one place up
		/// (step -1) or down (step 1).
		/// </summary>
		private void MovePagesOneStep(int idx, int step)
		{
			int[] sel = ResolvePageOpIndices(idx);
			// A move that would push the first selected page above the top, or the last one past
			// the end, is ignored.
			if (sel.Length == 0 || sel[0] + step < 0 || sel[sel.Length - 1] + step >= pageFiles.Length)
				return;
			if (sel.Length == 1)
			{
				// The single-page case uses a plain swap with its own undo entry instead of the
				// rename-based reorder.
				int b = idx + step;
				SwapPagesByIndex(idx, b);
				PushUndoEntry(new SwapPagesUndoEntry(idx, b));
				InvalidateImageSourceMap();
				MarkDocumentDirty();
				// SwapPagesByIndex shows the upper of the two places; the view follows the moved
				// page.
				LbImages_NavigateTo(b);
				return;
			}
			// Up swaps from the first checked page on, down from the last, so a block of checked
			// pages moves as a whole.
			var order = new List<string>(pageFiles);
			// Example: pages A B C D E with pages 1, 2 and 4 checked and step -1 swap 1/0, then
			// 2/1, then 4/3, giving B C A E D. Checked pages 1 and 2 with step 1 run in reverse:
			// 2/3, then 1/2, giving A D B C E.
			foreach (int s in step < 0 ? sel : Enumerable.Reverse(sel))
			{
				string t = order[s];
				order[s] = order[s + step];
				order[s + step] = t;
			}
			// The first checked page in its new place becomes the shown page, and each checked
			// index moves by step.
			ReorderPages(order, order[sel[0] + step], sel.Select(s => s + step));
		}
		/// <summary>
		/// Puts the pages in the given order with one undo step, shows <paramref name="active"/>
		/// and ticks the pages at <paramref name="checkAfter"/> again, because SetFiles clears the
		/// ticks.
		/// </summary>
		private void ReorderPages(List<string> order, string active, IEnumerable<int> checkAfter)
		{
			// Snapshots and focus are taken while the files still have their old names.
			string[] before = SnapshotAllPagesInOrder();
			int focusBefore = pageIndex;
			pageFiles = order.ToArray();
			// Renaming the files on disk makes the Page-### names match the new order, and active
			// is updated to its file's new name.
			RenamePageFilesInOrder(ref pageFiles, ref active);
			InvalidateImageSourceMap();
			PushUndoEntry(new PageOrderUndoEntry(before, focusBefore));
			// The view reloads at the active page's new position.
			ReloadPagesAfterStructuralUndo(Array.IndexOf(pageFiles, active));
			foreach (int i in checkAfter)
				lbImages.TogglePageChecked(i);
			MarkDocumentDirty();
		}
		/// <summary>
		/// Builds the document view once: a panel that fills the main area, with a scroll bar that
		/// only the continuous view shows. _docViewScrollSync stops the bar's ValueChanged from
		/// scrolling again while LayoutDocView sets its value. Resizing lays the pages out again
		/// only after their sizes have been read.
		/// </summary>
		private void InitDocViewPanel()
		{
			_docViewPanel = new DocViewHost { Dock = DockStyle.Fill, Visible = false, BackColor = Color.DimGray };
			_docViewVScroll = new VScrollBar { Dock = DockStyle.Right, Visible = false };
			_docViewVScroll.ValueChanged += (s, ev) =>
			{
				if (!_docViewScrollSync)
					SetDocViewScrollY(_docViewVScroll.Value);
			};
			_docViewPanel.Controls.Add(_docViewVScroll);
			_docViewPanel.Paint += DocViewPanel_Paint;
			_docViewPanel.MouseDown += DocViewPanel_MouseDown;
			_docViewPanel.Resize += (s, ev) =>
			{
				if (_docViewNatSize != null)
					LayoutDocView();
			};
			// The wheel scrolls the continuous view by the Up/Down key step per notch, and turns
			// the spread in the two-page view.
			_docViewPanel.WheelDelta = d =>
			{
				// One notch has a delta of 120. For a panel 800 pixels high the step is max(48,
				// 100) = 100 pixels, so a delta of -240 scrolls down 200.
				if (_pageDisplayMode == PageDisplayMode.Continuous)
					SetDocViewScrollY(_docViewScrollY - d * Math.Max(48, _docViewPanel.ClientSize.Height / 8) / 120);
				else if (d > 0)
					GotoPrevPage();
				else if (d < 0)
					GotoNextPage();
			};
			// Pages are decoded 120 ms after the last start of the timer, so fast scrolling does
			// not decode every page it passes.
			_docViewLoadTimer = new System.Windows.Forms.Timer { Interval = 120 };
			_docViewLoadTimer.Tick += (s, ev) => LoadDocViewVisiblePages();
			// Added last, the panel would dock first and cover the menu and side panels. At the
			// front it docks last and fills the same area as mainImageScrollPanel.
			Controls.Add(_docViewPanel);
			_docViewPanel.BringToFront();
		}

		/// <summary>
		/// Stops loading, frees every cached page image and resets the layout state, so the next
		/// view starts from scratch.
		/// </summary>
		private void TearDownDocView()
		{
			_docViewLoadTimer.Stop();
			DisposeDocViewCache();
			_docViewCache = null;
			_docViewNatSize = null;
			_docViewPageList = null;
			_docViewPageRects = null;
			_docViewScrollY = 0;
			_docViewSpreadBase = -1;
			_docViewVScroll.Visible = false;
			_docViewPanel.Visible = false;
		}

		private void SetPageDisplayMode(PageDisplayMode mode)
		{
			// A multi-page mode that CanUseMultiPageView rejects falls back to the single page.
			if (mode != PageDisplayMode.SinglePage && !CanUseMultiPageView())
				mode = PageDisplayMode.SinglePage;
			// The mode items check themselves on click, so the marks are always set again.
			if (mode == _pageDisplayMode)
			{
				UpdateViewModeMenuChecks();
				return;
			}
			if (_pageDisplayMode == PageDisplayMode.SinglePage)
			{
				// Editing happens only in the single-page view. Its state ends here, and pending
				// edits go to the page file, which is what the other views draw.
				CancelMainTextEntry();
				if (_mainEditTool != MainEditTool.None)
				{
					_mainEditTool = MainEditTool.None;
					ClearInsertImageBitmaps();
					_mainInsertImagePlaced = false;
					_mainInsertImageRect = Rectangle.Empty;
					RefreshMainToolHighlights();
				}
				ClearSelection();
				ExitDivideMode();
				try
				{
					FlushCurrentPageToWorkingFile();
				}
				catch
				{
				}
				// Leaves actual size, so the edit tools are not offered over the hidden canvas.
				ApplyMainZoomFit();
			}
			_pageDisplayMode = mode;
			if (mode == PageDisplayMode.SinglePage)
			{
				TearDownDocView();
				pbMain.Visible = true;
				// LoadImageFromPath does not fit pages while another view is shown.
				ApplyMainZoomFit();
			}
			else
			{
				// The array reference is compared: sizes are read again only when pageFiles was
				// replaced, as after a new document or a reorder.
				if (_docViewPageList != pageFiles)
					ReadDocViewPages();
				// The two-page spread starts at the current page.
				if (mode == PageDisplayMode.TwoPages)
					_docViewSpreadBase = pageIndex;
				_docViewVScroll.Visible = mode == PageDisplayMode.Continuous;
				_docViewPanel.Visible = true;
				pbMain.Visible = false;
				_docViewScrollY = 0;
				LayoutDocView();
				// The continuous view opens with the current page at the top.
				if (mode == PageDisplayMode.Continuous)
				{
					// The rects were laid out with scroll 0, so Top is the page's position in the
					// content.
					SetDocViewScrollY(_docViewPageRects[pageIndex].Top - DocViewGap);
					// Mono sends the wheel to the focused control. The panel cannot take focus,
					// but a wheel the scroll bar leaves unhandled goes on to the panel.
					_docViewVScroll.Focus();
				}
				_docViewPanel.Invalidate();
			}
			RefreshMenuEnabledState();
			UpdateEditToolPanelVisibility();
			RefreshStatusSuggestion();
		}

		/// <summary>
		/// Reads every page's pixel size without decoding it and starts an empty image cache for
		/// the current page list.
		/// </summary>
		private void ReadDocViewPages()
		{
			DisposeDocViewCache();
			_docViewNatSize = new Size[pageFiles.Length];
			for (int i = 0; i < pageFiles.Length; i++)
			{
				try
				{
					using (var fs = new FileStream(pageFiles[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (var img = Image.FromStream(fs, false, false))
						_docViewNatSize[i] = img.Size;
				}
				catch
				{
					// A page file that cannot be read is laid out with A4 proportions.
					_docViewNatSize[i] = new Size(210, 297);
				}
			}
			_docViewCache = new Image[pageFiles.Length];
			_docViewPageList = pageFiles;
		}

		/// <summary>
		/// Computes each page's rect in panel client coordinates for the current mode. Continuous
		/// stacks the pages at the column width and clamps the scroll offset; two pages fits the
		/// spread at _docViewSpreadBase and leaves every other rect empty.
		/// </summary>
		private void LayoutDocView()
		{
			Size client = _docViewPanel.ClientSize;
			_docViewPageRects = new Rectangle[_docViewNatSize.Length];
			if (_pageDisplayMode == PageDisplayMode.Continuous)
			{
				_docViewColW = Math.Max(1, client.Width - _docViewVScroll.Width - 2 * DocViewPad);
				int top = DocViewGap;
				for (int i = 0; i < _docViewNatSize.Length; i++)
				{
					// Each page keeps its aspect ratio at the column width. A 2480x3508 page in a
					// 700-pixel column is 3508 * 700 / 2480 = 990 pixels high, in integer
					// arithmetic.
					int h = Math.Max(1, _docViewNatSize[i].Height * _docViewColW / _docViewNatSize[i].Width);
					_docViewPageRects[i] = new Rectangle(DocViewPad, top, _docViewColW, h);
					top += h + DocViewGap;
				}
				_docViewContentH = top;
				// Content shorter than the panel gives a negative upper bound, so the offset
				// becomes 0.
				_docViewScrollY = Math.Max(0, Math.Min(_docViewScrollY, _docViewContentH - client.Height));
				for (int i = 0; i < _docViewPageRects.Length; i++)
					_docViewPageRects[i].Offset(0, -_docViewScrollY);
				// The largest value the bar reaches is Maximum - LargeChange + 1, which is the
				// clamp above.
				_docViewScrollSync = true;
				try
				{
					// With 5000 pixels of content in an 800-pixel panel, Maximum is 4999 and
					// LargeChange is 800, so the bar reaches 4200 = 5000 - 800.
					_docViewVScroll.Maximum = Math.Max(0, _docViewContentH - 1);
					_docViewVScroll.LargeChange = Math.Max(1, client.Height);
					_docViewVScroll.SmallChange = 48;
					_docViewVScroll.Value = _docViewScrollY;
				}
				finally
				{
					_docViewScrollSync = false;
				}
			}
			else
			{
				// Each slot is half the width left after both pads and the middle gutter, and the
				// full height less the pads.
				int slotW = Math.Max(1, (client.Width - 2 * DocViewPad - DocViewGap) / 2);
				int slotH = Math.Max(1, client.Height - 2 * DocViewPad);
				// A spread starting on the last page places only that page.
				for (int k = 0; k < 2 && _docViewSpreadBase + k < _docViewNatSize.Length; k++)
				{
					Size nat = _docViewNatSize[_docViewSpreadBase + k];
					// The page is scaled to fit its slot without distortion. A 2480x3508 page in a
					// 485x780 slot takes min(0.1956, 0.2223), which gives 485x686, centred
					// vertically with (780 - 686) / 2 = 47 pixels above.
					double scale = Math.Min((double)slotW / nat.Width, (double)slotH / nat.Height);
					int w = Math.Max(1, (int)(nat.Width * scale));
					int h = Math.Max(1, (int)(nat.Height * scale));
					// Both pages meet at the middle gutter; a lone last page stays on the left.
					int x = k == 0 ? DocViewPad + slotW - w : DocViewPad + slotW + DocViewGap;
					_docViewPageRects[_docViewSpreadBase + k] = new Rectangle(x, DocViewPad + (slotH - h) / 2, w, h);
				}
			}
		}

		/// <summary>
		/// Scrolls the continuous view to y, laying the pages out again and restarting the load
		/// timer.
		/// </summary>
		private void SetDocViewScrollY(int y)
		{
			// Clamped first, so End's int.MaxValue never takes part in arithmetic.
			y = Math.Max(0, Math.Min(y, _docViewContentH - _docViewPanel.ClientSize.Height));
			// An unchanged offset returns early, so a scroll bar event echoing our own value
			// causes no layout.
			if (y == _docViewScrollY)
				return;
			_docViewScrollY = y;
			LayoutDocView();
			// Pages are decoded once scrolling pauses.
			_docViewLoadTimer.Stop();
			_docViewLoadTimer.Start();
			_docViewPanel.Invalidate();
		}

		/// <summary>
		/// Updates the document view after LoadImageFromPath changes pages: the page list, the
		/// shown page's cache and size, the two-page spread and the continuous scroll position.
		/// </summary>
		private void SyncDocViewAfterPageChange()
		{
			// A document that no longer has two pages goes back to the single-page view, whose
			// menu items would otherwise stay disabled.
			if (!CanUseMultiPageView())
			{
				SetPageDisplayMode(PageDisplayMode.SinglePage);
				return;
			}
			if (_docViewPageList != pageFiles)
				ReadDocViewPages();
			// The current page's file was just loaded and may have been rewritten.
			_docViewCache[pageIndex]?.Dispose();
			_docViewCache[pageIndex] = null;
			// The natural size comes from the loaded bitmap, which may differ after a rotation or
			// deskew.
			_docViewNatSize[pageIndex] = originalImage.Size;
			if (_pageDisplayMode == PageDisplayMode.TwoPages
				&& pageIndex != _docViewSpreadBase && pageIndex != _docViewSpreadBase + 1)
			{
				// The new spread keeps the left/right parity of the old one.
				_docViewSpreadBase = Math.Max(0, pageIndex - ((pageIndex - _docViewSpreadBase) & 1));
			}
			LayoutDocView();
			// A page chosen by a click in the view is not scrolled; one reached otherwise is
			// brought to the top unless it is already fully shown.
			if (_pageDisplayMode == PageDisplayMode.Continuous && !_docViewClickNavigating
				&& !_docViewPanel.ClientRectangle.Contains(_docViewPageRects[pageIndex]))
			{
				// Adding the current offset turns the on-screen Top back into a content position.
				SetDocViewScrollY(_docViewPageRects[pageIndex].Top + _docViewScrollY - DocViewGap);
			}
			_docViewPanel.Invalidate();
		}

		/// <summary>
		/// Disposes and clears every cached page image but keeps the array, so its length still
		/// matches the page list.
		/// </summary>
		private void DisposeDocViewCache()
		{
			if (_docViewCache == null)
				return;
			for (int i = 0; i < _docViewCache.Length; i++)
			{
				_docViewCache[i]?.Dispose();
				_docViewCache[i] = null;
			}
		}

		/// <summary>
		/// Load timer tick: decodes the shown pages and DocViewCachePadPages on each side, then
		/// drops the cached pages farthest outside that range while more than DocViewCacheMax are
		/// kept.
		/// </summary>
		private void LoadDocViewVisiblePages()
		{
			_docViewLoadTimer.Stop();
			int first = -1, last = -1;
			for (int i = 0; i < _docViewPageRects.Length; i++)
			{
				if (_docViewPageRects[i].IntersectsWith(_docViewPanel.ClientRectangle))
				{
					if (first < 0)
						first = i;
					last = i;
				}
			}
			if (first < 0)
				return;
			// The range to keep decoded runs from the first to the last visible page, widened by
			// the pad and clipped to the page count.
			int lo = Math.Max(0, first - DocViewCachePadPages);
			int hi = Math.Min(_docViewCache.Length - 1, last + DocViewCachePadPages);
			bool loaded = false;
			for (int i = lo; i <= hi; i++)
			{
				if (_docViewCache[i] != null)
					continue;
				// The unlocked loader leaves the file free for in-place rewrites. A page whose file
				// is missing keeps its placeholder.
				try
				{
					_docViewCache[i] = LoadBitmapUnlocked(pageFiles[i]);
					loaded = true;
				}
				catch
				{
				}
			}
			int count = _docViewCache.Count(c => c != null);
			while (count > DocViewCacheMax)
			{
				int far = -1, farDist = 0;
				for (int i = 0; i < _docViewCache.Length; i++)
				{
					// Pages inside the range get a distance of zero or less and are never chosen.
					// With the range 10 to 14, a cached page 3 (distance 7) is dropped before page
					// 20 (distance 6).
					int dist = i < lo ? lo - i : i - hi;
					if (_docViewCache[i] != null && dist > farDist)
					{
						far = i;
						farDist = dist;
					}
				}
				// When every cached page lies inside the range, the loop stops even while the
				// count is above DocViewCacheMax.
				if (far < 0)
					break;
				_docViewCache[far].Dispose();
				_docViewCache[far] = null;
				count--;
			}
			if (loaded)
				_docViewPanel.Invalidate();
		}

		/// <summary>
		/// Draws each page rect that meets the clip area; the empty rects of pages outside a
		/// two-page spread are skipped.
		/// </summary>
		private void DocViewPanel_Paint(object sender, PaintEventArgs e)
		{
			if (_docViewPageRects == null)
				return;
			bool pending = false;
			for (int i = 0; i < _docViewPageRects.Length; i++)
			{
				Rectangle r = _docViewPageRects[i];
				if (r.IsEmpty || !r.IntersectsWith(e.ClipRectangle))
					continue;
				// The current page is drawn from the loaded bitmap; the others come from the cache,
				// with a numbered placeholder until the load timer has decoded them.
				Image img = i == pageIndex ? originalImage : _docViewCache[i];
				if (img != null)
					e.Graphics.DrawImage(img, r);
				else
				{
					e.Graphics.FillRectangle(Brushes.White, r);
					TextRenderer.DrawText(e.Graphics, (i + 1).ToString(), Font, r, Color.Gray,
						TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
					pending = true;
				}
				// Pages marked for deletion get the same veil and cross as in PbMain_Paint.
				if (_isPdf && lbImages.IsItemMarkedDelete(i))
				{
					using (var brush = new SolidBrush(Color.FromArgb(120, 200, 200, 200)))
						e.Graphics.FillRectangle(brush, r);
					using (var pen = new Pen(Color.Black, 6))
					{
						pen.StartCap = LineCap.Round;
						pen.EndCap   = LineCap.Round;
						e.Graphics.DrawLine(pen, r.Left + 8, r.Top + 8, r.Right - 8, r.Bottom - 8);
						e.Graphics.DrawLine(pen, r.Right - 8, r.Top + 8, r.Left + 8, r.Bottom - 8);
					}
				}
				if (i == pageIndex)
				{
					using (var pen = new Pen(Color.DodgerBlue, 3))
						e.Graphics.DrawRectangle(pen, Rectangle.Inflate(r, 2, 2));
				}
			}
			// Placeholders restart the timer, so their pages are decoded and painted on a later
			// tick.
			if (pending)
				_docViewLoadTimer.Start();
		}

		private void DocViewPanel_MouseDown(object sender, MouseEventArgs e)
		{
			// Empty rects contain no point, so in the two-page view only the shown spread can be
			// hit.
			int idx = Array.FindIndex(_docViewPageRects, r => r.Contains(e.Location));
			// Clicking the panel does not move focus by itself, see SetPageDisplayMode.
			_docViewVScroll.Focus();
			if (idx < 0)
				return;
			// The flag tells SyncDocViewAfterPageChange not to scroll the clicked page.
			_docViewClickNavigating = true;
			try
			{
				LbImages_NavigateTo(idx);
			}
			finally
			{
				_docViewClickNavigating = false;
			}
		}
		/// <summary>
		/// Rotates page idx in its working file and pushes a content undo entry, unless an undo or
		/// redo is in progress. The shown page is flushed first so its edits are included, and it
		/// is reloaded afterwards.
		/// </summary>
		private void ApplyRotateToPage(int idx, RotateFlipType rft)
		{
			if (pageFiles == null || idx < 0 || idx >= pageFiles.Length)
					return;
			string path = pageFiles[idx];
			try
			{
				if (idx == pageIndex)
				{
					try
					{
						FlushCurrentPageToWorkingFile();
					}
					catch
					{
					}
				}
				// The snapshot is taken from the file before it is rewritten, so undo restores the
				// page as it was before this rotation.
				string undoSnap = !_undoApplying ? CreateUndoSnapshotFromFile(path) : null;
				using (Bitmap img = LoadBitmapUnlocked(path))
				{
					img.RotateFlip(rft);
					SaveWorkingImage(img, path);
				}
				if (undoSnap != null)
					PushUndoEntry(new PageContentUndoEntry(idx, undoSnap));
				lbImages.RefreshThumbnail(idx);
				if (idx == pageIndex)
				{
					originalImage?.Dispose();
					// The file bitmap is copied and its Bitmap disposed at once, so the file is
					// not held open and the next rewrite can replace it.
					using (Bitmap bmp = new Bitmap(path))
					{
						originalImage = new Bitmap(bmp);
					}
					pbMain.Image = originalImage;
					pbMain.Invalidate();
				}
				MarkDocumentDirty(idx);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Rotate failed: " + ex.Message);
			}
		}
		/// <summary>
		/// Deskews page idx in its working file by angle degrees, with the same undo and reload
		/// handling as ApplyRotateToPage.
		/// </summary>
		private void ApplyDeskewToPage(int idx, float angle)
		{
			if (pageFiles == null || idx < 0 || idx >= pageFiles.Length)
					return;
			string path = pageFiles[idx];
			try
			{
				// As in ApplyRotateToPage, the current page's unsaved edits are written to disk
				// first, because the rotation starts from the file.
				if (idx == pageIndex)
				{
					try
					{
						FlushCurrentPageToWorkingFile();
					}
					catch
					{
					}
				}
				string undoSnap = !_undoApplying ? CreateUndoSnapshotFromFile(path) : null;
				using (Bitmap src = LoadBitmapUnlocked(path))
				{
					// Same bounding box and transform as DeskewCurrentPage.
					int w = src.Width;
					int h = src.Height;
					double rad = angle * Math.PI / 180.0;
					double cos = Math.Abs(Math.Cos(rad));
					double sin = Math.Abs(Math.Sin(rad));
					int newW = (int)(w * cos + h * sin);
					int newH = (int)(w * sin + h * cos);
					// Unlike DeskewCurrentPage, the result is always 32bpp ARGB, whatever format
					// the source file had.
					using (Bitmap result = new Bitmap(newW, newH, PixelFormat.Format32bppArgb))
					{
						result.SetResolution(src.HorizontalResolution, src.VerticalResolution);
						using (Graphics g = Graphics.FromImage(result))
						{
							g.Clear(Color.White);
							g.TranslateTransform(newW / 2f, newH / 2f);
							g.RotateTransform(angle);
							g.TranslateTransform(-w / 2f, -h / 2f);
							g.InterpolationMode = InterpolationMode.HighQualityBicubic;
							g.DrawImage(src, 0, 0);
						}
						SaveWorkingImage(result, path);
					}
				}
				if (undoSnap != null)
					PushUndoEntry(new PageContentUndoEntry(idx, undoSnap));
				lbImages.RefreshThumbnail(idx);
				if (idx == pageIndex)
				{
					originalImage?.Dispose();
					// The unlocked loader leaves the rewritten file free for later edits.
					originalImage = LoadBitmapUnlocked(path);
					pbMain.Image = originalImage;
					selRect = Rectangle.Empty;
					pbMain.Invalidate();
				}
				MarkDocumentDirty(idx);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Deskew failed: " + ex.Message);
			}
		}
	}
}
