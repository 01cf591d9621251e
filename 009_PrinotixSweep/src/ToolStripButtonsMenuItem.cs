/*
 * A menu item that draws small remove and edit glyph buttons at the right of its row and raises
 * RemoveClick or EditClick when one is clicked. The renderer calls DrawButtons while it paints the
 * item background, and that call stores the hit rectangles. OnClick, OnMouseMove and the owner's
 * MouseClick handler test the mouse position against those rectangles. A button click is handled
 * on two paths: OnClick raises the event at once, while the owner's MouseClick handler disables
 * the item and defers the event through a 20 ms timer. Reading Bounds widens both the item and its
 * owner to make room for the buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
    public sealed class ToolStripButtonsMenuItem : ToolStripMenuItem
    {
        private readonly Font buttonsFont;
        private readonly ToolTipAdvanced toolTip;
        /// <summary>
        /// Single characters drawn in the Webdings font as button glyphs. The edit glyph is also
        /// the text measured to size both buttons.
        /// </summary>
        private const string removeButtonText = "r";
        private const string editButtonText = "1";
        /// <summary>
        /// Hit rectangles in owner client coordinates, set only by DrawButtons. Before the first
        /// paint they are empty, so Contains is false and clicks fall through to the normal
        /// behaviour.
        /// </summary>
        private Rectangle RemoveButtonRectangle;
        private Rectangle EditButtonRectangle;
        /// <summary>
        /// The owner whose MouseClick event is handled. It is kept so the handler can be detached
        /// when the owner changes.
        /// </summary>
        private ToolStrip _owner;
        /// <summary>
        /// The owner width read just before Bounds last widened the owner. If the owner is later
        /// laid out back to this width, Bounds does not widen it again.
        /// </summary>
        private int _ownerWidth;
        /// <summary>
        /// Created on the first owner click and reused afterwards. Its Tag holds the handler that
        /// is waiting to be raised.
        /// </summary>
        private Timer clickTimer;

        public event EventHandler EditClick;
        public event EventHandler RemoveClick;

        public ToolStripButtonsMenuItem() : this(string.Empty, true, true)
        {
        }

        public ToolStripButtonsMenuItem(string text, bool useRemoveButton = true, bool useEditButton = true)
        {
            // The item owns this font and disposes it in Dispose.
            buttonsFont = new Font("Webdings", 9.25F);

            Text = text;
            UseRemoveButton = useRemoveButton;
            UseEditButton = useEditButton;

            EditToolTipText = "Edit";
            RemoveToolTipText = "Remove";

            Width = 255;

            toolTip = new ToolTipAdvanced();
        }

        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool UseRemoveButton { get; set; }

        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool UseEditButton { get; set; }

        [System.ComponentModel.DefaultValue("Edit")]
        public string EditToolTipText { get; set; }

        [System.ComponentModel.DefaultValue("Remove")]
        public string RemoveToolTipText { get; set; }

        /// <summary>
        /// Reads always return ColorTheme.ForeColor. A value assigned here is stored on the base
        /// class, but this getter does not return it.
        /// </summary>
        public override Color ForeColor { get => (ColorTheme.ForeColor); set => base.ForeColor = value; }

        /// <summary>
        /// Reports the base bounds widened by one button width. As a side effect it grows the owner
        /// to at least that width and stretches every separator to match, so separators span the
        /// added button area. An owner whose layout puts it back to the width it had before it was
        /// grown keeps that width.
        /// </summary>
        public override Rectangle Bounds
        {
            get
            {
                Rectangle bounds = base.Bounds;
                Size size = bounds.Size;
                Size buttonSize = GetButtonSize();
                // Example: base width 200 and button width 20 give 220. An owner 180 wide is then
                // grown to 220, and _ownerWidth records 180.
                size.Width += buttonSize.Width;
                if (Owner != null)
                {
                    size.Width = Math.Max(size.Width, Owner.Width);
                    if (Owner.Width != size.Width && Owner.Width != _ownerWidth)
                    {
                        _ownerWidth = Owner.Width;
                        Owner.Width = size.Width;
                        foreach (ToolStripItem item in Owner.Items)
                        {
                            if (item is ToolStripSeparator)
                            {
                                item.Width = size.Width;
                            }
                        }
                    }
                }
                bounds.Size = size;
                return bounds;
            }
        }

 
        /// <summary>
        /// Both buttons take their size from the measured edit glyph. DrawButtons then narrows that
        /// width by a third.
        /// </summary>
        private Size GetButtonSize() => TextRenderer.MeasureText(editButtonText, buttonsFont);

        private void OnRemoveButtonClick()
        {
            if (RemoveClick != null)
            {
                RemoveClick(this, EventArgs.Empty);
            }
        }

        private void OnEditButtonClick()
        {
            if (EditClick != null)
            {
                EditClick(this, EventArgs.Empty);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // The mouse position is converted to owner client coordinates, the same space as the
            // stored hit rectangles.
            Point point = Owner.PointToClient(Control.MousePosition);
            if (RemoveButtonRectangle.Contains(point))
            {
                OnRemoveButtonClick();
            }
            else if (EditButtonRectangle.Contains(point))
            {
                OnEditButtonClick();
            }
            else
            {
                base.OnClick(e);
            }
            // Re-enables the item in case the owner-click path disabled it while an event was
            // pending.
            Enabled = true;
        }

        protected override void OnOwnerChanged(EventArgs e)
        {
            base.OnOwnerChanged(e);
            // The handler is detached from the previous owner before it is attached to the new
            // one, so a single owner never has it attached twice.
            if (_owner != null)
            {
                _owner.MouseClick -= Owner_MouseClick;
            }
            if (Owner != null)
            {
                Owner.MouseClick += Owner_MouseClick;
                _owner = Owner;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // A tooltip is shown only when its text is non-empty and differs from the current one,
            // so moving within a button does not show it again. It appears 3 px below the button.
            Point point = Owner.PointToClient(Control.MousePosition);
            if (RemoveButtonRectangle.Contains(point))
            {
                if (string.IsNullOrEmpty(RemoveToolTipText))
                {
                    return;
                }
                if (toolTip.GetToolTip(this) == RemoveToolTipText)
                {
                    return;
                }
                toolTip.SetToolTip(this, RemoveToolTipText);
                toolTip.Active = true;
                Point controlPoint = new Point(RemoveButtonRectangle.Left, RemoveButtonRectangle.Bottom + 3);
                toolTip.Show(RemoveToolTipText, GetCurrentParent(), controlPoint, toolTip.AutoPopDelay);
            }
            else if (EditButtonRectangle.Contains(point))
            {
                if (string.IsNullOrEmpty(EditToolTipText))
                {
                    return;
                }
                if (toolTip.GetToolTip(this) == EditToolTipText)
                {
                    return;
                }
                toolTip.SetToolTip(this, EditToolTipText);
                toolTip.Active = true;
                Point controlPoint = new Point(EditButtonRectangle.Left, EditButtonRectangle.Bottom + 3);
                toolTip.Show(EditToolTipText, GetCurrentParent(), controlPoint, toolTip.AutoPopDelay);
            }
            else
            {
                // Once the mouse is outside both buttons, the tooltip is switched off and hidden.
                toolTip.Active = false;
                toolTip.Hide();
            }
        }

        internal void DrawButtons(Graphics gfs, ToolStrip owner)
        {
            Size buttonSize = GetButtonSize();
            // Example: a measured width of 21 becomes 21 - 7 = 14.
            buttonSize = buttonSize - new Size(buttonSize.Width / 3, 0);

            // x is the right edge of the owner, or of the item when there is no owner, minus one
            // button width. Example: owner 255, button 14 gives x = 241. The remove button is
            // drawn at 235.
            int x = (owner?.Width ?? Width) - buttonSize.Width;
            Point offset = new Point(x - 6, (Height - buttonSize.Height) / 2);
            Color buttonColor;
            if (Enabled)
            {
                buttonColor = ForeColor;
            }
            else
            {
                // Disabled buttons take a colour derived from the fore and back colours, such as
                // while a deferred click is pending.
                buttonColor = ColorTheme.GetDisabledColor(ForeColor, BackColor);
            }

            Color borderColor = ColorTheme.GetOffsetColor(ColorTheme.GetOffsetColor(BackColor, 40), 40);
            using (SolidBrush enabledBrush = new SolidBrush(buttonColor))
            {
                using (Pen borderPen = new Pen(borderColor))
                {
                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    if (UseRemoveButton)
                    {
                        Rectangle rec = new Rectangle(offset, buttonSize);
                        gfs.DrawString(removeButtonText, buttonsFont, enabledBrush, rec, sf);
                        // Subtracting a negative width makes the border rectangle 2 px wider than
                        // the text area.
                        rec.Size -= new Size(-2, 0);
                        gfs.DrawRectangle(borderPen, rec);
                        // Moves the edit button one slot left, to x minus two widths (213 in the
                        // example above). If the remove button is off, this step is skipped and
                        // the edit button takes the remove button's place.
                        offset.X = x - buttonSize.Width * 2;
                        // Drawing uses item-local coordinates, but the hit rectangle needs the
                        // item's Y within the owner. Reading Bounds here also runs its
                        // owner-widening logic.
                        rec.Y = this.Bounds.Location.Y;
                        RemoveButtonRectangle = rec;
                    }

                    if (UseEditButton)
                    {
                        Rectangle rec = new Rectangle(offset, buttonSize);
                        gfs.DrawString(editButtonText, buttonsFont, enabledBrush, rec, sf);
                        rec.Size += new Size(1, 0);
                        // The edit border gets 1 px of extra width and is then inflated by 1 px on
                        // every side.
                        rec.Inflate(1, 1);
                        gfs.DrawRectangle(borderPen, rec);
                        rec.Y = this.Bounds.Location.Y;
                        EditButtonRectangle = rec;
                    }
                    sf.Dispose();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            toolTip?.Dispose();
            buttonsFont?.Dispose();
            base.Dispose(disposing);
        }

        private void Owner_MouseClick(object sender, MouseEventArgs e)
        {
            // The handler saved in the timer's Tag is the delegate as it is at click time.
            // Handlers added before the tick are not included.
            Point point = Owner.PointToClient(Control.MousePosition);

            if (clickTimer == null)
            {
                clickTimer = new Timer();
                clickTimer.Interval = 20;
                clickTimer.Tick += clickTimer_Tick;
            }

            if (RemoveButtonRectangle.Contains(point))
            {
                clickTimer.Tag = RemoveClick;
                clickTimer.Start();
                Enabled = false;
            }
            else if (EditButtonRectangle.Contains(point))
            {
                clickTimer.Tag = EditClick;
                clickTimer.Start();
                Enabled = false;
            }
            else
            {
                // A click outside both buttons cancels any pending deferred event and re-enables
                // the item.
                clickTimer.Tag = null;
                clickTimer.Stop();
                Enabled = true;
            }
        }

        private void clickTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so each click raises its event once.
            clickTimer.Stop();
            EventHandler evt = clickTimer.Tag as EventHandler;
            if (evt != null)
            {
                evt(this, EventArgs.Empty);
            }
            clickTimer.Tag = null;
            Enabled = true;
        }
    }
}
