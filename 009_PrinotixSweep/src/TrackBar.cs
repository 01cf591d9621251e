/*
 * Draws a flat horizontal track bar and changes how it responds to input. A click outside the
 * thumb moves the value to the clicked position rather than one page. A wheel notch moves the
 * value by exactly SmallChange. When EnableDelay is set, ValueChanged is held back while the user
 * is still dragging or scrolling. WndProc flags a click that lands off the thumb, and
 * OnValueChanged stays silent while that flag is set. After the native handler runs,
 * MoveTrackBarToMouseClickLocation clears the flag and sets the final value. The channel and thumb
 * rectangles come from the native control, and both painting and hit-testing rely on them.
 */
using Prinotix.Sweep.VisualStyles;
using Prinotix.Sweep.WinApi.Drawing;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Prinotix.Sweep {

    [DesignerCategory("code")]
    public class TrackBar : System.Windows.Forms.TrackBar {

        /// <summary>
        /// True only while OnMouseWheel runs, so that wheel changes count as user input and can be
        /// delayed even when no mouse button is down.
        /// </summary>
        private bool byWheel;
        /// <summary>
        /// Non-null only while a delayed notification is pending; each path that finishes or
        /// cancels it stops it, disposes it and sets it back to null.
        /// </summary>
        private Timer _scrollingTimer;

        /// <summary>
        /// UserPaint makes OnPaint draw the whole control, and double buffering together with the
        /// swallowed background erase keeps redraws from flickering.
        /// </summary>
        public TrackBar() {
            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
        }

        public new int Value {
            get { return base.Value; }
            // Goes through SetValue, so values outside the range are clamped instead of reaching
            // the base setter.
            set { SetValue(value); }
        }

        private float _sliderWidth = 4.5f;
        public float SliderWidth {
            get { return _sliderWidth; }
            set {
                // Widths under 1 and changes smaller than TOLERANCE are ignored, so no repaint is
                // triggered for them.
                if (value < 1f || Math.Abs(_sliderWidth - value) < TOLERANCE) { return; }
                _sliderWidth = value;
                Invalidate();
            }
        }

        [DefaultValue(false)]
        public bool EnableDelay { get; set; }

        /// <summary>
        /// Clamps to Minimum..Maximum, so with a range of 0..10 a call with 15 stores 10. Setting
        /// the value that is already current raises no change.
        /// </summary>
        public void SetValue(int newValue) {
            if (newValue < Minimum) { newValue = Minimum; }
            if (newValue > Maximum) { newValue = Maximum; }

            if (Value != newValue) { base.Value = newValue; }
        }

        private bool MoveTrackBarToMouseClick;
        private int _clickDownValue;
        /// <summary>
        /// Turns a click X into a value, shifted by half the thumb width. With the channel at left
        /// 8 and width 100, range 0..10, a click at X=58 and an 11-wide thumb whose right edge is
        /// 20: 50 &gt; 20, so 50 + 5.5 = 55.5, and 0.555 × 10 = 5.55 rounds to 6.
        /// </summary>
        private void MoveTrackBarToMouseClickLocation(Point mousePoint, RectangleF sliderRect) {
            var channelRect = GetChannelRect();
            var channelRectLeft = channelRect.Left;
            double relativeMousePosition = mousePoint.X - channelRectLeft;
            if (sliderRect.Right < relativeMousePosition) {
                relativeMousePosition += sliderRect.Width / 2;
            } else {
                relativeMousePosition -= sliderRect.Width / 2;
            }
            var newValue = (relativeMousePosition / channelRect.Width) * (Maximum - Minimum) + Minimum;
            // The flag is cleared before SetValue, so the final value raises a normal
            // notification. A page step that already reached that value is reported here.
            MoveTrackBarToMouseClick = false;
            var pageValue = Value;
            SetValue(Convert.ToInt32(newValue));
            if (Value == pageValue && Value != _clickDownValue) { OnValueChanged(EventArgs.Empty); }
        }

        /// <summary>
        /// Suppressed while a click-to-position is in progress, so the intermediate page step
        /// raises nothing.
        /// </summary>
        protected override void OnValueChanged(EventArgs e) {
            if (MoveTrackBarToMouseClick) { return; }

            // Focused with no wheel and no button down covers keyboard steps and values set in
            // code. These are reported at once, like any change made while the control is
            // unfocused.
            var noaction = Focused && !byWheel && Control.MouseButtons == MouseButtons.None;
            if (!EnableDelay || noaction || !Focused) {
                if (_scrollingTimer != null) {
                    _scrollingTimer.Stop();
                    _scrollingTimer.Dispose();
                    _scrollingTimer = null;
                }
                base.OnValueChanged(e);
                return;
            }

            // A pending timer will report the latest value later, so further changes only need to
            // move the value.
            if (_scrollingTimer != null) { return; }
            _scrollingTimer = new Timer {
                                            Enabled = false,
                                            Interval = 25,
                                            Tag = Value
                                        };

            // Reports only after a 25 ms tick finds the value unchanged since the previous tick.
            // The args captured from the first change are passed on when it fires.
            _scrollingTimer.Tick += (s, ea) => {
                if (Value.Equals(_scrollingTimer.Tag)) {
                    _scrollingTimer.Stop();
                    base.OnValueChanged(e);
                    _scrollingTimer.Dispose();
                    _scrollingTimer = null;
                } else {
                    _scrollingTimer.Tag = Value;
                }
                return;
            };

            _scrollingTimer.Start();
        }

        /// <summary>
        /// Each SetValue here can raise OnValueChanged; with EnableDelay on, the timer merges them
        /// into one notification.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e) {
            byWheel = true;
            if (e.Delta > 0) { SetValue(Value + SmallChange); }
            else { SetValue(Value - SmallChange); }
            // The base takes a wheel step of its own; it is undone, so a notch moves SmallChange
            // once.
            var wheelValue = Value;
            base.OnMouseWheel(e);
            SetValue(wheelValue);
            byWheel = false;
        }

        private const int WM_ERASEBKGND = 0x0014;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int TBM_GETCHANNELRECT = 1050;
        private const int TBM_GETTHUMBRECT = 1049;
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        private static extern IntPtr SendMessageRect(IntPtr hWnd, int msg, IntPtr wp, ref RECT lp);

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m) {

            Point mousePoint = Point.Empty;
            var sliderRect = RectangleF.Empty;

            switch (m.Msg) {
                // Swallowed because OnPaint clears the background itself.
                case WM_ERASEBKGND: { return; }
                case WM_LBUTTONDOWN: {
                        mousePoint = PointToClient(Control.MousePosition);
                        sliderRect = GetSliderRect();
                        // A click on the thumb is left to the native drag handling; only clicks
                        // beside it are repositioned.
                        MoveTrackBarToMouseClick = !sliderRect.Contains(mousePoint);
                        // Kept so that MoveTrackBarToMouseClickLocation can tell whether the whole
                        // click changed the value.
                        _clickDownValue = Value;
                        break;
                    }
            }

            base.WndProc(ref m);

            // Runs after the native handler, so its page step is overwritten by the position
            // computed from the click.
            if (m.Msg == WM_LBUTTONDOWN && mousePoint != Point.Empty && MoveTrackBarToMouseClick) {
                MoveTrackBarToMouseClickLocation(mousePoint, sliderRect);
            }
        }

        protected override void Dispose(bool disposing) {
            // Stopped first so that a pending tick cannot raise ValueChanged on a disposed
            // control.
            if (_scrollingTimer != null) {
                _scrollingTimer.Stop();
                _scrollingTimer.Dispose();
                _scrollingTimer = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e) {
            // The geometry is read through Handle, which needs a created window.
            if (!IsHandleCreated) { return; }

            e.Graphics.Clear(BackColor);

            var channelRect = GetChannelRect();
            var sliderRect = GetSliderRect();

            // Narrows the thumb to SliderWidth around its centre; a thumb 11 wide with SliderWidth
            // 4.5 gives 3.25 on each side. The channel loses the same amount horizontally and is
            // cut to 3 px high.
            var hoff = Math.Abs(SliderWidth - sliderRect.Width) / 2;
            sliderRect.Inflate(-hoff, 0);

            const int trackHeight = 3;
            var voff = Math.Abs(trackHeight - channelRect.Height) / 2f;
            channelRect.Inflate(-hoff, -voff);

            DrawTicks(e, channelRect, sliderRect);

            var barColor1 = ColorTheme.GetOffsetColor(BackColor, 80);
            var barColor2 = ColorTheme.GetOffsetColor(barColor1, 80);
            // If the second offset leaves red at least 20 below the first, white is used for the
            // edge highlight instead.
            if (barColor2.R <= barColor1.R - 20) { barColor2 = Color.White; }

            using (var br1 = new SolidBrush(barColor1)) {
                e.Graphics.FillRectangle(br1, channelRect);
                // The channel is inset so that its bottom highlight line stays inside the filled
                // area.
                channelRect.Inflate(-.75f, 0);
                var p_1 = new PointF(channelRect.Left, channelRect.Bottom);
                var p_2 = new PointF(channelRect.Right, channelRect.Bottom);
                using (var p = new Pen(barColor2, .75f)) { e.Graphics.DrawLine(p, p_1, p_2); }

                e.Graphics.FillRectangle(br1, sliderRect);
                // The inset keeps the 0.75 px left and top edge lines of the thumb inside its
                // fill.
                sliderRect.Inflate(-.375f, -.375f);
                var points = new PointF[3] {
                                           new PointF(sliderRect.Left, sliderRect.Bottom),
                                           new PointF(sliderRect.Left, sliderRect.Top),
                                           new PointF(sliderRect.Right, sliderRect.Top)
                                       };
                using (var p = new Pen(barColor2, .75f)) { e.Graphics.DrawLines(p, points); }
            }
        }

        private void DrawTicks(PaintEventArgs e,
                               RectangleF channelRect,
                               RectangleF sliderRect) {

            // A TickFrequency below 2 draws no ticks at all.
            if (channelRect.IsEmpty || TickStyle == TickStyle.None || TickFrequency < 2) { return; }

            var ticks = GetTickPoints(channelRect);

            using (var p = new Pen(ColorTheme.GetOffsetColor(BackColor, 35), .5f)) {
                foreach (var t in ticks) {
                    var p_1 = new PointF(t, 1);
                    // Ticks span the full client height, whichever TickStyle other than None is
                    // set; the fill below then erases their middle.
                    var p_2 = new PointF(t, ClientRectangle.Height - 1);
                    e.Graphics.DrawLine(p, p_1, p_2);
                }
            }

            var channel_1 = channelRect;
            // Clears a band 5 px beyond the thumb's height around the channel, so ticks show only
            // above and below it.
            var extra = (sliderRect.Height - channelRect.Height) / 2 + 5;
            channel_1.Inflate(extra, extra);

            using (var br = new SolidBrush(BackColor)) { e.Graphics.FillRectangle(br, channel_1); }
        }

        /// <summary>
        /// Ticks are spaced evenly over the channel, not at exact value multiples. With range 0..10
        /// and frequency 3, integer division gives 3 intervals and 4 points, one of them on each
        /// end of the channel.
        /// </summary>
        private float[] GetTickPoints(RectangleF channelRect) {
            var n = (Maximum - Minimum) / TickFrequency;
            if (n == 0) { n = 1; }
            var points = new float[n + 1];
            float left = channelRect.Left;
            float increment = channelRect.Width / n;
            for (int i = 0; i < points.Length; i++) {
                points[i] = left;
                left += increment;
            }

            return points;
        }

        private RectangleF GetSliderRect() {
            var r = new RECT();
            SendMessageRect(Handle, TBM_GETTHUMBRECT, IntPtr.Zero, ref r);
            // If the native control returns an empty rectangle, the thumb position is computed
            // from Value: 11 wide, centred on the proportional X, and 6 px taller than the channel
            // on each side.
            if (r.Size.IsEmpty) { var channel = GetChannelRect();
                var x = channel.Left + channel.Width * (Value - Minimum) / (Maximum - Minimum);
                return new RectangleF(x - 5.5f, channel.Top - 6, 11, channel.Height + 12); }
            return new RectangleF(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
        }
        private RectangleF GetChannelRect() {
            var r = new RECT();
            SendMessageRect(Handle, TBM_GETCHANNELRECT, IntPtr.Zero, ref r);
            // If the native control returns an empty rectangle, a 4 px high channel is used, with
            // an 8 px margin on the left and right, centred vertically.
            if (r.Size.IsEmpty) { r = new RECT(new Rectangle(8, Height / 2 - 2, Width - 16, 4)); }
            return new RectangleF(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
        }

        private const float TOLERANCE = 1e-3f;
    }
}
