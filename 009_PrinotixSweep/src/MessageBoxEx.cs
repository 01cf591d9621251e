/*
 * Wraps MessageBox.Show and changes the live native dialog: it sets custom button captions,
 * spreads the buttons evenly, adds a check box under the message and runs a countdown that presses
 * the default button when it reaches zero. ShowDialog starts a WinForms timer just before the
 * modal call. The first tick, run from the message box's own message loop, finds the box by its
 * caption, stops the timer and calls DecorateMessageBox. Decoration lists the box's children in
 * the base class's collection, moves the buttons, reparents the check box and the countdown label
 * into the box and makes the window taller. When Timeout is above zero, the timer restarts at one
 * tick per second and counts down, with _seconds at -1 marking a box not yet decorated.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

namespace Prinotix.Sweep
{
    /// <summary>
    /// Properties are read at display time: captions, the check box, FitButtons and Timeout are
    /// applied on the first timer tick after the box appears.
    /// </summary>
    [ToolboxBitmap(typeof(MessageBox), "Resources.MessageBox.bmp")]
    [Description("An enhanced message box.")]
    public class MessageBoxEx : SystemDialogManagerBase
    {
        /// <summary>
        /// Margin in pixels taken off the dialog width before it is split among fitted buttons; a
        /// 330-pixel box with 3 buttons gives (330 - 30) / 3 = 100 pixels each.
        /// </summary>
        const int CHECK_BOX_VERTICAL_SPACE = 30;

        /// <summary>
        /// Seconds elapsed in the countdown; -1 means the open box has not been found and decorated
        /// yet, and the first countdown tick raises it to 0.
        /// </summary>
        int _seconds;
        /// <summary>
        /// Countdown length in seconds; 0 turns the countdown off, and the Timeout setter rejects
        /// negative values.
        /// </summary>
        int _timeout;
        /// <summary>
        /// Null means MessageBox.Show is called without the options argument.
        /// </summary>
        MessageBoxOptions? _options;

        MessageBoxButtons _buttons;
        MessageBoxDefaultButton _defaultButton;

        /// <summary>
        /// Button layout state. The count and FitButtons belong to each box; the width and slot are
        /// static, shared by all instances, and assume only one box is being decorated at a time.
        /// </summary>
        int buttonsNumber = 1;
        static int _buttonWidth;
        bool _fitButtons;
        /// <summary>
        /// nButton is the slot index of the next button handled by UpdateCaption;
        /// DecorateMessageBox resets it and _buttonWidth to 0 before captioning.
        /// </summary>
        static int nButton = 0;

        /// <summary>
        /// Replacement button captions; null keeps the text the system gave that button.
        /// </summary>
        string _ok;
        string _cancel;
        string _abort;
        string _retry;
        string _ignore;
        string _yes;
        string _no;

        /// <summary>
        /// Custom countdown format with one argument; null or empty uses the resource default.
        /// </summary>
        string _timeoutTextFormat;
        string checkBoxText;

        /// <summary>
        /// The container owns the timer; the designer-created check box and label are reparented
        /// into the native box by DecorateMessageBox.
        /// </summary>
        IContainer components;
        System.Windows.Forms.CheckBox checkBox;
        System.Windows.Forms.Label label;

        #region Constructors
        /// <summary>
        /// Defaults to Yes/No buttons, no icon, no check box and no countdown.
        /// </summary>
        public MessageBoxEx()
            : this(MessageBoxButtons.YesNo, 0)
        { }

        public MessageBoxEx(MessageBoxButtons buttons, MessageBoxIcon icon, int timeout)
            : this(buttons, icon, string.Empty, timeout)
        { }

        public MessageBoxEx(MessageBoxButtons buttons, MessageBoxIcon icon)
            : this(buttons, icon, string.Empty, 0)
        { }

        public MessageBoxEx(MessageBoxButtons buttons, int timeout)
            : this(buttons, MessageBoxIcon.None, string.Empty, timeout)
        { }

        [DefaultValue(true)]
        [Category("Timeout")]
        [Description("Indicate the message box to display a countdown message.")]
        public bool DisplayTimeout { get; set; } = true;

        /// <summary>
        /// Setting Buttons here also clears every custom caption and sets the button count.
        /// IsTimedOut is set from timeout here, but ShowDialog resets it to false before every
        /// display.
        /// </summary>
        public MessageBoxEx(MessageBoxButtons buttons, MessageBoxIcon icon, string checkBoxText, int timeout)
        {
            Caption = Properties.Resources.MessageBox_Caption;

            Buttons = buttons;
            Icon = icon;
            _options = null;
            CheckBoxText = checkBoxText;
            Timeout = timeout;
            IsTimedOut = timeout > 0;
            FitButtons = false;

            // InitializeComponent must run before InitializeInstance, which sets the font of the
            // check box that InitializeComponent creates.
            InitializeComponent();
            InitializeInstance();
        }
        #endregion

        #region Show
        /// <summary>
        /// Blocks until the user or the countdown closes the box and returns MessageBox.Show's
        /// result. The padding step changes Message in place, so the added spaces remain for later
        /// calls.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner = null)
        {
            // -1 tells the first timer tick to decorate the box before any countdown.
            _seconds = -1;

            // The timer can only tick once MessageBox.Show's modal loop is pumping messages, so
            // with 20 ms the first tick comes soon after the box appears.
            timer1.Interval = 20;
            timer1.Start();

            IsTimedOut = false;

            if (owner != null)
            {
                ParentHwnd = owner.Handle;
            }

            DialogResult result;

            // Pads Message with pairs of spaces until it is at least 20 characters longer than the
            // check box text. A 30-character check box text and a 10-character message add 20
            // pairs and end at 50 characters; an 11-character message ends at 51.
            if (!string.IsNullOrWhiteSpace(checkBoxText))
            {
                var checkBoxTextLenDiff = checkBoxText.Length - Message.Length;
                while (checkBoxTextLenDiff > -20)
                {
                    Message += "  ";
                    checkBoxTextLenDiff = checkBoxText.Length - Message.Length;
                }
            }

            // With Options set, the overload taking MessageBoxOptions is used; otherwise the
            // options argument is left out.
            if (Options.HasValue)
            {
                // MessageBox.Show refuses an owner with ServiceNotification or DefaultDesktopOnly,
                // so the owner is dropped only for those.
                if ((Options.Value & (MessageBoxOptions.ServiceNotification | MessageBoxOptions.DefaultDesktopOnly)) != 0 && owner != null)
                {
                    owner = null;
                }

                // With no owner in this branch, ParentHwnd is reset to zero so an earlier owner's
                // handle is not kept.
                if (owner == null)
                {
                    ParentHwnd = IntPtr.Zero;
                }

                result = MessageBox.Show(owner, Message, Caption, Buttons, Icon, DefaultButton, Options.Value);
            }
            else
            {
                result = MessageBox.Show(owner, Message, Caption, Buttons, Icon, DefaultButton);
            }

            return result;
        }
        #endregion

        #region Properties
        [Category("Behavior")]
        [Description("The text to display in the message box.")]
        [Editor(@"System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public string Message { get; set; }

        [Category("Behavior")]
        [Description("The text to display in the title bar of the message box.")]
        public string Caption { get; set; }

        [DefaultValue(typeof(MessageBoxButtons), "OK")]
        [Category("Behavior")]
        [Description("Specifies which buttons to display in the message box. ")]
        public MessageBoxButtons Buttons
        {
            get { return _buttons; }
            private set
            {
                _buttons = value;
                // Changing the button set clears all custom captions and recomputes the
                // button count used by FitButtons.
                ResetButtonsCaption();

                SetButtonsNumber();
            }
        }

        [DefaultValue(typeof(MessageBoxIcon), "None")]
        [Category("Behavior")]
        [Description("Specifies which icon to display in the message box.")]
        MessageBoxIcon Icon { get; set; }

        [DefaultValue(typeof(MessageBoxDefaultButton), "Button1")]
        [Category("Behavior")]
        [Description("Specifies which button is the default button in the message box.")]
        public MessageBoxDefaultButton DefaultButton
        {
            get { return _defaultButton; }
            set { _defaultButton = value; }
        }

        [Category("Behavior")]
        [Description("Specifies which display and association options will be used for the message box. ")]
        public MessageBoxOptions? Options
        {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Reads the live check box, so after ShowDialog returns it holds the state the user left
        /// it in.
        /// </summary>
        [Category("CheckBox")]
        [DefaultValue(false)]
        [Description("Specifies whether the CheckBox checked.")]
        public bool Checked
        {
            get { return checkBox.Checked; }
            set { checkBox.Checked = value; }
        }

        [DefaultValue(0)]
        [Category("Timeout")]
        [Description("Specifies the amount of seconds that the message box appears. Set it to 0 to disable the function.")]
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Timeout", "Timeout cannot be less than 0.");
                }
                else
                {
                    _timeout = value;
                }
            }
        }

        /// <summary>
        /// Reports true only when requested and there are at least two buttons, so a single OK
        /// button is never stretched.
        /// </summary>
        public bool FitButtons
        {
            get
            {
                if (_fitButtons && buttonsNumber > 1)
                {
                    return true;
                }

                return false;
            }
            set
            {
                _fitButtons = value;
            }
        }

        /// <summary>
        /// Null captions make UpdateCaption leave the system's button text alone.
        /// </summary>
        void ResetButtonsCaption()
        {
            _ok = null;
            _cancel = null;
            _abort = null;
            _retry = null;
            _ignore = null;
            _yes = null;
            _no = null;
        }

        /// <summary>
        /// Identifies the button by its dialog control ID, swaps in any custom caption and
        /// optionally repositions it. It then advances the shared slot index nButton, even for
        /// unknown IDs, so each button handled takes the next slot. Always returns true.
        /// </summary>
        bool UpdateCaption(bool fitButtons, IntPtr handle)
        {
            switch (NativeMethods.GetDlgCtrlID(handle))
            {
                case NativeMethods.IDOK:
                    if (_ok != null)
                        NativeMethods.SetWindowText(handle, _ok);
                    break;

                case NativeMethods.IDCANCEL:
                    if (_cancel != null)
                        NativeMethods.SetWindowText(handle, _cancel);
                    break;

                case NativeMethods.IDABORT:
                    if (_abort != null)
                        NativeMethods.SetWindowText(handle, _abort);
                    break;

                case NativeMethods.IDRETRY:
                    if (_retry != null)
                        NativeMethods.SetWindowText(handle, _retry);
                    break;

                case NativeMethods.IDIGNORE:
                    if (_ignore != null)
                        NativeMethods.SetWindowText(handle, _ignore);
                    break;

                case NativeMethods.IDYES:
                    if (_yes != null)
                        NativeMethods.SetWindowText(handle, _yes);
                    break;

                case NativeMethods.IDNO:
                    if (_no != null)
                        NativeMethods.SetWindowText(handle, _no);
                    break;

                default:
                    break;
            }

            if (fitButtons)
            {
                FitButton(handle);
            }

            nButton++;

            return true;
        }

        /// <summary>
        /// Places a button in slot nButton: the left edge is at _buttonWidth * nButton + 5 and the
        /// width is _buttonWidth, while the top and height stay as in its window placement. With
        /// _buttonWidth 100, the first three buttons start at 5, 105 and 205.
        /// </summary>
        void FitButton(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return;

            WinApi.Drawing.RECT rcOrginal = NativeMethods.GetPosition(handle);

            int left = ((nButton == 0) ? 0 : (_buttonWidth * nButton)) + 5;
            Rectangle rc = new Rectangle(left, rcOrginal.Top, _buttonWidth, rcOrginal.Size.Height);
            WinApi.Drawing.RECT rcButton = new WinApi.Drawing.RECT(rc);

            NativeMethods.SetPosition(handle, rcButton);
        }

        public string OK
        {
            get { return _ok; }
            set { _ok = value; }
        }

        public string Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        public string Abort
        {
            get { return _abort; }
            set { _abort = value; }
        }

        public string Retry
        {
            get { return _retry; }
            set { _retry = value; }
        }

        public string Ignore
        {
            get { return _ignore; }
            set { _ignore = value; }
        }

        public string Yes
        {
            get { return _yes; }
            set { _yes = value; }
        }

        public string No
        {
            get { return _no; }
            set { _no = value; }
        }

        [DefaultValue(null)]
        [Category("Timeout")]
        [Description("Specifies the countdown message format. The format should only contains one argument.")]
        public string TimeoutTextFormat
        {
            get { return _timeoutTextFormat; }
            set
            {
                // Test-formats the new value with 0; on FormatException the old format is restored
                // before rethrowing, so an invalid format never stays stored. "{0} s" is kept,
                // while "{1} s" throws because only one argument is passed.
                string oldTextFormat = _timeoutTextFormat;

                _timeoutTextFormat = value;
                try
                {
                    GetFormattedCountdownText(0, true);
                }
                catch (FormatException)
                {
                    _timeoutTextFormat = oldTextFormat;
                    throw;
                }
            }
        }

        /// <summary>
        /// Private flag that DecorateMessageBox checks; it is set only through CheckBoxText.
        /// </summary>
        [Category("CheckBox")]
        [DefaultValue(false)]
        [Description("Indicates the message box to display a CheckBox control.")]
        bool CheckBoxEnabled { get; set; }

        [Category("CheckBox")]
        [Description("Specifies the text of the CheckBox control.")]
        public string CheckBoxText
        {
            get { return checkBoxText; }
            set
            {
                // Null or empty text disables the check box; any other text enables it.
                CheckBoxEnabled = !string.IsNullOrEmpty(value);
                checkBoxText = value;
            }
        }

        /// <summary>
        /// False on every ShowDialog, and true once the countdown has pressed the default button.
        /// </summary>
        [Browsable(false)]
        bool IsTimedOut { get; set; }

        /// <summary>
        /// A Timeout of 0 disables the countdown and leaves the timer stopped after decoration.
        /// </summary>
        bool TimeoutEnabled { get { return _timeout > 0; } }
        #endregion

        #region Private Methods

        void InitializeInstance()
        {
            checkBox.Font = SystemFonts.MessageBoxFont;
        }

        /// <summary>
        /// Formats the remaining seconds with the custom format, or with the resource default when
        /// that is null or empty. On FormatException it rethrows when throwError is set, as the
        /// TimeoutTextFormat check needs. Otherwise it falls back to the resource format with no
        /// arguments, so timer ticks do not rethrow the custom format's error.
        /// </summary>
        string GetFormattedCountdownText(int remaining, bool throwError)
        {
            string formattedTextFormat = _timeoutTextFormat;
            if (string.IsNullOrEmpty(formattedTextFormat))
                formattedTextFormat = Properties.Resources.MessageBox_TimeoutTextFormat;

            try
            {
                return string.Format(formattedTextFormat, remaining);
            }
            catch (FormatException)
            {
                if (throwError)
                {
                    throw;
                }
                else
                {
                    return string.Format(Properties.Resources.MessageBox_TimeoutTextFormat);
                }
            }
        }

        /// <summary>
        /// Ticks every 20 ms until the box is found, then once a second during a countdown. Each
        /// tick looks up the box by its caption with FindWindow; if no top-level window has that
        /// caption, the timer stops and no decoration or countdown follows.
        /// </summary>
        void timer1_Tick(object sender, EventArgs e)
        {
            Timer timer = (Timer)sender;

            var msgBoxWindow = WinApi.User32.FindWindow(null, Caption);
            if (msgBoxWindow != IntPtr.Zero)
            {
                // First sighting: the timer stops, the box is decorated once, and the timer
                // restarts at 1 s only when a countdown is wanted. The tick then falls through to
                // show the full Timeout.
                if (_seconds == -1)
                {
                    timer.Stop();

                    DecorateMessageBox(msgBoxWindow);

                    if (TimeoutEnabled)
                    {
                        timer.Interval = 1000;
                        timer.Start();
                    }
                    else
                    {
                        return;
                    }
                }

                int minRemain = Timeout;
                // The pre-increment makes the first text show the whole Timeout: with Timeout 5
                // the ticks show 5, 4, 3, 2, 1, 0, and the box closes on the tick that shows 0.
                string countdownText = GetFormattedCountdownText(minRemain - (++_seconds), false);

                // The label text is kept current even when DisplayTimeout is false and the label
                // was never shown.
                if (label != null)
                {
                    label.Text = countdownText;
                }

                // Time is up. This marks the timeout and presses the default button by sending
                // WM_COMMAND with the button's ID in the low word, BN_CLICKED (0) in the high word
                // and the button handle as lParam.
                if (_seconds >= Timeout)
                {
                    IsTimedOut = true;

                    // Picks the button by its position among the enumerated buttons, falling back
                    // to the first when DefaultButton points past the end.
                    SystemDialogManagerBase.MessageBoxChild defaultButton = _dialogChildWindowList.GetButton(_defaultButton);
                    if (defaultButton != null)
                    {
                        WinApi.User32.SendMessage(msgBoxWindow, NativeMethods.WM_COMMAND, NativeMethods.MakeWParam(defaultButton.Id, 0), defaultButton.Handle);
                    }

                    timer.Stop();
                    return;
                }
            }
            else
            {
                timer.Stop();
            }
        }

        private void SetButtonsNumber()
        {
            switch (Buttons)
            {
                case MessageBoxButtons.OK:
                    buttonsNumber = 1;
                    break;
                case MessageBoxButtons.OKCancel:
                case MessageBoxButtons.RetryCancel:
                case MessageBoxButtons.YesNo:
                    buttonsNumber = 2;
                    break;
                case MessageBoxButtons.YesNoCancel:
                case MessageBoxButtons.AbortRetryIgnore:
                    buttonsNumber = 3;
                    break;
                // Other values keep the previous count.
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs once per display, from the first tick. It enumerates the box's children afresh and
        /// then applies, in order, the check box layout, the button captions and fitting, and the
        /// countdown label. Last comes a single height increase that covers both additions.
        /// </summary>
        protected override void DecorateMessageBox(IntPtr hWndMsgBox)
        {
            // The collection is reused between displays, so entries from an earlier box are
            // dropped first.
            if (_dialogChildWindowList.Count > 0)
            {
                _dialogChildWindowList.Clear();
            }

            NativeMethods.EnumChildWindows(hWndMsgBox, EnumChildren, IntPtr.Zero);
            if (_dialogChildWindowList.Count > 0)
            {
                int increasement = 0;
                WinApi.Drawing.RECT messageBoxRectangle;
                WinApi.Drawing.POINT location = new WinApi.Drawing.POINT();

                // Each button moves down by 30 pixels plus the check box height. Flag 5 is
                // SWP_NOSIZE | SWP_NOZORDER, so the size passed is ignored and only the position
                // changes. Button rectangles are in screen coordinates and are converted to the
                // box's client area first.
                if (CheckBoxEnabled)
                {
                    foreach (SystemDialogManagerBase.MessageBoxChild button in this._dialogChildWindowList.Buttons)
                    {
                        location.X = button.Rectangle.Left;
                        location.Y = button.Rectangle.Top;
                        WinApi.User32.ScreenToClient(hWndMsgBox, ref location);

                        WinApi.User32.SetWindowPos(button.Handle, IntPtr.Zero,
                            location.X,
                            location.Y + 30 + checkBox.Height,
                            button.Rectangle.Size.Width, button.Rectangle.Size.Height, 5);
                    }

                    // Height the window must gain for the check box; a 24-pixel check box gives
                    // 54.
                    increasement = checkBox.Height + 30;

                    checkBox.Text = CheckBoxText;

                    // The check box takes the old top of the last enumerated button, the spot the
                    // buttons just left; it stays 0 when there are no buttons.
                    int top = location.Y;

                    // Only the X found here is used for the check box: the icon's left edge if the
                    // box has one, else the message text's left edge, else 20.
                    if (this._dialogChildWindowList.Icon != null)
                    {
                        WinApi.User32.GetWindowRect(this._dialogChildWindowList.Icon.Handle, out messageBoxRectangle);

                        location.X = messageBoxRectangle.Left;
                        location.Y = messageBoxRectangle.Top;

                        WinApi.User32.ScreenToClient(hWndMsgBox, ref location);
                        location.Y = messageBoxRectangle.Size.Width;
                    }
                    else if (this._dialogChildWindowList.Text != null)
                    {
                        WinApi.User32.GetWindowRect(this._dialogChildWindowList.Text.Handle, out messageBoxRectangle);

                        location.X = messageBoxRectangle.Left;
                        location.Y = messageBoxRectangle.Top;

                        WinApi.User32.ScreenToClient(hWndMsgBox, ref location);
                        location.Y = messageBoxRectangle.Size.Width;
                    }
                    else
                    {
                        location.X = 20;
                        location.Y = 300;
                    }

                    // Reparenting makes the WinForms check box a child of the native message box,
                    // so it is shown and closed with it.
                    WinApi.User32.SetParent(checkBox.Handle, hWndMsgBox);
                    checkBox.Location = new System.Drawing.Point(location.X, top);

                    // Measures the text on one line and widens the check box to 1.25 times that
                    // width when it is narrower. With the 500-pixel designer width, this only
                    // happens for text measuring over 400 pixels.
                    Size size = TextRenderer.MeasureText(CheckBoxText, checkBox.Font, new Size(Int16.MaxValue, (int)(checkBox.Font.Height * 1.25)), TextFormatFlags.SingleLine);
                    if (checkBox.Width < (size.Width * 1.25))
                    {
                        checkBox.Width = (int)(size.Width * 1.25);
                    }
                }

                _buttonWidth = 0;
                nButton = 0;

                // The width per button is the box's outer width less the 30-pixel margin, split
                // evenly.
                if (FitButtons && buttonsNumber > 0)
                {
                    _buttonWidth = ((NativeMethods.GetSize(hWndMsgBox).Width - CHECK_BOX_VERTICAL_SPACE) / buttonsNumber);
                }

                // Buttons are visited in enumeration order, which decides their slots when fitted.
                foreach (SystemDialogManagerBase.MessageBoxChild button in this._dialogChildWindowList.Buttons)
                {
                    UpdateCaption(FitButtons, button.Handle);
                }

                // The label goes below the old client area, past the space added for the check
                // box, and spans the full client width; its height is added to the growth.
                if (DisplayTimeout && TimeoutEnabled)
                {
                    label.Visible = true;

                    label.Font = SystemFonts.MessageBoxFont;
                    WinApi.User32.SetParent(label.Handle, hWndMsgBox);
                    WinApi.User32.GetClientRect(hWndMsgBox, out messageBoxRectangle);
                    label.Top = messageBoxRectangle.Bottom + increasement;
                    label.Width = messageBoxRectangle.Right;
                    increasement += label.Height;
                }

                // Flag 6 is SWP_NOMOVE | SWP_NOZORDER, so the box keeps its place and only its
                // height grows: by 54 + 23 = 77 pixels with both a check box and the countdown
                // label.
                if (increasement > 0)
                {
                    WinApi.User32.GetWindowRect(hWndMsgBox, out messageBoxRectangle);

                    WinApi.User32.SetWindowPos(hWndMsgBox, IntPtr.Zero,
                       messageBoxRectangle.Left, messageBoxRectangle.Top,
                       messageBoxRectangle.Size.Width, messageBoxRectangle.Size.Height + increasement,
                       6);
                }
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Disposing the container also disposes the timer created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.checkBox = new System.Windows.Forms.CheckBox();
            this.label = new System.Windows.Forms.Label();
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // checkBox
            // 
            this.checkBox.AutoSize = false;
            this.checkBox.Location = new System.Drawing.Point(0, 0);
            this.checkBox.Name = "checkBox";
            this.checkBox.Size = new System.Drawing.Size(500, 24);
            this.checkBox.TabIndex = 0;
            this.checkBox.Text = "checkBox1";
            this.checkBox.UseVisualStyleBackColor = false;
            // 
            // label
            // 
            this.label.AutoSize = false;
            this.label.Location = new System.Drawing.Point(0, 0);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(500, 23);
            this.label.TabIndex = 0;
            this.label.Text = "label1";
        }
        #endregion
    }
}
