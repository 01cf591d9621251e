/*
 * An owner-drawn tooltip that takes its colors from ColorTheme, follows theme changes, and can
 * also serve ToolStripItems. Item texts live in a dictionary, and SetToolTip wires each item's
 * mouse events so that entering shows the text under the item and leaving or pressing hides it;
 * _activeItem tracks whose tip is up. The Show overloads remember the window so the parameterless
 * Hide can close it, and an optional width widens the popup through the Popup event. The native
 * handle is read by reflection for visibility checks and window moves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Prinotix.Sweep.VisualStyles;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep
{
    public class ToolTipAdvanced : ToolTip
    {
        //Init the tooptips for all of the toolstrip items

        private IWin32Window _parentWindow;
        /// <summary>
        /// Only the width overload of Show sets _width and _text; the Popup handler and
        /// ToolTipListView read them.
        /// </summary>
        protected int _width;
        protected string _text;

        /// <summary>
        /// Created on the first SetToolTip call; holds only items with non-blank text.
        /// </summary>
        private Dictionary<ToolStripItem, string> _striptItemsDictionary;
        private bool _userDraw;
        private ToolStripItem _activeItem;

        /// <summary>
        /// In design mode nothing is wired: there is no theme subscription and no Draw handler, and
        /// OwnerDraw keeps its default of false, so Draw does not fire.
        /// </summary>
        public ToolTipAdvanced()
        {
            if (DesignMode || CustomControls.IsInDesignMode()) return;
            ColorTheme.ThemeChanged += ColorTheme_ThemeChanged;
            this.Draw += ToolTipAdvancedDraw;
            this.UpdateColorTheme();
            OwnerDraw = true;
        }

        /// <summary>
        /// The this() constructor runs first. In design mode the early return also skips adding to
        /// the container, and a null container throws only outside design mode.
        /// </summary>
        public ToolTipAdvanced(IContainer cont):this()
        {
            if (DesignMode || CustomControls.IsInDesignMode()) return;
            if (cont == null)
            {
                throw new ArgumentNullException("cont");
            }

            cont.Add(this);
        }

        /// <summary>
        /// Looks up a non-public instance Handle property on the runtime type by reflection, and
        /// returns IntPtr.Zero when none is found.
        /// </summary>
        public IntPtr ToolTipHandle
        {
            get
            {
                var t = this.GetType();

                var p = t.GetProperty("Handle", BindingFlags.NonPublic | BindingFlags.Instance);

                IntPtr ptr = IntPtr.Zero;
                if (p != null)
                {
                    ptr = (IntPtr)p.GetValue(this, null);
                }

                return ptr;
            }
        }

        public bool Visible
        {
            get { return User32.IsWindowVisible(this.ToolTipHandle); }
        }

        /// <summary>
        /// Setting true removes the built-in Draw handler, so only handlers the caller adds paint
        /// the tip. The equality check stops the handler from being attached twice, since the
        /// constructor already attached it.
        /// </summary>
        public bool UserDraw
        {
            get
            {
                return _userDraw;
            }

            set
            {
                if (_userDraw == value) return;

                _userDraw = value;

                if (_userDraw)
                {
                    this.Draw -= ToolTipAdvancedDraw;
                }
                else
                {
                    this.Draw += ToolTipAdvancedDraw;
                }
            }
        }


        /// <summary>
        /// Ignored for a null window, a window without a handle, or a negative duration. A tip
        /// shown earlier through these overloads is hidden first, and the window is kept for
        /// Hide().
        /// </summary>
        public void Show(string text, IWin32Window window, Point point, int duration)
        {
            if (window == null || window.Handle == IntPtr.Zero || duration < 0) return;

            this.Hide();

            _parentWindow = window;
            base.Show(text, window, point, duration);
        }

        public void Show(string text, IWin32Window window, Point point, int width, int duration)
        {
            if (window == null || window.Handle == IntPtr.Zero || duration < 0) return;

            this.Hide();

            _parentWindow = window;
            _width = width;
            _text = text;
            // Removing before adding keeps exactly one Popup handler however often this runs. Once
            // attached, it stays for later shows and uses whatever _width holds.
            if (_width > 0)
            {
                this.Popup -= ToolTipAdvanced_Popup;
                this.Popup += ToolTipAdvanced_Popup;
            }

            base.Show(text, window, point, duration);
        }


        /// <summary>
        /// Only widens, and only for tips tied to a control: a natural size of 80x20 with _width
        /// 200 becomes 200 wide and as tall as the text measured in the control's font.
        /// </summary>
        private void ToolTipAdvanced_Popup(object sender, PopupEventArgs e)
        {
            if (e.AssociatedControl != null)
            {
                var s = e.ToolTipSize;

                if (s.Width < _width)
                {
                    var size = TextRenderer.MeasureText(_text, e.AssociatedControl.Font);
                    e.ToolTipSize = new Size(_width, size.Height);
                }
            }
        }

        public void Hide()
        {
            // Hides only the window remembered by Show and then forgets it, so a second call does
            // nothing.
            if (_parentWindow == null || _parentWindow.Handle == IntPtr.Zero) return;

            base.Hide(_parentWindow);
            _parentWindow = null;
        }

        /// <summary>
        /// Shows the item's tip through the same path as the pointer entering it, including the
        /// button and dictionary checks.
        /// </summary>
        public void Show(ToolStripItem item)
        {
            this.TsiMouseEnter(item, EventArgs.Empty);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string GetToolTip(ToolStripItem item)
        {
            if (_striptItemsDictionary != null && _striptItemsDictionary.ContainsKey(item))
            {
                return _striptItemsDictionary[item];
            }

            return String.Empty;
        }

        /// <summary>
        /// Blank text removes any entry and returns before touching events; handlers attached
        /// earlier stay, but TsiMouseEnter then finds no entry. Non-blank text turns off the item's
        /// own tooltip and re-attaches the three handlers, removing each first so each is attached
        /// only once.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public void SetToolTip(ToolStripItem item, string text)
        {
            if (item == null) return;

            if (_striptItemsDictionary == null)
            {
                _striptItemsDictionary = new Dictionary<ToolStripItem, string>();
            }

            if (_striptItemsDictionary.ContainsKey(item))
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    _striptItemsDictionary.Remove(item);
                }
                else
                {
                    _striptItemsDictionary[item] = text;
                }
            }
            else if(!string.IsNullOrWhiteSpace(text))
            {
                _striptItemsDictionary.Add(item, text);
            }


            if (string.IsNullOrWhiteSpace(text)) return;

            item.AutoToolTip = false;
            item.ToolTipText = string.Empty;

            item.MouseEnter -= TsiMouseEnter;
            item.MouseLeave -= CtrlMouseLeave;
            item.MouseDown -= CtrlMouseDown;

            item.MouseLeave += CtrlMouseLeave;
            item.MouseDown += CtrlMouseDown;
            item.MouseEnter += TsiMouseEnter;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public void SetToolTip(ToolStripItem item)
        {
            if (item == null) return;

            string text;
            // ToolTipText is used when it is set and differs from Text, otherwise Text is used.
            // The two-argument overload clears ToolTipText, so a second call on the same item
            // falls back to Text.
            if (!string.IsNullOrEmpty(item.ToolTipText) && item.ToolTipText != item.Text)
            {
                text = item.ToolTipText;
            }
            else
            {
                text = item.Text;
            }

            SetToolTip(item, text);
        }

        private void CtrlMouseLeave(object sender, EventArgs e)
        {
            if (_activeItem == sender)
            {
                _activeItem = null;
            }

            ToolStripItem tsi = sender as ToolStripItem;

            // The strip's tip is hidden only when no item is active, so leaving an item after
            // another item took over leaves the newer tip showing.
            if (tsi != null && _activeItem == null)
            {
                ToolStrip parentToolStrip = tsi.GetCurrentParent();
                if (parentToolStrip != null)
                {
                    this.Hide(parentToolStrip);
                }
            }
        }

        private void CtrlMouseDown(object sender, MouseEventArgs e)
        {
            //If a control is clicked, then remove the tooltip
            _activeItem = null;

            ToolStripItem tsi = sender as ToolStripItem;

            if (tsi != null)
            {
                ToolStrip parentToolStrip = tsi.GetCurrentParent();
                if (parentToolStrip != null)
                {
                    this.Hide(parentToolStrip);
                }
            }
        }

        private void TsiMouseEnter(object sender, EventArgs e)
        {
            ToolStripItem tsi = (ToolStripItem)sender;
            if (tsi == null || Control.MouseButtons != MouseButtons.None) return;

            if (_striptItemsDictionary == null || !_striptItemsDictionary.ContainsKey(tsi)) return;

            if (string.IsNullOrWhiteSpace(this._striptItemsDictionary[tsi])) return;


            if (_activeItem != null)
            {
                ToolStrip parentToolStrip = _activeItem.GetCurrentParent();
                if (parentToolStrip != null)
                {
                    this.Hide(parentToolStrip);
                }
            }

           ToolStrip parentToolStrip2 = tsi.GetCurrentParent();

            if (parentToolStrip2 != null)
            {
                _activeItem = tsi;
                // Uses the base Show overload with coordinates relative to the strip: the item's
                // left edge, 3 pixels below it, for AutoPopDelay milliseconds. This path does not
                // set _parentWindow, so Hide() does not reach this tip; the leave and down
                // handlers hide it through the strip instead.
                this.Show(this._striptItemsDictionary[tsi], parentToolStrip2, tsi.Bounds.X, tsi.Bounds.Bottom + 3, this.AutoPopDelay);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle = ((cp.ExStyle | 32) | 4) | 134217728;

                return cp;
            }
        }

        protected override void Dispose(bool disposing)
        {
            _striptItemsDictionary?.Clear();
            // Detaches from ThemeChanged so later theme changes no longer reach this disposed
            // tooltip.
            ColorTheme.ThemeChanged -= ColorTheme_ThemeChanged;
            base.Dispose(disposing);
            _parentWindow = null;
        }

        #region colors

        private void ColorTheme_ThemeChanged(object sender, EventArgs e)
        {
            this.UpdateColorTheme();
        }

        private void UpdateColorTheme()
        {
            // The back color is offset from the theme's back color by 60 in the dark theme and by
            // 20 otherwise.
            if (ColorTheme.UseDarkTheme)
            {
                this.BackColor = ColorTheme.GetOffsetColor(ColorTheme.BackColor, 60);
            }
            else
            {
                this.BackColor = ColorTheme.GetOffsetColor(ColorTheme.BackColor, 20);
            }

            this.ForeColor = ColorTheme.ForeColor;
        }

        #endregion

        /// <summary>
        /// Paints the background, the border, and the text in the default system font, inset 4
        /// pixels from the left and vertically centered. For controls other than strips, forms,
        /// list views and tree views, it then moves the window just below the control. Left and
        /// Bottom are in parent coordinates, so a control at Left 10 and Bottom 40 maps (10, 43)
        /// through the parent to the screen.
        /// </summary>
        protected virtual void ToolTipAdvancedDraw(object sender, DrawToolTipEventArgs e)
        {
            e.DrawBackground();
            e.DrawBorder();

            using (StringFormat sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;
                SolidBrush foreBrush = new SolidBrush(this.ForeColor);

                Rectangle rect = e.Bounds;
                rect.Offset(4, 0);

                e.Graphics.DrawString(e.ToolTipText, SystemFonts.DefaultFont, foreBrush, rect, sf);
                foreBrush.Dispose();
            }

            var ctrl = e.AssociatedControl;

            if (ctrl == null || ctrl is ToolStrip || ctrl is Form || ctrl is ListView || ctrl is TreeView) return;

            if (this.ToolTipHandle != IntPtr.Zero)
            {
                var pos = (ctrl.Parent ?? ctrl).PointToScreen(new Point(ctrl.Left, ctrl.Bottom + 3));
                User32.MoveWindow(this.ToolTipHandle, pos.X, pos.Y, e.Bounds.Width, e.Bounds.Height, false);
            }
        }
    }

    /// <summary>
    /// Draws the same way but does not reposition the window; after the width overload of Show, a
    /// window narrower than _width is resized to _width at its current height.
    /// </summary>
    public sealed class ToolTipListView : ToolTipAdvanced
    {
        protected override void ToolTipAdvancedDraw(object sender, DrawToolTipEventArgs e)
        {
            e.DrawBackground();
            e.DrawBorder();

            using (StringFormat sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;
                SolidBrush foreBrush = new SolidBrush(this.ForeColor);

                Rectangle rect = e.Bounds;
                rect.Offset(4, 0);

                e.Graphics.DrawString(e.ToolTipText, SystemFonts.DefaultFont, foreBrush, rect, sf);
                foreBrush.Dispose();
            }

            if (_width > 0 && ToolTipHandle != IntPtr.Zero)
            {
                if (e.Bounds.Width < _width)
                {
                    User32.SetWindowSize(ToolTipHandle, new Size(_width, e.Bounds.Height));
                }
            }
        }
    }
}
