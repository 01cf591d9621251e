/*
 * Menu item that draws remove and edit glyph buttons at its right edge and raises RemoveClick or
 * EditClick when they are clicked. The renderer calls DrawButtons while painting the background,
 * and DrawButtons stores each button's hit rectangle. Mouse moves over those rectangles show
 * tooltips. Clicks on the owning strip go to a handler hooked in OnOwnerChanged, which disables
 * the item and fires the chosen event from a timer tick. Reading Bounds widens the item by one
 * button and can grow the owner and its separators to match.
 */
using Prinotix.Fusion.VisualStyles;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Prinotix.Fusion;
using Prinotix.Sweep;

namespace Prinotix.Fusion
{
	public sealed class ToolStripButtonsMenuItem : ToolStripMenuItem
	{
		private readonly Font buttonsFont;
		private readonly ToolTipAdvanced toolTip;
		/// <summary>
		/// Characters drawn in the Webdings font as button glyphs. The edit character is also the
		/// one measured to size both buttons.
		/// </summary>
		private const string removeButtonText = "r";
		private const string editButtonText = "1";
		/// <summary>
		/// Hit rectangles filled by DrawButtons and tested against owner client points. Until the
		/// first draw they are empty and match nothing.
		/// </summary>
		private Rectangle RemoveButtonRectangle;
		private Rectangle EditButtonRectangle;
		private ToolStrip _owner;
		/// <summary>
		/// Created on the first owner click and reused afterwards. Its Tag carries the pending
		/// handler.
		/// </summary>
		private Timer clickTimer;

		public event EventHandler EditClick;
		public event EventHandler RemoveClick;

		public ToolStripButtonsMenuItem() : this(string.Empty, true, true) { }

		public ToolStripButtonsMenuItem(string text, bool useRemoveButton = true, bool useEditButton = true)
		{
      this.buttonsFont = new Font("Webdings", 9.25f);
      this.Text = text;
			UseRemoveButton = useRemoveButton;
			UseEditButton = useEditButton;
			EditToolTipText = "Edit";
			RemoveToolTipText = "Remove";
			this.Width = 255;
			toolTip = new ToolTipAdvanced();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool UseRemoveButton { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool UseEditButton { get; set; }

    [DefaultValue("Edit")]
    public string EditToolTipText { get; set; }

    [DefaultValue("Remove")]
    public string RemoveToolTipText { get; set; }

    /// <summary>
    /// The getter always returns the theme colour, whatever was assigned. The setter only reaches
    /// the base property.
    /// </summary>
    public override Color ForeColor
    {
      get { return Fusion.VisualStyles.ColorTheme.ForeColor; }

      set { base.ForeColor = value; }
    }

    public override Rectangle Bounds
    {
      get
      {
        // Example: a base width of 200 and a 20-pixel button give 220. An owner 210 wide is grown
        // to 220 and each of its separators set to 220. An owner 250 wide makes the item 250 wide.
        // This getter therefore resizes the owner as a side effect.
        Rectangle res = base.Bounds;
        Size newSize = res.Size;
        Size buttonSize = GetButtonSize();
        newSize.Width += buttonSize.Width;
        if (Owner != null)
        {
          newSize.Width = Math.Max(newSize.Width, Owner.Width);
          if (Owner.Width != newSize.Width)
          {
            Owner.Width = newSize.Width;
            foreach (ToolStripItem item in Owner.Items)
            {
              if (item is ToolStripSeparator)
                item.Width = newSize.Width;
            }
          }
        }
        res.Size = newSize;

        return res;
      }
    }

		private Size GetButtonSize()
		{
			return TextRenderer.MeasureText(editButtonText, buttonsFont);
		}

		private void OnRemoveButtonClick()
		{
			RemoveClick?.Invoke(this, EventArgs.Empty);
		}

		private void OnEditButtonClick()
		{
			EditClick?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnClick(EventArgs e)
		{
			// The pointer is converted to owner client coordinates to match the stored rectangles.
			// A hit on either button raises that button's event instead of the normal click.
			Point mousePosition = Owner.PointToClient(Control.MousePosition);
      if (RemoveButtonRectangle.Contains(mousePosition))
        OnRemoveButtonClick();
      else if (EditButtonRectangle.Contains(mousePosition))
        OnEditButtonClick();
      else
				base.OnClick(e);
			// Re-enables the item, which Owner_MouseClick disables while a button event is
			// pending.
			this.Enabled = true;
		}

		protected override void OnOwnerChanged(EventArgs e)
		{
			base.OnOwnerChanged(e);
			// Unhooks the previous owner before hooking the new one, so clicks from a strip the
			// item has left are no longer handled.
			if (_owner != null)
				_owner.MouseClick -= Owner_MouseClick;
			if (Owner != null)
			{
				Owner.MouseClick += Owner_MouseClick;
				_owner = Owner;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Point mousePosition = Owner.PointToClient(Control.MousePosition);
			if (RemoveButtonRectangle.Contains(mousePosition))
			{
				// An empty text suppresses the tip for that button. Comparing with the current tip
				// text shows it once on entering the button rather than on every move.
				if (string.IsNullOrEmpty(RemoveToolTipText))
					return;
				if (toolTip.GetToolTip(this) == RemoveToolTipText)
					return;
				toolTip.SetToolTip(this, RemoveToolTipText);
				toolTip.Active = true;
				// The tip appears 3 pixels below the button's left edge, in the parent strip.
				Point point = new Point(RemoveButtonRectangle.Left, RemoveButtonRectangle.Bottom + 3);
				toolTip.Show(RemoveToolTipText, GetCurrentParent(), point, toolTip.AutoPopDelay);
			}
			else if (EditButtonRectangle.Contains(mousePosition))
			{
				if (string.IsNullOrEmpty(EditToolTipText))
					return;
				if (toolTip.GetToolTip(this) == EditToolTipText)
					return;
				toolTip.SetToolTip(this, EditToolTipText);
				toolTip.Active = true;
				Point point = new Point(EditButtonRectangle.Left, EditButtonRectangle.Bottom + 3);
				toolTip.Show(EditToolTipText, GetCurrentParent(), point, toolTip.AutoPopDelay);
			}
			else
			{
				toolTip.Active = false;
				toolTip.Hide();
			}
		}

		internal void DrawButtons(Graphics gfs, ToolStrip owner)
		{
			Size buttonSize = GetButtonSize();
			// Each button is drawn a third narrower than the measured glyph, so a measured width
			// of 18 becomes 12.
			buttonSize -= new Size(buttonSize.Width / 3, 0);
			int ownerWidth = owner == null ? Width : owner.Width;
			int buttonsOffset = ownerWidth - buttonSize.Width;
			// Example with owner width 255 and button width 12: buttonsOffset is 243, the remove
			// button is drawn at x 237 and the edit button at 243 − 24 = 219. Without the remove
			// button, the edit button takes x 237.
			Point drawLocation = new Point(buttonsOffset - 6, (Height - buttonSize.Height) / 2);

			Color color;
			if (Enabled)
				color = ForeColor;
			else
				color = ColorTheme.GetDisabledColor(ForeColor, BackColor);
			using (Brush brush = new SolidBrush(color))
			{
				using (StringFormat sf = new StringFormat())
				{
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;
					sf.FormatFlags = StringFormatFlags.FitBlackBox;
          if (UseRemoveButton)
					{
						Rectangle rec = new Rectangle(drawLocation, buttonSize);
						gfs.DrawString(removeButtonText, buttonsFont, brush, rec, sf);
						drawLocation.X = buttonsOffset - buttonSize.Width * 2;
						// Y is replaced by the item's Bounds.Y because drawing is item-relative
						// while hit tests use owner client points.
						rec.Y = Bounds.Location.Y;
						RemoveButtonRectangle = rec;
					}
					if (UseEditButton)
					{
						Rectangle rec = new Rectangle(drawLocation, buttonSize);
						gfs.DrawString(editButtonText, buttonsFont, brush, rec, sf);
            rec.Inflate(1, 1);
            rec.Y = Bounds.Location.Y;
						EditButtonRectangle = rec;
          }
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
			Point mousePosition = Owner.PointToClient(Control.MousePosition);
			// A 20 ms timer makes the button event run from a later tick rather than inside the
			// owner's MouseClick.
			if (clickTimer == null)
			{
				clickTimer = new Timer { Interval = 20 };
				clickTimer.Tick += clickTimer_Tick;
			}

			if (RemoveButtonRectangle.Contains(mousePosition))
			{
				// Tag snapshots the event's handlers at click time, and the item stays disabled
				// until the tick runs them.
				clickTimer.Tag = RemoveClick;
				clickTimer.Start();
				Enabled = false;
			}
			else if (EditButtonRectangle.Contains(mousePosition))
			{
				clickTimer.Tag = EditClick;
				clickTimer.Start();
				Enabled = false;
			}
			else
			{
				// A click elsewhere cancels any pending button event and re-enables the item.
				clickTimer.Tag = null;
				clickTimer.Stop();
				Enabled = true;
			}
		}

		private void clickTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes a pending click fire once.
			clickTimer.Stop();
			if (clickTimer.Tag is EventHandler eventHandler)
			{
				eventHandler(this, EventArgs.Empty);
			}
			clickTimer.Tag = null;
			Enabled = true;
		}
	}
}
