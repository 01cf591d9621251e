/*
 * Flat restyling of NumericUpDown that draws its own up/down buttons. The constructor hooks the
 * button strip (the first child control) for paint and mouse events. It reads the strip's private
 * pushed and mouseOver fields by reflection and turns on user painting through SetStyleHack. Each
 * mouse move, enter, leave or enable change invalidates the strip so the Paint handler redraws
 * both halves as small arrow bitmaps. Key-up of Escape or Enter raises CanceledNative or
 * AcceptedNative, and colours follow the parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using CSharpUtilities;
using Prinotix.Sweep.VisualStyles;
using MaxCustomControls;

namespace Prinotix.Sweep
{

[ClassInterface(ClassInterfaceType.AutoDispatch)]
[DefaultBindingProperty("Value")]
[ComVisible(true)]
public class FlatNumericUpDownStandard : NumericUpDown
{
    /// <summary>
    /// Reflected private fields of the button strip, read as int: 1 means the up button, 2 the down
    /// button.
    /// </summary>
    private readonly FieldInfo _buttonState;
    private readonly FieldInfo _mouseOver;

    /// <summary>
    /// Calls the protected SetStyle through reflection, always with true; a null control or a
    /// missing method makes this do nothing.
    /// </summary>
    public static void SetStyleHack(Control? control, ControlStyles flag)
    {
        control?.GetType().GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(control, new object[] { flag, true });
    }

    private Control GetUpDownButtons()
    {
        // Treats the first child control as the up/down button strip; every handler and the
        // reflected fields depend on this.
        return Controls[0];
    }

    public FlatNumericUpDownStandard()
    {
        if (DesignMode)
        {
            return;
        }

        GetUpDownButtons().Paint += upDownButtons_Paint;

        GetUpDownButtons().MouseEnter += FlatNumericUpDown_MouseEnter;
        GetUpDownButtons().MouseLeave += FlatNumericUpDown_MouseLeave;
        GetUpDownButtons().MouseMove += FlatNumericUpDown_MouseMove;

        // The null-forgiving operators assume both fields exist; the four Pushed/MouseOver readers
        // below read through them.
        _buttonState = GetUpDownButtons().GetType().GetField("pushed", BindingFlags.Instance | BindingFlags.NonPublic)!;
        _mouseOver = GetUpDownButtons().GetType().GetField("mouseOver", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // User painting plus double buffering hands all drawing of the strip to
        // upDownButtons_Paint.
        SetStyleHack(GetUpDownButtons(), ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer);

        EnabledChanged += FlatNumericUpDown_EnabledChanged;
    }

    private void FlatNumericUpDown_EnabledChanged(object? sender, EventArgs e)
    {
        GetUpDownButtons().Invalidate();
    }

    private void FlatNumericUpDown_MouseMove(object? sender, MouseEventArgs e)
    {
        GetUpDownButtons().Invalidate();
    }

    private void FlatNumericUpDown_MouseLeave(object? sender, EventArgs e)
    {
        GetUpDownButtons().Invalidate();
    }

    private void FlatNumericUpDown_MouseEnter(object? sender, EventArgs e)
    {
        GetUpDownButtons().Invalidate();
    }

    private bool DownButtonPushed()
    {
        return (int)_buttonState.GetValue(GetUpDownButtons())! == 2;
    }

    private bool UpButtonPushed()
    {
        return (int)_buttonState.GetValue(GetUpDownButtons())! == 1;
    }

    private bool DownButtonMouseOver()
    {
        return (int)_mouseOver.GetValue(GetUpDownButtons())! == 2;
    }

    private bool UpButtonMouseOver()
    {
        return (int)_mouseOver.GetValue(GetUpDownButtons())! == 1;
    }

    private void upDownButtons_Paint(object? sender, PaintEventArgs e)
    {
        // Change visual style: Draw button ourselves

        float h = GetUpDownButtons().Height / 2f;
        // The strip is cleared to the parent's back colour first, so a strip 2 pixels high or less
        // shows only that colour.
        e.Graphics.Clear(Parent.BackColor);
        if (h <= 1)
        {
            return;
        }

        // Disabled states stay when the control is not Enabled; otherwise pressed wins over hover,
        // and hover over normal.
        ScrollBarArrowButtonState topState = ScrollBarArrowButtonState.UpDisabled;
        ScrollBarArrowButtonState bottomState = ScrollBarArrowButtonState.DownDisabled;

        if (Enabled)
        {
            // up = top
            if (UpButtonPushed())
            {
                topState = ScrollBarArrowButtonState.UpPressed;
            }
            else if (UpButtonMouseOver())
            {
                topState = ScrollBarArrowButtonState.UpHot;
            }
            else
            {
                topState = ScrollBarArrowButtonState.UpNormal;
            }

            if (DownButtonPushed())
            {
                bottomState = ScrollBarArrowButtonState.DownPressed;
            }
            else if (DownButtonMouseOver())
            {
                bottomState = ScrollBarArrowButtonState.UpHot;
            }
            else
            {
                bottomState = ScrollBarArrowButtonState.UpNormal;
            }
        }

        // Example with a strip height of 20: h is 10, the top button spans y 0.5 to 10 and the
        // bottom one y 9 to 18.5, both 15.5 wide.
        RectangleF topBounds = new RectangleF(0, 0.5f, 15.5f, h - 0.5f);
        RectangleF bottomBounds = new RectangleF(0, h - 1, 15.5f, h - 0.5f);

        DrawArrowButtonVertical(e.Graphics, topBounds, topState, true, Parent.BackColor);
        DrawArrowButtonVertical(e.Graphics, bottomBounds, bottomState, false, Parent.BackColor);
    }

    private static void DrawArrowButtonVertical(Graphics g, RectangleF rect, ScrollBarArrowButtonState state, bool arrowUp, Color backGround)
    {
        RectangleF cloneRect = new RectangleF(0.0f, 0.0f, rect.Width, rect.Height);
        using Image image = GetArrowDownButtonImage(state, cloneRect, backGround);
        if (arrowUp)
        {
            // The bitmap always holds a down-pointing arrow; rotating 180 degrees and flipping
            // horizontally turns it upward for the top button.
            image.RotateFlip(RotateFlipType.Rotate180FlipX);
        }

        
        g.DrawImage(image, rect);
    }

    private static Image GetArrowDownButtonImage(ScrollBarArrowButtonState state, RectangleF rect, Color backGround)
    {
        // Sizes are truncated, so 15.5 × 9.5 becomes a 15 × 9 bitmap; the caller disposes it.
        Bitmap bitmap = new Bitmap((int)rect.Width, (int)rect.Height, PixelFormat.Format32bppArgb);
        bitmap.SetResolution(72.0f, 72.0f);

        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            Rectangle borderHilight = new Rectangle(0, 0, (int)rect.Width, (int)rect.Height);

            Pen borderPen;
            Color tipColor;

            // Up and Down variants of a state share one case, so the arrow direction does not
            // affect the colours; larger offsets from the background mean stronger contrast, from
            // 30 when disabled to 200 when pressed.
            switch (state)
            {
                case ScrollBarArrowButtonState.UpDisabled:
                case ScrollBarArrowButtonState.DownDisabled:
                    tipColor = ColorTheme.GetOffsetColor(backGround, 30);

                    borderPen = new Pen(tipColor, 0.5f);
                    break;
                case ScrollBarArrowButtonState.UpNormal:
                case ScrollBarArrowButtonState.DownNormal:
                    tipColor = ColorTheme.GetOffsetColor(backGround, 140);
                    borderPen = new Pen(ColorTheme.GetOffsetColor(backGround, 60), 0.5f);
                    break;
                case ScrollBarArrowButtonState.UpHot:
                case ScrollBarArrowButtonState.DownHot:
                    tipColor = ColorTheme.GetOffsetColor(backGround, 160);
                    borderPen = new Pen(ColorTheme.GetOffsetColor(tipColor, -40), 0.5f);
                    break;
                case ScrollBarArrowButtonState.UpPressed:
                case ScrollBarArrowButtonState.DownPressed:
                    tipColor = ColorTheme.GetOffsetColor(backGround, 200);
                    borderPen = new Pen(ColorTheme.GetOffsetColor(tipColor, -40), 0.5f);
                    // Only the pressed state also fills the bitmap with a slightly offset
                    // background.
                    g.Clear(ColorTheme.GetOffsetColor(backGround, 20));
                    break;
                default:
                    tipColor = ColorTheme.GetOffsetColor(backGround, 140);
                    borderPen = new Pen(ColorTheme.GetOffsetColor(backGround, 60), 0.5f);
                    break;
            }

            PointF[] spinnerTip = new PointF[3];

            // The border is drawn 1 pixel inside the bitmap edge.
            borderHilight.Inflate(-1, -1);
            using (borderPen)
            {
                g.DrawRectangle(borderPen, borderHilight);
            }

            float width = rect.Width;
            float height = rect.Height / 3;
            // Shrinks the rectangle to the arrow area: for 15 × 9, it shrinks by 5 horizontally
            // and 3 vertically, giving x 5..10, y 3..6, and the triangle (5,3), (10,3), (7.5,6)
            // points down.
            rect.Inflate(-(int)(width / 2.75f), -height);

            spinnerTip[0] = new PointF(rect.X, rect.Y);
            spinnerTip[1] = new PointF(rect.Right, rect.Y);
            spinnerTip[2] = new PointF(rect.X + (rect.Width / 2), rect.Bottom);

            using (Brush brush = new SolidBrush(tipColor))
            {
                g.FillPolygon(brush, spinnerTip);
            }
        }

        return bitmap;
    }
    
    public event EventHandler<EventArgs>? AcceptedNative;    
    public event EventHandler<EventArgs>? CanceledNative;
    
    protected virtual void OnAcceptedNative(EventArgs e)
    {
        DelegateCaller.Call(AcceptedNative, this, e);
    }

    protected virtual void OnCanceledNative(EventArgs e)
    {
        DelegateCaller.Call(CanceledNative, this, e);
    }

    /// <summary>
    /// Lets callers raise the accept or cancel event directly, the same way Enter or Escape do.
    /// </summary>
    public void RequestAcceptNative()
    {
        OnAcceptedNative(EventArgs.Empty);
    }
    
    public void RequestCancelNative()
    {
        OnCanceledNative(EventArgs.Empty);
    }
    
    protected override void WndProc(ref Message m)
    {
        // Win32 key-up message; the message is still passed on to the base after raising an event.
        const int WM_KEYUP = 0X101;
        if (m.Msg == WM_KEYUP)
        {
            if (m.WParam.ToInt32() == (int)Keys.Escape)
            {
                RequestCancelNative();
            }
            else if (m.WParam.ToInt32() == (int)Keys.Enter)
            {
                RequestAcceptNative();
            }
        }
        base.WndProc(ref m);
    }

    protected override void OnParentChanged(EventArgs e)
    {
        base.OnParentChanged(e);
        UpdateColor();
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        UpdateColor();
    }

    protected override void OnParentBackColorChanged(EventArgs e)
    {
        base.OnParentBackColorChanged(e);
        UpdateColor();
    }

    protected override void OnParentForeColorChanged(EventArgs e)
    {
        base.OnParentForeColorChanged(e);
        UpdateColor();
    }
    
    /// <summary>
    /// Back colour is derived from the parent's back colour; it is left unchanged while there is no
    /// parent.
    /// </summary>
    private void UpdateColor()
    {
        if (Parent == null)
        {
            return;
        }

        BackColor = ColorTheme.GetTextBoxColor(Parent.BackColor);
        ForeColor = Parent.ForeColor;
    }
}

}
