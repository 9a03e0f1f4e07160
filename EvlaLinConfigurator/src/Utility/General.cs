using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace EvlaLinConfigurator.Utility
{
    /// <summary>
    /// Helpers of the program that need WPF or the file system.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// Size that the text takes on screen with the given font, in device-independent units;
        /// used to size name columns and text boxes.
        /// </summary>
        public static Size MeasureText(string Text, FontFamily Family, FontStyle Style, FontWeight Weight, FontStretch Stretch, double EmSize)
        {
            FormattedText Formatted = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(Family, Style, Weight, Stretch), EmSize, Brushes.Black, 1.0);
            return new Size(Formatted.WidthIncludingTrailingWhitespace, Formatted.Height);
        }

        /// <summary>
        /// Files of the folder that match the wildcard, keeping only those whose extension is
        /// exactly the wildcard's: "*.drc" would also match "a.drcP" in the file system's search.
        /// </summary>
        public static FileInfo[] GetFilesByExactMatchExtension(DirectoryInfo Directory, string SearchWildcard)
        {
            string Extension = Path.GetExtension(SearchWildcard);
            return Directory.GetFiles(SearchWildcard)
                .Where(File => string.Equals(File.Extension, Extension, StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }
    }
}
