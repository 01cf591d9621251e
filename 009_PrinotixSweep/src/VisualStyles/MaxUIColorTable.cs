/*
 * Supplies the toolstrip color table for the theme. Almost every color resolves to
 * ColorTheme.BackColor, so gradients collapse into flat fills, while selection and several border
 * colors use ColorTheme.HighlightBack. Each property reads ColorTheme on every access, so a
 * changed theme shows on the next paint without building a new table. Two helpers derive colors,
 * one by channel inversion and one by darkening the theme background.
 */
namespace Prinotix.Sweep.VisualStyles
{
    #region

    using System.Drawing;
    using System.Windows.Forms;

    #endregion

    /// <summary>
    /// MaxUIColorTable
    /// </summary>
	public sealed class MaxUIColorTable : ProfessionalColorTable
	{
		#region Methods

		#region Public

		/// <summary>
		/// Inverts the specified input color.
		/// </summary>
		/// <param name="inputColor">Color of the input.</param>
		/// <returns></returns>
		public static Color Invert(Color inputColor)
		{
			// ~ on a byte yields an int with the high bits set, and the byte cast keeps the low 8
			// bits, giving 255 minus the channel: R 30 becomes 225. Alpha is copied unchanged.
			var r = (byte)(~inputColor.R);
			var g = (byte)(~inputColor.G);
			var b = (byte)(~inputColor.B);
			return Color.FromArgb( inputColor.A, r, g, b );
		}

		/// <summary>
		/// Takes only alpha from inputColor and darkens ColorTheme.BackColor by 55 per channel, so
		/// a background of (60, 60, 60) gives (5, 5, 5). If any channel would fall below 2, as with
		/// a background of (50, 80, 80), the inverted input color is returned instead.
		/// </summary>
		public Color Highlight(Color inputColor)
		{
			Color darkColor = ColorTheme.BackColor;
			int r = darkColor.R - 55;
			int g = darkColor.G - 55;
			int b = darkColor.B - 55;

			if ( r < 2 || g < 2 || b < 2 )
			{
				return Invert( inputColor );
			}
			return
				Color.FromArgb( inputColor.A, r, g, b );
		}

		#endregion

		#region Properties

		/// <summary>
		/// Pressed, checked and selected button gradients all equal BackColor, so any gradient
		/// drawn from them is a flat fill.
		/// </summary>
		public override Color ButtonPressedHighlight => ColorTheme.BackColor;
		
		/// <summary>
		/// Read directly by MaxToolStripRenderer to clear the background of a selected item on a
		/// drop-down.
		/// </summary>
		public override Color ButtonSelectedHighlight => ColorTheme.HighlightBack;
		
		public override Color ButtonCheckedHighlight => ColorTheme.BackColor;
		public override Color ButtonCheckedGradientBegin => ColorTheme.BackColor;
		public override Color ButtonCheckedGradientEnd => ColorTheme.BackColor;
		public override Color ButtonCheckedGradientMiddle => ColorTheme.BackColor;
		public override Color ButtonPressedGradientBegin => ColorTheme.BackColor;
		public override Color ButtonPressedGradientEnd => ColorTheme.BackColor;
		public override Color ButtonPressedGradientMiddle => ColorTheme.BackColor;
		
		public override Color ButtonSelectedBorder => ColorTheme.BackColor;
		
		public override Color ButtonSelectedGradientBegin => ColorTheme.BackColor;
		public override Color ButtonSelectedGradientEnd => ColorTheme.BackColor;
		public override Color ButtonSelectedGradientMiddle => ColorTheme.BackColor;

		/// <summary>
		/// Transparent, so a fill in this color leaves the check area unchanged.
		/// </summary>
		public override Color CheckBackground => Color.Transparent;
		
		public override Color GripDark => ColorTheme.BackColor;
		
		/// <summary>
		/// The only entry taken from ColorTheme.ForeColor.
		/// </summary>
		public override Color GripLight => ColorTheme.ForeColor;

		public override Color ImageMarginGradientBegin => ColorTheme.BackColor;
		public override Color ImageMarginGradientEnd => ColorTheme.BackColor;
		public override Color ImageMarginGradientMiddle => ColorTheme.BackColor;
		public override Color ImageMarginRevealedGradientBegin => ColorTheme.BackColor;
		public override Color ImageMarginRevealedGradientEnd => ColorTheme.BackColor;
		public override Color ImageMarginRevealedGradientMiddle => ColorTheme.BackColor;
		public override Color MenuBorder => ColorTheme.BackColor;

		public override Color MenuItemPressedGradientBegin => ColorTheme.BackColor;
		public override Color MenuItemPressedGradientEnd => ColorTheme.BackColor;
		public override Color MenuItemPressedGradientMiddle => ColorTheme.BackColor;
		
		public override Color MenuItemSelected => ColorTheme.HighlightBack;
		
		public override Color MenuItemSelectedGradientBegin => ColorTheme.BackColor;
		public override Color MenuItemSelectedGradientEnd => ColorTheme.BackColor;
		
		public override Color MenuItemBorder => ColorTheme.BackColor;

		/// <summary>
		/// Checked and pressed button borders use the highlight color, while the selected highlight
		/// border stays on the background.
		/// </summary>
		public override Color ButtonCheckedHighlightBorder => ColorTheme.HighlightBack;
		public override Color ButtonPressedHighlightBorder => ColorTheme.HighlightBack;
		public override Color ButtonPressedBorder => ColorTheme.HighlightBack;
		public override Color ButtonSelectedHighlightBorder => ColorTheme.BackColor;
		public override Color MenuStripGradientBegin => ColorTheme.BackColor;
		public override Color MenuStripGradientEnd => ColorTheme.BackColor;
		public override Color OverflowButtonGradientBegin => ColorTheme.BackColor;
		public override Color OverflowButtonGradientEnd => ColorTheme.BackColor;
		public override Color OverflowButtonGradientMiddle => ColorTheme.BackColor;
		public override Color RaftingContainerGradientBegin => ColorTheme.BackColor;
		public override Color RaftingContainerGradientEnd => ColorTheme.BackColor;
		/// <summary>
		/// MaxToolStripRenderer draws strip borders with this color and drop-down borders with it
		/// offset by 40, so with BackColor here the plain strip border matches the background.
		/// </summary>
		public override Color ToolStripBorder => ColorTheme.BackColor;
		public override Color ToolStripGradientBegin => ColorTheme.BackColor;
		public override Color ToolStripGradientEnd => ColorTheme.BackColor;
		public override Color ToolStripGradientMiddle => ColorTheme.BackColor;
		public override Color ToolStripContentPanelGradientBegin => ColorTheme.BackColor;
		public override Color ToolStripContentPanelGradientEnd => ColorTheme.BackColor;
		public override Color ToolStripDropDownBackground => ColorTheme.BackColor;
		public override Color StatusStripGradientBegin => ColorTheme.BackColor;
		public override Color StatusStripGradientEnd => ColorTheme.BackColor;
		public override Color ToolStripPanelGradientBegin => ColorTheme.BackColor;
		public override Color ToolStripPanelGradientEnd => ColorTheme.BackColor;
		#endregion

		#endregion
	}
}
