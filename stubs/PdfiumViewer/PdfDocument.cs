// Stand-in for the PdfiumViewer library, which no registry serves: only the members drasaTro calls.
// Pages are rendered by the real PDFium library (NuGet bblanchon.PDFium.Linux) through DllImport;
// App.config maps "pdfium" to the x64/ or arm64/ copy of libpdfium.so in the output folder.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    /// <summary>
    /// Only CorrectFromDpi is defined in this stub, unlike PdfiumViewer, whose enum also has other
    /// rendering flags such as Annotations and Grayscale.
    /// </summary>
    public enum PdfRenderFlags
    {
        CorrectFromDpi = 0x1000
    }

    public sealed class PdfDocument : IDisposable
    {
        private IntPtr _doc;

        private PdfDocument(IntPtr doc)
        {
            _doc = doc;
        }

        public static PdfDocument Load(string path)
        {
            lock (PdfiumNative.Sync)
            {
                PdfiumNative.EnsureInitialized();
                IntPtr doc = PdfiumNative.FPDF_LoadDocument(path, null);
                if (doc == IntPtr.Zero)
                    throw new Exception("Cannot open PDF '" + path + "': " + PdfiumNative.DescribeLastError());
                return new PdfDocument(doc);
            }
        }

        public int PageCount
        {
            get { lock (PdfiumNative.Sync) return PdfiumNative.FPDF_GetPageCount(_doc); }
        }

        /// <summary>Renders one page (0-based) at the given resolution on a white background.</summary>
        public Image Render(int page, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            lock (PdfiumNative.Sync)
            {
                IntPtr p = PdfiumNative.FPDF_LoadPage(_doc, page);
                if (p == IntPtr.Zero)
                    throw new ArgumentOutOfRangeException(nameof(page), "Cannot load page " + page + ": " + PdfiumNative.DescribeLastError());
                try
                {
                    // Page size is in points (1/72 inch).
                    int w = Math.Max(1, (int)Math.Round(PdfiumNative.FPDF_GetPageWidthF(p) * dpiX / 72.0));
                    int h = Math.Max(1, (int)Math.Round(PdfiumNative.FPDF_GetPageHeightF(p) * dpiY / 72.0));
                    var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                    bmp.SetResolution(dpiX, dpiY);
                    BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                    try
                    {
                        IntPtr fb = PdfiumNative.FPDFBitmap_CreateEx(w, h, PdfiumNative.FPDFBitmap_BGRA, data.Scan0, data.Stride);
                        try
                        {
                            PdfiumNative.FPDFBitmap_FillRect(fb, 0, 0, w, h, 0xFFFFFFFF);
                            // This stub ignores the flags argument, so annotations are always
                            // drawn on white, unlike PdfiumViewer, which draws annotations only
                            // when its flags include Annotations.
                            PdfiumNative.FPDF_RenderPageBitmap(fb, p, 0, 0, w, h, 0, PdfiumNative.FPDF_ANNOT);
                        }
                        finally
                        {
                            PdfiumNative.FPDFBitmap_Destroy(fb);
                        }
                    }
                    finally
                    {
                        bmp.UnlockBits(data);
                    }
                    return bmp;
                }
                finally
                {
                    PdfiumNative.FPDF_ClosePage(p);
                }
            }
        }

        public void Dispose()
        {
            lock (PdfiumNative.Sync)
            {
                if (_doc != IntPtr.Zero)
                {
                    PdfiumNative.FPDF_CloseDocument(_doc);
                    _doc = IntPtr.Zero;
                }
            }
        }
    }

    /// <summary>PDFium C API. PDFium is not thread-safe, so every call holds <see cref="Sync"/>.</summary>
    internal static class PdfiumNative
    {
        private const string Lib = "pdfium";
        internal const int FPDFBitmap_BGRA = 4;
        internal const int FPDF_ANNOT = 0x01;
        internal static readonly object Sync = new object();
        private static bool _initialized;

        internal static void EnsureInitialized()
        {
            if (!_initialized)
            {
                FPDF_InitLibrary();
                _initialized = true;
            }
        }

        internal static string DescribeLastError()
        {
            switch (FPDF_GetLastError())
            {
                case 2: return "file not found or could not be opened";
                case 3: return "not a PDF file or the file is damaged";
                case 4: return "password required or incorrect password";
                case 5: return "unsupported security scheme";
                case 6: return "page not found or content error";
                default: return "unknown error";
            }
        }

        [DllImport(Lib)] internal static extern void FPDF_InitLibrary();
        [DllImport(Lib)] internal static extern IntPtr FPDF_LoadDocument([MarshalAs(UnmanagedType.LPUTF8Str)] string path, [MarshalAs(UnmanagedType.LPStr)] string password);
        [DllImport(Lib)] internal static extern uint FPDF_GetLastError();
        [DllImport(Lib)] internal static extern int FPDF_GetPageCount(IntPtr doc);
        [DllImport(Lib)] internal static extern IntPtr FPDF_LoadPage(IntPtr doc, int index);
        [DllImport(Lib)] internal static extern float FPDF_GetPageWidthF(IntPtr page);
        [DllImport(Lib)] internal static extern float FPDF_GetPageHeightF(IntPtr page);
        [DllImport(Lib)] internal static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Lib)] internal static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);
        [DllImport(Lib)] internal static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [DllImport(Lib)] internal static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
        [DllImport(Lib)] internal static extern void FPDFBitmap_Destroy(IntPtr bitmap);
        [DllImport(Lib)] internal static extern void FPDF_CloseDocument(IntPtr doc);
    }
}
