using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
	/// <summary>
	/// Represents a owner drawn Windows group box with default windows paint when called the designer.
	/// </summary>
	public sealed class GroupBox : System.Windows.Forms.GroupBox
	{
		private Color _borderColor;

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupBox"/> class.
		/// </summary>
		public GroupBox()
		{
			// DesignMode is always false inside a constructor, so this check never leaves the
			// styles unset.
			if (DesignMode)
				return;

			// UserPaint replaces the system paint, so OnPaint below draws both the border and the
			// caption.
			SetStyle(
				 ControlStyles.UserPaint |
				 ControlStyles.AllPaintingInWmPaint |
				 ControlStyles.OptimizedDoubleBuffer, true);
		}

		/// <summary>
		/// Gets or sets the border color of the <see cref="GroupBox"/>.
		/// </summary>
		/// <remarks>
		/// Sets the border color of the <see cref="GroupBox"/> to a custom border color if it
		/// has any value, otherwise it is calculated based on the background color,
		/// so <see cref="GroupBox"/> can be painted with transparent background.
		/// </remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color BorderColor
		{
			get
			{
				return this._borderColor;
			}

			set
			{
				if (object.Equals(this._borderColor, value))
					return;

				this._borderColor = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Raises the <see cref="Control.Paint"/> event.
		/// </summary>
		/// <param name="e">
		/// A <see cref="PaintEventArgs"/> that contains the event data.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// The <paramref name="e"/> is a <see langword="null"/>.
		/// </exception>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (DesignMode)
			{
				base.OnPaint(e);
				return;
			}

			// "H" stands in for an empty caption, so the border keeps the same top offset with or
			// without text.
			string text = string.IsNullOrEmpty(Text) ? "H" : Text;

			var textSize = e.Graphics.MeasureString(text, Font);

			var panelRect = ClientRectangle;
			var textRect = panelRect;

			// The border starts half a text height down, so the caption sits centered on the top
			// line.
			panelRect.Y += (int)textSize.Height / 2;
			panelRect.Height -= (int)textSize.Height / 2;

			Color borderColor;

			// An unset (Empty) border color is derived from the background color, which also suits
			// a transparent background.
			if (BorderColor == Color.Empty)
				borderColor = ColorTheme.GetBorderColor(BackColor);
			else
				borderColor = BorderColor;

			if (!Enabled)
				borderColor = ColorTheme.GetDisabledColor(borderColor, BackColor);

			// With a transparent background nothing is cleared, so the parent shows through.
			if (BackColor != Color.Transparent)
				e.Graphics.Clear(BackColor);

			ControlPaint.DrawBorder(e.Graphics, panelRect, borderColor, ButtonBorderStyle.Solid);

			if (string.IsNullOrEmpty(Text))
				return;

			textRect.X += 4;
			// The caption box is padded by 6 px but never wider than the control.
			textRect.Width = System.Math.Min((int)textSize.Width + 6, ClientRectangle.Width);
			textRect.Height = (int)textSize.Height;

			var foreColor = ForeColor;

			if (!Enabled)
				foreColor = ColorTheme.GetDisabledColor(base.ForeColor, BackColor);

			// The caption backdrop covers the border line under the text, except on a transparent
			// background.
			if (BackColor != Color.Transparent)
				using (SolidBrush backBrush = new SolidBrush(BackColor))
				{
					e.Graphics.FillRectangle(backBrush, textRect);
				}

			using (StringFormat stringFormat = new StringFormat())
			{
				// A mnemonic '&' in the text is not shown as an underline.
				stringFormat.HotkeyPrefix = HotkeyPrefix.Hide;

				using (SolidBrush fontBrush = new SolidBrush(foreColor))
				{
					e.Graphics.DrawString(Text, Font, fontBrush, textRect, stringFormat);
				}
			}
		}
	}
}
