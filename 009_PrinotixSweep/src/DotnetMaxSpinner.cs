/*
 * Numeric spinner on the flat up/down control that adds dragging on the arrow strip and a
 * world-units mode. The constructor places a hidden, borderless text box inside the base control's
 * edit box. Setting UseWorldUnits shows that box and swaps the range and step. A left press on the
 * arrow strip records the press Y and a start value one step up or down, and an upward drag then
 * sets Value from that start. A right press restores the start value during a drag, or sets 1 when
 * pressed over the arrows otherwise. Every Value assignment is clamped to Minimum..Maximum.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
[ClassInterface(ClassInterfaceType.AutoDispatch)]
[DefaultBindingProperty("Value")]
[ComVisible(true)]
public class DotnetMaxSpinner : FlatNumericUpDown
{
    private bool _useWorldUnits;
    private readonly TextBoxEx _textBoxEdit;
    /// <summary>
    /// Y of the left press on the arrow strip; Spinner_MouseMove measures upward drag distance from
    /// it.
    /// </summary>
    private decimal _startPos;
    /// <summary>
    /// Value one Increment above or below the value at the press, depending on which arrow half was
    /// hit; the drag formula adds to it.
    /// </summary>
    private decimal _startVal;
    /// <summary>
    /// Set by a left press on the arrows or by a drag, and cleared on mouse up, right press or a
    /// buttonless move; a right press while set restores _startVal.
    /// </summary>
    private bool _isMoving;

    public event EventHandler UseWorldUnitsValueChanged;
    
    public DotnetMaxSpinner()
    {
        // In design mode the constructor stops here, leaving the range, mouse handlers and overlay
        // box unset, so _textBoxEdit stays null.
        if (DesignMode)
        {
            return;
        }

        Maximum = new decimal(99999);
        Minimum = new decimal(-99999);
        Increment = 1.0m;
        
        MouseDown += Spinner_MouseDown;
        MouseUp += Spinner_MouseUp;
        MouseMove += Spinner_MouseMove;

        _textBoxEdit = new TextBoxEx
                       {
                           Dock = DockStyle.Fill,
                           Visible = false,
                           BorderStyle = BorderStyle.None
                       };

        // Looks up the private field "upDownEdit" (Mono's "txtView") by reflection. The overlay text
        // box is added inside that control, so the spinner arrows stay outside it.
        FieldInfo? textBoxField = typeof(UpDownBase).GetField("upDownEdit", BindingFlags.Instance | BindingFlags.NonPublic)
            ?? typeof(UpDownBase).GetField("txtView", BindingFlags.Instance | BindingFlags.NonPublic);
        if (textBoxField != null)
        {
            TextBox? textBox = (TextBox)textBoxField.GetValue(this);
            textBox.Controls.Add(_textBoxEdit);
            // Hands the overlay box to the base class, which attaches a TextFocusHelper to it.
            BindToTarget(_textBoxEdit);
        }
        else
        {
            throw new NullReferenceException("TextBox in DotnetMaxSpinner is null!");
        }
    }

    protected TextBox TextBoxEdit
    {
        get { return _textBoxEdit; }
    }

    public bool UseWorldUnits
    {
        get { return _useWorldUnits; }
        set
        {
            if (_useWorldUnits != value)
            {
                _useWorldUnits = value;
                _textBoxEdit.Visible = value;

                // World units use the range 0.001..10000 with step 0.1, and the change event fires
                // only when the mode is switched on; switching off restores ±99999 with step 1.
                if (value == true)
                {
                    Maximum = new decimal(10000);
                    Minimum = new decimal(0.001);
                    Increment = new decimal(.1);
                    if (UseWorldUnitsValueChanged != null)
                    {
                        UseWorldUnitsValueChanged(this, new EventArgs());
                    }
                }
                else
                {
                    Maximum = new decimal(99999);
                    Minimum = new decimal(-99999);
                    Increment = 1.0m;
                }
            }
        }
    }

    public new decimal Value
    {
        get { return base.Value; }
        // Clamping first means the base setter, which rejects out-of-range values, never sees
        // them; e.g. 120000 with Maximum 99999 stores 99999.
        set { base.Value = Constrain(value); }
    }

    public float FloatValue
    {
        get { return Convert.ToSingle(base.Value); }
        set { Value = Convert.ToDecimal(value); }
    }

    private void Spinner_MouseDown(object? sender, MouseEventArgs e)
    {
        // Right press: during a drag it returns to the start value, otherwise over the arrows it
        // sets 1; in both cases drag mode ends.
        if (e.Button.Equals(MouseButtons.Right))
        {
            if (_isMoving)
            {
                Value = _startVal;
            }
            else if (IsOverSpinner(e.Location))
            {
                Value = decimal.One;
            }

            _isMoving = false;
        }
        else if (e.Button.Equals(MouseButtons.Left))
        {
            if (IsOverSpinner(e.Location))
            {
                // Example: Value 10, Increment 1, press on the top arrow gives _startVal 11, on
                // the bottom arrow 9.
                _startPos = e.Y;
                decimal increment = Increment;
                if (IsOverTopSpinner(e.Location))
                {
                    _startVal = Value + increment;
                }
                else
                {
                    _startVal = Value - increment;
                }
                _isMoving = true;
            }
        }
    }
    
    private void Spinner_MouseUp(object? sender, MouseEventArgs e)
    {
        _isMoving = false;
    }
    
    private void Spinner_MouseMove(object? sender, MouseEventArgs e)
    {
        // Only upward movement counts, because the press Y minus the current Y must exceed 5
        // pixels; downward drags never change the value here.
        if (_startPos - e.Y > 5)
        {
            if (e.Button.Equals(MouseButtons.Left))
            {
                // Each 2 pixels of upward travel adds one Increment: _startVal 11, press Y 100,
                // current Y 80 gives 11 + 10 × 1 = 21, then clamped by Value.
                decimal val = _startVal + ((_startPos - e.Y) / 2.0m) * Increment;

                Cursor = Cursors.HSplit;
                _isMoving = true;
                Value = val;
                return;
            }
        }

        // A move with no button held resets the cursor and ends drag mode.
        if (e.Button.Equals(MouseButtons.None))
        {
            Cursor = DefaultCursor;
            _isMoving = false;
        }
    }

    private bool IsOverSpinner(Point mousePosition)
    {
        // Treats the rightmost 16 pixels as the arrow strip; with a width of 80, only X above 64
        // counts.
        return mousePosition.X > ClientRectangle.Width - 16;
    }

    private bool IsOverTopSpinner(Point mousePosition)
    {
        // Upper half of the arrow strip; with a height of 20, Y below 10.
        return IsOverSpinner(mousePosition) && mousePosition.Y < ClientRectangle.Height / 2;
    }

    protected override void OnValueChanged(EventArgs e)
    {
        base.OnValueChanged(e);
        // In world-units mode, value changes also raise UseWorldUnitsValueChanged, so subscribers
        // hear both the mode switch and later edits.
        if (_useWorldUnits == true)
        {
            if (UseWorldUnitsValueChanged != null) UseWorldUnitsValueChanged.Invoke(this, new EventArgs());
        }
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

    private void UpdateColor()
    {
        if (Parent == null)
        {
            return;
        }

        BackColor = ColorTheme.GetTextBoxColor(Parent.BackColor);
        ForeColor = Parent.ForeColor;
        // The overlay box is null when the constructor returned early in design mode.
        if (_textBoxEdit != null)
        {
            _textBoxEdit.BackColor = ColorTheme.GetTextBoxColor(Parent.BackColor);
            _textBoxEdit.ForeColor = Parent.ForeColor;
        }
    }

    /// <summary>
    /// Clamps into Minimum..Maximum with the bounds as currently set, so the same number can clamp
    /// differently in each mode.
    /// </summary>
    private decimal Constrain(decimal value)
    {
        if (value < this.Minimum)
        {
            value = Minimum;
        }

        if (value > this.Maximum)
        {
            value = Maximum;
        }

        return value;
    }
}
}
