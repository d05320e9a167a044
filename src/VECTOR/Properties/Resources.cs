/*
 * Creates one ResourceManager for the embedded VECTOR.Properties.Resources on first use, and
 * exposes two bitmaps from it. Lookups use Culture, where null means the current UI culture.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace VECTOR.Properties
{
    // Typed access to Resources.resx
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("VECTOR.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture;

        /// <summary>
        /// A missing name gives null.
        /// </summary>
        internal static Bitmap AboutForm { get { return (Bitmap)ResourceManager.GetObject("AboutForm", Culture); } }

        internal static Bitmap ButSmallS { get { return (Bitmap)ResourceManager.GetObject("ButSmallS", Culture); } }
    }
}
