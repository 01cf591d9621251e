/*
 * Keeps the application's light or dark mode and turns it into concrete colors, then applies them
 * to a whole control tree. Setting UseDarkTheme flips the mode and the icon set, but repaints
 * nothing: callers then call SetColor on each form, which colors the form and its menus and then
 * walks its children through SetColors. Most derived shades come from GetOffsetColor, which always
 * returns a grey based on the red channel alone, and from Mix, which blends two colors. The
 * renderers above call the Get...Color helpers at paint time, so their output follows the
 * BackColor values that SetColor wrote.
 */
using System;
using System.Windows.Forms;
using Prinotix.Sweep.Drawing;
using Prinotix.Fusion.Extensions;
using Prinotix.Sweep.Resources;
using System.Drawing;

namespace Prinotix.Sweep.VisualStyles
{
    public static class ColorTheme
    {
        public static readonly Color HighlightBack = SystemColors.Highlight;

        public static readonly Color HighlightFore = SystemColors.HighlightText;

        /// <summary>
        /// If dark theme is selected, the value is true.
        /// </summary>
        private static bool _useDarkTheme = false;

        /// <summary>
        /// The offsets are added to a background's red channel: text boxes are 15 lighter and
        /// buttons 10 darker, unless GetOffsetColor has to flip the sign.
        /// </summary>
        private const int TEXTBOX_BACK_COLOR_OFFSET = 15;
        private const int BUTTON_BACK_COLOR_OFFSET = -10;
        private static MaxToolStripRenderer _maxToolStripRenderer = null;
        private static ToolStripSystemRendererEx _systemToolStripRenderer = null;

        public static event EventHandler<EventArgs> ThemeChanged;
        public static void OnThemeChanged(object sender, EventArgs e) => e.RaiseEvent(sender, ref ThemeChanged);

        public static bool UseDarkTheme
        {
            get => _useDarkTheme;
            // Setting the mode marks the theme as initialized and selects the opposite icon set,
            // with dark icons for the light theme. Controls that are already shown keep their
            // colors until SetColor runs again.
            set
            {
                IsInit = true;
                _useDarkTheme = value;
                Images.UseDarkIcons = !value;
            }
        }

        public static bool IsInit { get; private set; }

        /// <summary>
        /// Both renderers are created together on the first call and reused afterwards, so every
        /// ToolStrip shares one instance per mode.
        /// </summary>
        public static ToolStripRenderer GetToolStripRenderer()
        {
            if (_maxToolStripRenderer == null)
            {
                _maxToolStripRenderer = new MaxToolStripRenderer(new MaxUIColorTable());
                _systemToolStripRenderer = new ToolStripSystemRendererEx();
            }

            if (!UseDarkTheme)
            {
                return _systemToolStripRenderer;
            }

            return _maxToolStripRenderer;
        }

        /// <summary>
        /// Dark mode uses fixed tab colors; light mode derives the border from the current
        /// BackColor, 5 lighter, and uses black text on a white active tab. In both modes the hover
        /// tab is the border offset by 20.
        /// </summary>
        private static void SetTabColor(FlatTabControl parent)
        {
            Color border, active, hot;

            if (UseDarkTheme)
            {
                border = ThemeColors.DarkColorTab;
                active = Color.FromArgb(60, 60, 60);
                hot = Color.FromArgb(180, 180, 180);
                parent.BorderColor = border;
                parent.TabDefaultColor = new FlatTabControl.TabColor(border, hot);
                parent.TabActiveColor = new FlatTabControl.TabColor(active, Color.White);
                parent.TabHotColor = new FlatTabControl.TabColor(ColorTheme.GetOffsetColor(border, 20), Color.White);
            }

            else
            {
                // These values determine the color of the tab when light theme is enabled.
                border = ColorTheme.GetOffsetColor(BackColor, 5);
                active = Color.FromArgb(255, 255, 255);
                hot = Color.FromArgb(100, 100, 100);
                parent.BorderColor = border;
                parent.TabDefaultColor = new FlatTabControl.TabColor(border, hot);
                parent.TabActiveColor = new FlatTabControl.TabColor(active, Color.Black);
                parent.TabHotColor = new FlatTabControl.TabColor(ColorTheme.GetOffsetColor(border, 20), Color.Black);
            }
        }

        /// <summary>
        /// Colors a top-level control, then the drop-downs of its header menu and its context menu,
        /// and last its children. A null control is ignored.
        /// </summary>
        public static void SetColor(Control control)
        {
            if (control == null)
            {
                return;
            }

            control.BackColor = GetBackColor(control);
            control.ForeColor = ForeColor;

            if (control is MetroForm window)
            {
                if (window.HeaderMenu != null)
                {
                    foreach (HeaderMenuItem item in window.HeaderMenu.Items)
                    {
                        if (item == null)
                        {
                            continue;
                        }

                        UpdateContextMenuColor(item.DropDown);
                    }
                }
            }

            UpdateContextMenuColor(control.ContextMenuStrip);
            SetColors(control);
        }

        /// <summary>
        /// Colors each child by type. Progress bars, combo boxes, numeric up-downs and text boxes
        /// are colored but not descended into; every other control is colored, descended into, and
        /// has its ToolStrip and context menu updated.
        /// </summary>
        private static void SetColors(Control parent)
        {
            if (parent == null)
            {
                return;
            }

            foreach (Control control in parent.Controls)
            {
                if (control is ProgressBar)
                {
                    control.ForeColor = ThemeColors.CheckBoxMouseOverColor;
                    control.BackColor = ColorTheme.GetOffsetColor(ColorTheme.BackColor, 20);
                    continue;
                }

                if (control is ComboBox combobox)
                {
                    // Input controls take their shade from the parent's BackColor, which the
                    // caller has already set, so they follow any color change made one level up.
                    combobox.BackColor = GetTextBoxColor(parent.BackColor);
                    combobox.ForeColor = parent.ForeColor;
                    if (control is ComboBoxEx comboboxEx)
                    {
                        comboboxEx.ButtonColor = GetButtonColor(combobox.BackColor);
                    }

                    continue;
                }

                if (control is NumericUpDown)
                {
                    control.BackColor = GetTextBoxColor(parent.BackColor);

                    continue;
                }

                if (control is TextBox)
                {
                    control.BackColor = GetTextBoxColor(parent.BackColor);
                    continue;
                }

                // A container's own BackColor is set before the recursion, because its text-box
                // children compute their shade from it.
                control.BackColor = GetBackColor(control);
                control.ForeColor = ForeColor;
                SetColors(control);
                UpdateContextMenuColor(control as ToolStrip);
                UpdateContextMenuColor(control.ContextMenuStrip);
            }

            // After the loop, SplitContainer panels are colored and descended into explicitly, and
            // a FlatTabControl receives its tab colors.
            if (parent is SplitContainer sc)
            {
                sc.Panel1.BackColor = GetBackColor(sc.Panel1);
                sc.Panel1.ForeColor = ForeColor;
                SetColors(sc.Panel1);
                sc.Panel2.BackColor = GetBackColor(sc.Panel2);
                sc.Panel2.ForeColor = ForeColor;
                SetColors(sc.Panel2);
            }

            else if (parent is FlatTabControl tabControl)
            {
                SetTabColor(tabControl);
            }
        }

        /// <summary>
        /// Gives a ToolStrip the renderer for the current mode and matches its background to its
        /// parent when it has one. A null strip is ignored.
        /// </summary>
        public static void UpdateContextMenuColor(ToolStrip control)
        {
            if (control == null)
            {
                return;
            }

            Color color;
            if (control.Parent != null)
            {
                color = control.Parent.BackColor;
            }

            else
            {
                color = BackColor;
            }

            control.Renderer = GetToolStripRenderer();
            control.ForeColor = ForeColor;
            control.BackColor = color;
            control.UpdateToolStripItemColors(false);
            control.UpdateToolStripItemColors(true);
        }

        public static Color BackColor
        {
            get
            {
                if (UseDarkTheme)
                {
                    return ThemeColors.DarkColorWindow;
                }
                else
                {
                    return SystemColors.Control;
                }
            }
        }

        /// <summary>
        /// TreeView and DataGridView use the window color in light mode; in dark mode they share
        /// the normal dark window color.
        /// </summary>
        public static Color GetBackColor(Control control)
        {
            if (control is TreeView || control is DataGridView)
            {
                if (UseDarkTheme)
                {
                    return ThemeColors.DarkColorWindow;
                }
                else
                {
                    return SystemColors.Window;
                }
            }

            return BackColor;
        }

        public static Color ForeColor
        {
            get
            {
                if (UseDarkTheme)
                {
                    return Color.White;
                }
                else
                {
                    return SystemColors.ControlText;
                }
            }
        }

        /// <summary>
        /// Returns an opaque grey whose level is the red channel plus offset. If that leaves 0..255
        /// the offset is subtracted instead, and if that is also out of range the result is white
        /// for red below 128 and black otherwise. The green and blue channels are ignored, except
        /// that offset 0 returns baseColor unchanged.
        /// </summary>
        public static Color GetOffsetColor(Color baseColor, int offset)
        {
            if (offset == 0)
            {
                return baseColor;
            };
            int value;
            value = baseColor.R + offset;
            if (value > 255 || value < 0)
            {
                // Example: red 250 with offset 15 gives 265, so the result is grey 235; red 50
                // with offset -100 gives -50, so the result is grey 150.
                value = baseColor.R - offset;
            }

            if (value > 255 || value < 0)
            {
                if (baseColor.R < 128)
                {
                    return Color.White;
                }

                return Color.Black;
            }

            return Color.FromArgb(value, value, value);
        }

        public static Color GetTextBoxColor(Color backColor)
        {
            return GetOffsetColor(backColor, TEXTBOX_BACK_COLOR_OFFSET);
        }

        public static Color GetButtonColor(Color backColor)
        {
            return GetOffsetColor(backColor, BUTTON_BACK_COLOR_OFFSET);
        }

        /// <summary>
        /// The large -100 offset gives a strong contrast in both themes: red 240 gives grey 140,
        /// and dark red 50 flips to grey 150.
        /// </summary>
        public static Color GetBorderColor(Color backColor)
        {
            return GetOffsetColor(backColor, -100);
        }

        public static Color GetGridLineColor(Color backColor)
        {
            return GetOffsetColor(backColor, 10);
        }

        public static Color GetButtonMouseOverColor(Color backColor)
        {
            return GetOffsetColor(backColor, 20);
        }

        public static Color GetButtonCheckedColor(Color backColor)
        {
            return GetOffsetColor(backColor, 60);
        }

        /// <summary>
        /// The disabled color lies 60% of the way from foreColor to backColor: white text on grey
        /// 50 gives (255*0.4 + 50*0.6) = 132 in each channel.
        /// </summary>
        public static Color GetDisabledColor(Color foreColor, Color backColor)
        {
            return Mix(foreColor, backColor, 0.6f);
        }

        /// <summary>
        /// The image is changed in place only in dark mode, and the same instance is returned
        /// either way.
        /// </summary>
        public static Image InvertBitmap(Image bm, bool useDarkTheme)
        {
            if (useDarkTheme)
            {
                ImageUtils.Invert(bm as Bitmap);
            }

            return bm;
        }

        /// <summary>
        /// Blends each channel, alpha included, linearly by percent, where 0 returns from and 1
        /// returns to; fractions are truncated by the int casts.
        /// </summary>
        public static Color Mix(Color from, Color to, float percent)
        {
            float mix = 1 - percent;
            return Color.FromArgb((int)(from.A * mix + to.A * percent), (int)(from.R * mix + to.R * percent), (int)(from.G * mix + to.G * percent), (int)(from.B * mix + to.B * percent));
        }
    }
}
