/*
 * Owner-drawn combo box that greys out chosen item indices, keeps them from being selected, and
 * takes its colours from its parent. Items added through AddItem carry a payload that SelectedData
 * reads back. On WM_PAINT the renderer draws the control face with ButtonColor after the base
 * painting. Background erasing is suppressed, and static-colour requests get a cached GDI brush in
 * the parent-derived text box colour. Parent changes and parent colour changes run UpdateColor,
 * which sets BackColor, ForeColor and ButtonColor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.Sweep.VisualStyles;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep
{
    public sealed class ComboBoxEx : ComboBox
    {
        private Color _buttonColor;
        /// <summary>
        /// Positions of disabled items, compared with e.Index when drawing and with SelectedIndex
        /// when selecting.
        /// </summary>
        private readonly List<int> _disabledItems;
        /// <summary>
        /// Set by the first TextChanged and never cleared.
        /// </summary>
        private bool _isTextChanged;
        /// <summary>
        /// Cached GDI brush for WM_CTLCOLORSTATIC and the colour it was made from; a zero handle
        /// means no brush yet.
        /// </summary>
        private SysBrush sysBrush;
        /// <summary>
        /// Set when the parent's visibility changes, and consumed by WndProc on the next message
        /// 0x147 to force one repaint.
        /// </summary>
        private bool invalidate;

        /// <summary>
        /// GDI calls for WM_CTLCOLORSTATIC: SetBkColor colours the text background of the device
        /// context, CreateSolidBrush makes the returned brush, and DeleteObject frees the brush it
        /// replaces.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CreateSolidBrush")]
        internal static extern IntPtr CreateSolidBrush(int color);

        [DllImport("gdi32.dll", EntryPoint = "SetBkColor")]
        internal static extern int SetBkColor(IntPtr hdc, int color);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// OwnerDrawFixed sends item drawing to OnDrawItem, and the style bits turn on double
        /// buffering for the control's own painting.
        /// </summary>
        public ComboBoxEx()
        {
            _disabledItems = new List<int>();
            DrawMode = DrawMode.OwnerDrawFixed;
            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
        }

        /// <summary>
        /// Assigning an equal colour is ignored, here and in ForeColor and ButtonColor, so
        /// UpdateColor can run often without causing repaints.
        /// </summary>
        public override Color BackColor
        {
            get => base.BackColor;

            set
            {
                if (base.BackColor == value)
                {
                    return;
                }

                base.BackColor = value;
                Invalidate();
            }
        }

        public override Color ForeColor
        {
            get => base.ForeColor;

            set
            {
                if (base.ForeColor == value)
                {
                    return;
                }

                base.ForeColor = value;
                Invalidate();
            }
        }

        public Color ButtonColor
        {
            get => _buttonColor;

            set
            {
                if (_buttonColor == value)
                {
                    return;
                }

                _buttonColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Returns the payload of an item added with AddItem, the item itself for anything else,
        /// and null when nothing is selected.
        /// </summary>
        public object SelectedData
        {
            get
            {
                object dataItem = SelectedItem;

                if (dataItem is ComboboxData cbData)
                {
                    return cbData.Data;
                }

                return SelectedItem;
            }
        }

        public int AddItem(string text, object data)
        {
            return Items.Add(new ComboboxData(text, data));
        }

        public void ItemEnable(int index)
        {
            if (Items.Count < index)
            {
                return;
            }

            _disabledItems.Remove(index);
        }

        /// <summary>
        /// Disabling the same index twice stores it twice, and each ItemEnable call removes only
        /// one copy.
        /// </summary>
        public void ItemDisable(int index)
        { 
            if (Items.Count < index)
            {
                return;
            }

            _disabledItems.Add(index);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _isTextChanged = true;
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Widens the drop-down list to fit the widest item, never below the control's Width; only
        /// texts longer than 10 characters are measured. For example, Width 120 and a 40-character
        /// item measuring 260 pixels give a DropDownWidth of 260.
        /// </summary>
        protected override void OnDropDown(EventArgs e)
        {
            if (Items.Count > 0)
            {
                int maxWidth = Width;

                foreach (object item in Items)
                {
                    if (item != null)
                    {
                        string text = item.ToString();

                        if (text.Length > 10)
                        {
                            Size textSize = TextRenderer.MeasureText(text, Font);
                            maxWidth = Math.Max(maxWidth, textSize.Width);
                        }        
                    }
                }

                if (DropDownWidth != maxWidth)
                {
                    DropDownWidth = maxWidth;
                }
            }

            base.OnDropDown(e);
        }

        private int _prevIndex = -1;

        /// <summary>
        /// Disabled items get a muted text colour over a background offset by -5 from BackColor,
        /// and other items get the standard background. When e.Index is -1 or past the end, only
        /// the background and the focus rectangle are drawn.
        /// </summary>
        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
        {
            var foreColor = ForeColor;

            if (_disabledItems.Contains(e.Index))
            {
                foreColor = ColorTheme.GetDisabledColor(foreColor, BackColor);

                using (var brush = new SolidBrush(ColorTheme.GetOffsetColor(BackColor, -5)))
                {
                    e.Graphics.FillRectangle(brush, e.Bounds);
                }
            }
            else
            {
                e.DrawBackground();
            }

            if (e.Index >= 0 && Items.Count > e.Index)
            {
                Rectangle bounds = e.Bounds;
                // Text starts at the client rectangle's left edge, not at e.Bounds.X.
                bounds.X = ClientRectangle.X;

                using (var foreBrush = new SolidBrush(foreColor))
                {
                    using (StringFormat drawFormat = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap))
                    {
                        drawFormat.Alignment = StringAlignment.Near;
                        drawFormat.LineAlignment = StringAlignment.Center;

                        e.Graphics.DrawString(Items[e.Index].ToString(), e.Font, foreBrush, bounds, drawFormat);
                    }
                }
            }

            e.DrawFocusRectangle();
        }

        /// <summary>
        /// _prevIndex starts at -1, so picking a disabled item before any enabled one has been
        /// chosen leaves that selection in place.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            int indx = SelectedIndex;

            // Choosing a disabled item does not raise SelectedIndexChanged. The selection goes
            // back to the previous index when there is one.
            if (_disabledItems.Contains(indx))
            {
                if (_prevIndex != -1)
                {
                    SelectedIndex = _prevIndex;
                }            
            }
            else
            {
                _prevIndex = SelectedIndex;
                base.OnSelectedIndexChanged(e);

                // Because _isTextChanged is never reset, this extra TextChanged is raised only
                // until the first real text change.
                if (!_isTextChanged)
                {
                    OnTextChanged(e);
                }
            }
        }

        /// <summary>
        /// Fills the whole client area with BackColor in place of the default background painting.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            using (var brush = new SolidBrush(BackColor))
            {
                pevent.Graphics.FillRectangle(brush, ClientRectangle); 
            }
        }

        /// <summary>
        /// Subscribes to the new parent's HandleCreated, whose handler removes itself on the first
        /// call; then the composite flag is updated and colours are taken from the parent.
        /// </summary>
        protected override void OnParentChanged(System.EventArgs e) {
            base.OnParentChanged(e);

            if (Parent != null) {
                Parent.HandleCreated += Parent_HandleCreated;
            }

            User32.UpdateCompositeFlag(Parent, true);
            UpdateColor();
        }

        /// <summary>
        /// Runs once per subscription because it unsubscribes from the sender before anything else.
        /// </summary>
        private void Parent_HandleCreated(object sender, EventArgs e) {
            ((Control)sender).HandleCreated -= Parent_HandleCreated;
            User32.UpdateCompositeFlag(Parent, true);
        }

        protected override void OnParentBackColorChanged(EventArgs e) {
            base.OnParentBackColorChanged(e);
            UpdateColor();
        }

        protected override void OnParentForeColorChanged(EventArgs e) {
            base.OnParentForeColorChanged(e);
            UpdateColor();
        }

        /// <summary>
        /// Only marks a pending repaint; WndProc performs it.
        /// </summary>
        protected override void OnParentVisibleChanged(EventArgs e) {
            base.OnParentVisibleChanged(e);
            invalidate = true;
        }

        protected override void WndProc(ref Message m)
        {
            // Background erase messages never reach the base handler. When the parent's BackColor
            // equals this control's, the colours are derived again, which sets BackColor to the
            // text box colour for that parent.
            if (m.Msg == User32.WM_ERASEBKGND) {
                if (Parent != null && Parent.BackColor == BackColor) {
                    UpdateColor();
                }

                return;
            }

            // A one-time repaint after a parent visibility change, triggered by the first message
            // 0x147 seen afterwards.
            if (invalidate && m.Msg == 0x147) {
                invalidate = false;
                Invalidate();
            }

            base.WndProc(ref m);

            switch (m.Msg)
            {
                // Drawn after the base handler, so the renderer's output lies over the native
                // painting.
                case User32.WM_PAINT:

                    using (Graphics gfx = CreateGraphics()) {
                        ComboboxRenderer.Paint(this, Enabled, ButtonColor, this.Text, gfx);
                    }

                    break;

                case 0x0138: // WM_CTLCOLORSTATIC

                    // Without a parent the message keeps the result the base handler set.
                    if (Parent == null) {
                        return;
                    }

                    Color textBoxColor = ColorTheme.GetTextBoxColor(Parent.BackColor);
                    int argb = System.Drawing.ColorTranslator.ToWin32(textBoxColor);

                    SetBkColor(m.WParam, argb);

                    // The brush is rebuilt only when the colour changes, and the old handle is
                    // deleted first, so at most one brush is held at a time. Its handle is
                    // returned in m.Result.
                    if (sysBrush.brush == IntPtr.Zero || sysBrush.color != textBoxColor) {
                        if (sysBrush.brush != IntPtr.Zero) {
                            DeleteObject(sysBrush.brush);
                        }

                        sysBrush.color = textBoxColor;
                        sysBrush.brush = CreateSolidBrush(argb);
                    }

                    m.Result = sysBrush.brush;

                    break;
            }
        }

        /// <summary>
        /// Derives all three colours from the parent: the text box colour from the parent's
        /// BackColor, the parent's ForeColor, and a button colour from the new BackColor. Does
        /// nothing without a parent.
        /// </summary>
        private void UpdateColor() {
            if (this.Parent == null) {
                return;
            }

            BackColor = ColorTheme.GetTextBoxColor(Parent.BackColor);
            this.ForeColor = Parent.ForeColor;
            this.ButtonColor = ColorTheme.GetButtonColor(BackColor);
        }

        /// <summary>
        /// Item wrapper whose ToString returns Text, so the list and OnDrawItem show the text while
        /// Data carries the payload.
        /// </summary>
        private struct ComboboxData
        {
            public string Text { get; private set; }

            public object Data { get; private set; }

            public ComboboxData(string text, object data)
            {
                Text = text;
                Data = data;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        private struct SysBrush {
            public System.Drawing.Color color;
            public System.IntPtr brush;
        }
    }
}
