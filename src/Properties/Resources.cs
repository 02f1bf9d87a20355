/*
 * Gives typed access to the bitmaps embedded in the assembly under the
 * drasaTro.Properties.Resources resource set. Each image property passes its resource name to
 * GetBitmap. GetBitmap asks the shared ResourceManager, created on first use and then reused, for
 * that object in Culture.
 */
namespace drasaTro.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>Strongly typed access to the images in Resources.resx (blank placeholders).</summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("drasaTro.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// A name with no resource gives null, and a resource that is not a Bitmap makes the cast
        /// throw. A null Culture means the current UI culture.
        /// </summary>
        private static Bitmap GetBitmap(string name) => (Bitmap)ResourceManager.GetObject(name, Culture);

        internal static Bitmap VXT_logo_240x240_transparent => GetBitmap("VXT_logo_240x240_transparent");
        internal static Bitmap brush_24 => GetBitmap("brush_24");
        internal static Bitmap eraser_24 => GetBitmap("eraser_24");
        internal static Bitmap image2 => GetBitmap("image2");
        internal static Bitmap make_transparent_24 => GetBitmap("make_transparent_24");
        internal static Bitmap picker_24 => GetBitmap("picker_24");
        internal static Bitmap save_24 => GetBitmap("save_24");
        internal static Bitmap text_24 => GetBitmap("text_24");
    }
}
