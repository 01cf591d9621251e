/*
 * Global theme state and colour derivation for WinForms controls. UseDarkTheme selects between a
 * fixed dark palette and system colours, and the BackColor and ForeColor properties follow it on
 * every read. SetColor walks a control tree top-down, so each child can read its parent's new
 * BackColor; along the way it assigns tool-strip renderers and tab colours. Most derived colours
 * come from GetOffsetColor, which yields a gray based on the red channel; Mix blends two colours.
 * ThemeChanged fires only when a caller invokes OnThemeChanged; changing UseDarkTheme does not
 * raise it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Prinotix.Sweep.Drawing;
using Prinotix.Fusion.Extensions;
using Prinotix.Fusion.Resources;
using Prinotix.Sweep;
using Prinotix.Sweep.VisualStyles;
using DataGridView = System.Windows.Forms.DataGridView;

namespace Prinotix.Fusion.VisualStyles
{
    /// <summary>
    /// Of the palette colours, only DarkColorWindow can be reassigned, so BackColor and
    /// GetBackColor in dark mode follow any change to it.
    /// </summary>
    public struct ThemeColors
    {
        private const int DARK_NUM = 128;

        private static Color _darkColorWindow = Color.FromArgb(50, 50, 50);

        public static Color CheckBoxMouseOverColor => Color.DodgerBlue;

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
        /// Only the red channel is tested, so (100, 200, 200) counts as dark.
        /// </summary>
        public static bool IsDarkColor(Color col)
        {
            return col.R < DARK_NUM;
        }
    }

    public static class ColorTheme
    {
        private static bool _useDarkTheme;

        private const int TEXTBOX_BACK_COLOR_OFFSET = 15;

        private const int BUTTON_BACK_COLOR_OFFSET = -10;
        public static event EventHandler<EventArgs> ThemeChanged;

        #region Event Methods
        /// <summary>
        /// Passing the event's backing field by ref lets RaiseEvent read the current subscribers;
        /// with no subscribers nothing happens.
        /// </summary>
        public static void OnThemeChanged(object sender, EventArgs e)
        {
            e.RaiseEvent(sender, ref ThemeChanged);
        }
        #endregion

        public static bool UseDarkTheme
        {
            get => _useDarkTheme;
            // Setting the theme marks IsInit and sets Images.UseDarkIcons to the opposite of the
            // theme flag. It neither recolours controls nor raises ThemeChanged, so callers must
            // do both.
            set
            {
                IsInit = true;
                _useDarkTheme = value;
                Images.UseDarkIcons = !value;
            }
        }

        public static Color BackColor
        {
            get
            {
                return UseDarkTheme ? ThemeColors.DarkColorWindow : SystemColors.Control;
            }
        }
        public static Color ForeColor
        {
            get
            {
                return UseDarkTheme ? Color.White : SystemColors.ControlText;
            }
        }

        public static bool IsInit { get; private set; }

        public static readonly Color HighlightBack = SystemColors.Highlight;
        public static readonly Color HighlightFore = SystemColors.HighlightText;

        private static MaxToolStripRenderer MaxToolStripRenderer;
        private static ToolStripSystemRendererEx SystemToolStripRenderer;
        /// <summary>
        /// Both renderers are created together on the first call and then reused; the choice
        /// between them is made on every call from the current theme.
        /// </summary>
        public static ToolStripRenderer GetToolStripRenderer()
        {
            if (MaxToolStripRenderer == null)
            {
                var uiColors = new MaxUIColorTable();
                MaxToolStripRenderer = new MaxToolStripRenderer(uiColors);
                SystemToolStripRenderer = new ToolStripSystemRendererEx();
            }

            return UseDarkTheme ? (ToolStripRenderer)MaxToolStripRenderer : SystemToolStripRenderer;
        }

        /// <summary>
        /// The dark tab palette is fixed. The light one is built from BackColor offset by 5, and in
        /// both themes the hot tab is 20 steps off the background.
        /// </summary>
        private static void SetTabColor(FlatTabControl parent)
        {
            if (UseDarkTheme)
            {
                var backColor = ThemeColors.DarkColorTab;
                var activeColor = Color.FromArgb(60, 60, 60);
                var defaultForeColor = Color.FromArgb(180, 180, 180);
                parent.BorderColor = backColor;
                parent.TabDefaultColor = new FlatTabControl.TabColor(backColor, defaultForeColor);
                parent.TabActiveColor = new FlatTabControl.TabColor(activeColor, Color.White);
                parent.TabHotColor = new FlatTabControl.TabColor(GetOffsetColor(backColor, 20), Color.White);
            }
            else
            {
                var backColor = GetOffsetColor(BackColor, 5);
                var activeColor = Color.FromArgb(255, 255, 255);
                var defaultForeColor = Color.FromArgb(100, 100, 100);
                parent.BorderColor = backColor;
                parent.TabDefaultColor = new FlatTabControl.TabColor(backColor, defaultForeColor);
                parent.TabActiveColor = new FlatTabControl.TabColor(activeColor, Color.Black);
                parent.TabHotColor = new FlatTabControl.TabColor(GetOffsetColor(backColor, 20), Color.Black);
            }
        }

        /// <summary>
        /// Entry point for recolouring: the control itself, a MetroForm's header-menu drop-downs
        /// and its context menu, then its children through SetColors.
        /// </summary>
        public static void SetColor(Control control)
        {
            if (control == null)
                return;
            control.BackColor = GetBackColor(control);
            control.ForeColor = ForeColor;
            if (control is MetroForm form)
            {
                if (form.HeaderMenu != null)
                {
                    foreach (HeaderMenuItem item in form.HeaderMenu.Items)
                    {
                        if (item != null)
                            UpdateContextMenuColor(item.DropDown);
                    }
                }
            }
            UpdateContextMenuColor(control.ContextMenuStrip);
            SetColors(control);
        }

        /// <summary>
        /// Text-entry controls take the text-box colour derived from their parent's BackColor and
        /// are not descended into; every other control gets theme colours and is recursed into.
        /// </summary>
        private static void SetColors(Control parent)
        {
            if (parent == null)
                return;
            foreach (Control control in parent.Controls)
            {
                if (control is ProgressBar)
                {
                    control.ForeColor = ThemeColors.CheckBoxMouseOverColor;
                    control.BackColor = GetOffsetColor(BackColor, 20);

                }
                else if (control is ComboBox comboBox)
                {
                    comboBox.BackColor = GetTextBoxColor(parent.BackColor);
                    comboBox.ForeColor = parent.ForeColor;
                    // The ComboBoxEx button colour is derived from the combo's back colour, which
                    // was set just above.
                    if (control is ComboBoxEx box)
                        box.ButtonColor = GetButtonColor(comboBox.BackColor);
                }
                else if (control is NumericUpDown)
                {
                    control.BackColor = GetTextBoxColor(parent.BackColor);
                }
                else if (control is TextBox)
                {
                    control.BackColor = GetTextBoxColor(parent.BackColor);
                }
                else
                {
                    control.BackColor = GetBackColor(control);
                    control.ForeColor = ForeColor;
                    SetColors(control);
                    UpdateContextMenuColor(control as ToolStrip);
                    UpdateContextMenuColor(control.ContextMenuStrip);
                }
            }

            // The SplitContainer panels are recoloured and walked once more, explicitly, after the
            // loop.
            if (parent is SplitContainer splitContainer)
            {
                splitContainer.Panel1.BackColor = GetBackColor(splitContainer.Panel1);
                splitContainer.Panel1.ForeColor = ForeColor;
                SetColors(splitContainer.Panel1);
                splitContainer.Panel2.BackColor = GetBackColor(splitContainer.Panel2);
                splitContainer.Panel2.ForeColor = ForeColor;
                SetColors(splitContainer.Panel2);
            }
            else if (parent is FlatTabControl tabControl)
            {
                SetTabColor(tabControl);
            }
        }

        public static void UpdateContextMenuColor(ToolStrip control)
        {
            if (control == null)
                return;
            // A parented strip takes its parent's back colour; an unparented one, such as a
            // context menu, takes the theme BackColor.
            var parentBackColor = control.Parent != null ? control.Parent.BackColor : BackColor;
            control.Renderer = GetToolStripRenderer();
            control.ForeColor = ForeColor;
            control.BackColor = parentBackColor;
            control.UpdateToolStripItemColors(false);
            control.UpdateToolStripItemColors(true);
        }

        public static Color GetBackColor(Control control)
        {
            // Tree and grid controls use the window colour rather than the control colour.
            if (control is TreeView || control is DataGridView)
            {
                return UseDarkTheme ? ThemeColors.DarkColorWindow : SystemColors.Window;
            }

            return BackColor;
        }

        /// <summary>
        /// The result is a gray built from the red channel alone. Example: red 250 with offset 20
        /// gives 270, which is out of range, so it uses 230. If both directions fall outside
        /// 0..255, the result is white for a dark base and black for a light one.
        /// </summary>
        public static Color GetOffsetColor(this Color baseColor, int offset)
        {
            if (offset == 0)
                return baseColor;
            var newRGB = baseColor.R + offset;
            if (newRGB > 255 || newRGB < 0)
                newRGB = baseColor.R - offset;
            if (newRGB > 255 || newRGB < 0)
                return baseColor.R < 128 ? Color.White : Color.Black;
            return Color.FromArgb(newRGB, newRGB, newRGB);
        }

        public static Color GetTextBoxColor(Color backColor)
        {
            return GetOffsetColor(backColor, TEXTBOX_BACK_COLOR_OFFSET);
        }

        public static Color GetButtonColor(Color backColor)
        {
            return GetOffsetColor(backColor, BUTTON_BACK_COLOR_OFFSET);
        }

        public static Color GetBorderColor(Color backColor)
        {
            return GetOffsetColor(BackColor, -100);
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
        /// Example: black text on a white background gives gray 153, since 0 × 0.4 + 255 × 0.6 =
        /// 153.
        /// </summary>
        public static Color GetDisabledColor(this Color foreColor, Color backColor)
        {
            return Mix(foreColor, backColor, 0.6F);
        }

        public static Image InvertBitmap(Image bm, bool useDarkTheme)
        {
            // When dark, the bitmap is inverted in place and the same instance is returned.
            if (useDarkTheme)
                ImageUtils.Invert(bm as Bitmap);
            return bm;
        }

        /// <summary>
        /// A linear blend per channel, alpha included: percent 0 yields from and 1 yields to, and
        /// fractions are truncated toward zero.
        /// </summary>
        public static Color Mix(Color from, Color to, float percent)
        {
            var mix = 1f - percent;
            return Color.FromArgb(
                (int)((from.A * mix) + (to.A * percent)),
                (int)((from.R * mix) + (to.R * percent)),
                (int)((from.G * mix) + (to.G * percent)),
                (int)((from.B * mix) + (to.B * percent)));
        }
    }
}
