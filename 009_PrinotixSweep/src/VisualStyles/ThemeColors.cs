/*
 * Holds the fixed theme palette as static properties; only the dark window color can be changed,
 * and ColorTheme reads it as the dark background.
 */
using System.Drawing;

namespace Prinotix.Sweep.VisualStyles
{
    public struct ThemeColors
    {
        private const int DARK_NUM = 128;

        public static Color CheckBoxMouseOverColor => Color.DodgerBlue;

        /// <summary>
        /// Changing DarkColorWindow affects only colors that are computed after the change, once
        /// SetColor is run again.
        /// </summary>
        private static Color _darkColorWindow = Color.FromArgb(50, 50, 50);

        public static Color DarkColorWindow
        {
            get => _darkColorWindow;
            set => _darkColorWindow = value;
        }

        public static Color DarkTextColorWindow => Color.WhiteSmoke;

        public static Color DarkColorListView => Color.FromArgb(118, 118, 118);

        public static Color DarkListViewBorder => Color.FromArgb(150, 150, 150);

        public static Color DarkColorPanel => Color.FromArgb(72, 72, 72);

        public static Color DarkColorTab => Color.FromArgb(20, 20, 20);

        /// <summary>
        /// Only the red channel is tested, so a color with red 127 counts as dark whatever its
        /// green and blue.
        /// </summary>
        public static bool IsDarkColor(Color col)
        {
            return col.R < DARK_NUM;
        }
    }
}
