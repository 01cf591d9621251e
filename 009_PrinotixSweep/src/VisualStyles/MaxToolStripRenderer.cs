namespace Prinotix.Sweep.VisualStyles
{
    #region

    using Prinotix.Sweep.Drawing;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    #endregion

    /// <summary>
    /// MaxToolStripRenderer
    /// </summary>
	public sealed class MaxToolStripRenderer :
		ToolStripProfessionalRenderer, IDisposable
	{
		#region Fields

		private readonly Pen lightPen;
		private readonly Pen shadowPen;
		private static Bitmap checkImage;

		private readonly MaxUIColorTable colorTable;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MaxToolStripRenderer" /> class.
		/// </summary>
		/// <param name="maxColorTable">The max color table.</param>
		public MaxToolStripRenderer(MaxUIColorTable maxColorTable)
			: base( maxColorTable )
		{
			this.shadowPen = new Pen( Color.Black, 1.0f );
			this.lightPen = new Pen( Color.FromArgb( 128, 200, 200, 200 ), 1.0f );
			this.colorTable = maxColorTable;
		}

		#endregion

		#region Properties

		#region Public

		/// <summary>
		/// Gets the color table.
		/// </summary>
		/// <value>The color table.</value>
		public MaxUIColorTable ColorTable
		{
			get
			{
				return this.colorTable;
			}
		}

		#endregion

		#endregion

		#region Methods

		#region Public

		/// <summary>
		/// Raises the <see cref="E:RenderMenuItemBackground" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripItemRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
		{
			// Only a selected item inside a drop-down gets the flat highlight fill; top-level menu
			// items keep the strip colour and only lighten under the mouse.
			if ( e.Item.Selected && e.Item.IsOnDropDown )
			{
				e.Graphics.Clear( this.ColorTable.ButtonSelectedHighlight );
			}
			else
			{
				// Stays at the origin when the item has no owner, so the hover test then just
				// checks whether the item bounds contain (0,0).
				var p = new Point();
				if ( e.Item.Owner != null )
				{
					p = e.Item.Owner.PointToClient( Control.MousePosition );
				}
				Color c;
				// The base colour is taken from the nearest container that exists, falling back to
				// the item's own colour, so top-level items blend into whatever strip hosts them.
				if ( e.ToolStrip != null )
				{
					c = e.ToolStrip.BackColor;
				}
				else if ( e.Item.Owner != null )
				{
					c = e.Item.Owner.BackColor;
				}
				else if ( e.Item.OwnerItem != null )
				{
					c = e.Item.OwnerItem.BackColor;
				}
				else
				{
					c = e.Item.BackColor;
				}
				if ( e.Item.Bounds.Contains( p ) )
				{
					c = ColorTheme.GetOffsetColor( c, 20 );
				}
				e.Graphics.Clear( c );
			}

			// Items with embedded buttons draw them after the background fill, otherwise the Clear
			// above would wipe them.
			var item = e.Item as ToolStripButtonsMenuItem;
			if ( item != null )
			{
				item.DrawButtons( e.Graphics, e.ToolStrip );
			}
		}

		/// <summary>
		/// Raises the <see cref="E:RenderToolStripBorder" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			e.Graphics.ResetClip(); // drops the last item's clip (OnRenderItemBackground)
			// Strips of type ToolStripEx skip the base border so that only the flat lines below
			// are drawn.
			if ( !( e.ToolStrip is ToolStripEx ) )
			{
				base.OnRenderToolStripBorder( e );
			}

			if ( e.ToolStrip is ToolStripDropDown )
			{
				Rectangle rect = e.AffectedBounds;
				// DrawRectangle paints one pixel past width and height, so the size is shrunk by
				// one to keep the right and bottom edges inside the bounds.
				rect.Size -= new Size( 1, 1 );
				// Drop-downs get a border 40 steps off the strip border colour, which itself
				// equals the theme back colour, so the popup edge stays visible.
				using ( var pen = new Pen( ColorTheme.GetOffsetColor( this.colorTable.ToolStripBorder, 40 ), 1 ) )
				{
					e.Graphics.DrawRectangle( pen, rect );
				}
			}
			else
			{
				using ( var pen = new Pen( this.colorTable.ToolStripBorder, 1 ) )
				{
					e.Graphics.DrawLine( pen, new Point( 0, 0 ), new Point( e.AffectedBounds.Width, 0 ) );
					e.Graphics.DrawLine( pen, new Point( 0, 0 ), new Point( 0, e.AffectedBounds.Height ) );
					e.Graphics.DrawLine( pen, new Point( 0, e.AffectedBounds.Height - 1 ),
						new Point( e.AffectedBounds.Width - 1, e.AffectedBounds.Height ) );
					e.Graphics.DrawLine( pen, new Point( e.AffectedBounds.Width - 1, e.AffectedBounds.Height ),
						new Point( e.AffectedBounds.Width - 1, 0 ) );
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="E:RenderArrow" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripArrowRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
		{
			if ( e.Item == null )
			{
				return;
			}

			// Arrow colours are offsets of the theme colours: hovered is fore colour -20, idle is
			// back colour +100, disabled is back colour +40.
			Color c = ColorTheme.BackColor;
			if ( e.Item.Enabled )
			{
				bool mouseOver = false;
				if ( e.Item.Owner != null )
				{
					Point pos = e.Item.Owner.PointToClient( Control.MousePosition );
					if ( e.Item.Bounds.Contains( pos ) )
					{
						mouseOver = true;
					}
				}

				if ( mouseOver )
				{
					e.ArrowColor = ColorTheme.GetOffsetColor( ColorTheme.ForeColor, -20 );
				}
				else
				{
					e.ArrowColor = ColorTheme.GetOffsetColor( c, 100 );
				}
			}
			else
			{
				e.ArrowColor = ColorTheme.GetOffsetColor( c, 40 );
			}

			base.OnRenderArrow( e );
		}

		/// <summary>
		/// Raises the <see cref="E:RenderItemCheck" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripItemImageRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
		{
			// The check glyph is cloned and inverted once from the first image seen and then
			// reused by every renderer instance, so later check images are ignored.
			if ( checkImage == null && e.Image != null )
			{
				checkImage = ( Bitmap )e.Image.Clone();
				ImageUtils.Invert( checkImage );
			}

			if ( e.Item != null && e.Item.Selected )
			{
				using ( var sb = new SolidBrush( ColorTheme.HighlightBack ) )
				{
					e.Graphics.FillRectangle( sb, e.Item.ContentRectangle );
				}
			}

			if ( checkImage != null )
			{
				if ( e.Item != null && !e.Item.Enabled )
				{
					// Building a disabled copy on each paint costs an image per draw; that copy is
					// disposed once drawn.
					using ( var bmp = ( Bitmap )CreateDisabledImage( checkImage ) )
						e.Graphics.DrawImage( bmp, e.ImageRectangle.Location );
				}
				else
				{
					e.Graphics.DrawImage( checkImage, e.ImageRectangle.Location );
				}

				// Button items draw their buttons here only when a check image exists; the
				// background handler draws them too.
				var item = e.Item as ToolStripButtonsMenuItem;
				if ( item != null )
				{
					item.DrawButtons( e.Graphics, e.ToolStrip );
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="E:RenderSplitButtonBackground" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripItemRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
		{
			var item = e.Item as ToolStripSplitButton;
			if ( item != null )
			{
				if ( item.BackgroundImage != null )
				{
					base.OnRenderSplitButtonBackground( e );
				}

				// Any pressed or hovered state of either half counts, but the splitter fill is
				// skipped while the whole item is pressed.
				bool hover = ( item.Pressed || item.ButtonPressed || item.Selected || item.ButtonSelected );
				Rectangle r = item.DropDownButtonBounds;
				if ( hover && !item.Pressed )
				{
					using ( Brush hoverColor = new SolidBrush( ColorTheme.GetOffsetColor( item.BackColor, 20 ) ) )
					{
						e.Graphics.FillRectangle( hoverColor, item.SplitterBounds );
					}
				}
				// The drop-down arrow is always drawn, even when the item is idle, in the control
				// text colour passed here.
				this.DrawArrow( new ToolStripArrowRenderEventArgs( e.Graphics, item, r, SystemColors.ControlText,
					ArrowDirection.Down ) );
			}
		}

		/// <summary>
		/// Raises the <see cref="E:RenderItemBackground" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripItemRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderItemBackground(ToolStripItemRenderEventArgs e)
		{
			if ( e.Item != null )
			{
				// Mono paints each item first here, unclipped, on the whole strip: clip menu and status items.
				if ( e.Item.IsOnDropDown || e.ToolStrip is StatusStrip ) e.Graphics.SetClip( new Rectangle( Point.Empty, e.Item.Size ) );
				e.Graphics.Clear( e.Item.BackColor );
				return;
			}

			base.OnRenderItemBackground( e );
		}

		/// <summary>
		/// Raises the <see cref="E:RenderDropDownButtonBackground" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripItemRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
		{
			if ( e.Item != null )
			{
				e.Graphics.Clear( e.Item.BackColor );
				return;
			}

			base.OnRenderDropDownButtonBackground( e );
		}

		/// <summary>
		/// Raises the <see cref="E:RenderButtonBackground" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripItemRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
		{
			if ( e.Item == null )
			{
				return;
			}
			var toolStripButton = e.Item as ToolStripButton;
			// The current parent is preferred to the owner, since an overflowed item is hosted by
			// the overflow drop-down rather than its owner.
			ToolStrip parent = e.Item.GetCurrentParent() ?? e.Item.Owner;
			Color bgColor = parent?.BackColor ?? e.Item.BackColor;
			// Precedence makes this (checked button) OR pressed; both show a sunken look 30 steps
			// off the parent colour.
			if ( toolStripButton != null && toolStripButton.Checked || e.Item.Pressed )
			{
				e.Graphics.Clear(
					ColorTheme.GetOffsetColor( bgColor, 30 ) );

				// The light edge runs along the bottom and right of the content area, giving an
				// inset look opposite to the raised hover frame.
				Rectangle r = e.Item.ContentRectangle;
				e.Graphics.DrawLine(
					this.lightPen,
					new Point( r.Left, r.Bottom ),
					new Point( r.Right, r.Bottom ) );
				e.Graphics.DrawLine(
					this.lightPen,
					new Point( r.Right - 1, r.Bottom ),
					new Point( r.Right - 1, 0 ) );
			}
			else if ( e.Item.Selected && !e.Item.Pressed )
			{
				if ( toolStripButton == null || !toolStripButton.Checked )
				{
					e.Graphics.Clear( bgColor );
					// Hover draws a raised frame: light pen on top and left, black shadow pen on
					// bottom and right, one pixel in from the far edges.
					e.Graphics.DrawLine( this.lightPen,
						new Point( 0, 0 ), new Point( e.Item.Width, 0 ) );
					e.Graphics.DrawLine( this.lightPen,
						new Point( 0, 0 ), new Point( 0, e.Item.Height ) );
					e.Graphics.DrawLine( this.shadowPen,
						new Point( 0, e.Item.Height - 1 ),
						new Point( e.Item.Width - 1, e.Item.Height - 1 ) );
					e.Graphics.DrawLine( this.shadowPen,
						new Point( e.Item.Width - 1, e.Item.Height - 1 ),
						new Point( e.Item.Width - 1, 0 ) );
				}
			}
			else
			{
				e.Graphics.Clear( bgColor );
			}
		}

		/// <summary>
		/// Raises the <see cref="E:RenderSeparator" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripSeparatorRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
		{
			Color c = e.Item.BackColor;
			e.Graphics.Clear( c );
			// Separator lines use the theme fore colour at alpha 100 out of 255, so they read as a
			// faint line on any back colour.
			using ( var pen = new Pen( Color.FromArgb( 100, ColorTheme.ForeColor ), 1 ) )
			{
				if ( e.Vertical )
				{
					e.Graphics.DrawLine( pen,
						new Point( e.Item.Width/2, 2 ),
						new Point( e.Item.Width/2, e.Item.Height - 2 ) );
					return;
				}
				// Horizontal separators start at x=6 and run past the right edge; the line sits 2
				// pixels down.
				e.Graphics.DrawLine( pen,
					new Point( 6, 2 ),
					new Point( e.Item.Width + 1, 2 ) );
			}
		}

		/// <summary>
		/// Raises the <see cref="E:RenderItemText" /> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Forms.ToolStripItemTextRenderEventArgs" /> instance containing the event data.</param>
		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			if ( !e.Item.Enabled )
			{
				// Disabled text colour is derived from both fore and back colour so it stays
				// readable on either theme.
				e.TextColor = ColorTheme.GetDisabledColor( e.Item.ForeColor, e.Item.BackColor );
			}
			else if ( e.Item.Selected )
			{
				e.TextColor = ColorTheme.HighlightFore;
			}
			else
			{
				e.TextColor = ColorTheme.ForeColor;
			}

			base.OnRenderItemText( e );
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Only the two pens are owned; the static check image is shared and not released here.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if ( !disposing )
			{
				return;
			}

			this.shadowPen.Dispose();
			this.lightPen.Dispose();
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose( true );
		}

		#endregion

		#endregion
	}
}
