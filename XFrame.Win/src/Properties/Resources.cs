/*
 * Loads named bitmaps from the assembly's embedded resources through one ResourceManager, made on
 * first use and looked up with an optional culture.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace XFrame.Win.Properties
{
    /// <summary>
    /// The toolbar images of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager m_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (m_resourceManager == null)
                {
                    m_resourceManager = new ResourceManager("XFrame.Win.Properties.Resources", typeof(Resources).Assembly);
                }
                return m_resourceManager;
            }
        }

        /// <summary>
        /// A null Culture makes GetObject use the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static Bitmap exit
        {
            // GetObject returns null for a name the resources lack, and the cast then passes that
            // null on.
            get { return (Bitmap)ResourceManager.GetObject("exit", Culture); }
        }

        internal static Bitmap copy
        {
            get { return (Bitmap)ResourceManager.GetObject("copy", Culture); }
        }

        internal static Bitmap search
        {
            get { return (Bitmap)ResourceManager.GetObject("search", Culture); }
        }
    }
}
