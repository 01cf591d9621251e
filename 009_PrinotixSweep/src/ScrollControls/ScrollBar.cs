/*
 * Draws a custom scroll bar that sits over a ScrollParent control. UpdateOffset sizes and places
 * it inside the parent's border and stores the client area in ScrollRectangle. UpdateScrollBar
 * lays out the two arrow rectangles from the system scroll bar thickness, and OnPaint draws
 * background, thumb and arrows from that layout. The thumb is positioned from outside through
 * SetThumbRectangle. Three state fields hold the normal, hot, active or disabled looks, and
 * WndProc, ResetScrollStatus and OnEnabledChanged keep them current.
 */
namespace Prinotix.Sweep.ScrollControls
{
    #region

    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
	using Prinotix.Sweep.VisualStyles;
	using Prinotix.Sweep.WinApi;

	#endregion


    /// <summary>
    /// ScrollBar
    /// </summary>
	public sealed class ScrollBar : Control
	{
		#region Fields

		private const int SCROLL_OFFSET_COLOR = -10;

		/// <summary>
		/// True between BeginUpdate and EndUpdate; while it is set, UpdateScrollBar returns without
		/// changing the layout.
		/// </summary>
		private bool inUpdate = false;

		private ScrollOrientation orientation;
		/// <summary>
		/// Client-coordinate bounds set by SetThumbRectangle, painted by OnPaint and hit-tested by
		/// ResetScrollStatus.
		/// </summary>
		private Rectangle thumbRectangle;
		private Rectangle topArrowRectangle;
		private Rectangle bottomArrowRectangle;

		private ScrollBarState thumbState = ScrollBarState.Normal;
		private ScrollBarArrowButtonState topButtonState;
		private ScrollBarArrowButtonState bottomButtonState = ScrollBarArrowButtonState.DownNormal;
		/// <summary>
		/// Start values only; each UpdateScrollBar pass derives both from the system scroll bar
		/// thickness.
		/// </summary>
		private int arrowWidth = 15;
		private int arrowHeight = 17;

		#endregion

		#region Constructors

		public ScrollBar()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle( ControlStyles.Selectable, false );
			
			this.Width = 19;
			this.Height = 200;

			this.Orientation = ScrollOrientation.VerticalScroll;
			this.thumbRectangle = this.ClientRectangle;
			this.thumbRectangle.Inflate( -2, -2 );
			
			this.TabStop = false;

			// ScrollParent is still null here, so this call returns at once; a later call lays out
			// the arrows.
			this.UpdateScrollBar();
		}

		#endregion

		#region Properties
		
		/// <summary>
		/// Raises the ScaleControl event.
		/// </summary>
		/// <param name="factor">Factor.</param>
		/// <param name="specified">Specified.</param>
		protected override void ScaleControl( SizeF factor, BoundsSpecified specified )
		{
			base.ScaleControl( factor, specified );
			this.ScaleScrollBar( factor );
		}

		/// <summary>
		/// Ignores the factor: the cross-axis size is reset to the system scroll bar thickness
		/// before the arrows are laid out again.
		/// </summary>
		private void ScaleScrollBar( SizeF factor )
		{
			if ( this.Orientation == ScrollOrientation.VerticalScroll )
			{
				this.Width = SystemInformation.VerticalScrollBarWidth;
			}
			else
			{
				this.Height = SystemInformation.HorizontalScrollBarHeight;
			}
			this.UpdateScrollBar();
		}

		/// <summary>
		/// Raises events and calls Windows procedures for the specified System.Windows.Forms.Message.
		/// </summary>
		/// <param name="m">m.</param>
		protected override void WndProc( ref Message m )
		{
			if ( !this.Enabled )
			{
				base.WndProc( ref m );
				return;
			}

			// Answering -1 (HTTRANSPARENT) passes mouse input to the window beneath, and each such
			// test recomputes and repaints the hover states; with the right button held the
			// message gets default handling.
			if ( m.Msg == User32.WM_NCHITTEST && MouseButtons != MouseButtons.Right )
			{
				m.Result = ( IntPtr )( -1 );
				this.ResetScrollStatus();
				return;
			}

			base.WndProc( ref m );
		}

        /// <summary>
        /// Gets/Sets Color BackColor
        /// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[DefaultValue( typeof( Color ), "0xFF0000" )]
		public override Color BackColor => this.ScrollParent != null ? ScrollParent.BackColor : Color.Empty;

        /// <summary>
        /// Gets/sets scroll parent
        /// </summary>
		public Control ScrollParent { get; set; }


		/// <summary>
		/// Hides Control.Enabled: it is true only when this bar and any ScrollParent are both
		/// enabled, though code holding a Control reference reads base.Enabled. The setter repaints
		/// only on an actual change.
		/// </summary>
		public new bool Enabled
		{
			get
			{
				return this.ScrollParent == null
					? base.Enabled
					: this.ScrollParent.Enabled && base.Enabled;
			}
			set
			{
				if ( base.Enabled == value )
				{
					return;
				}
				base.Enabled = value;
				this.Refresh();
			}
		}

		/// <summary>
		/// Gets or sets the orientation.
		/// </summary>
		[Category( "Layout" )]
		[Description( "Gets or sets the orientation." )]
		[DefaultValue( ScrollOrientation.VerticalScroll )]
		public ScrollOrientation Orientation
		{
			get
			{
				return this.orientation;
			}
			set
			{
				this.orientation = value;
				if ( this.orientation == ScrollOrientation.VerticalScroll )
				{
					this.Width = SystemInformation.VerticalScrollBarWidth;
					Anchor = AnchorStyles.Top | AnchorStyles.Bottom
						| AnchorStyles.Right;
				}
				else if ( this.orientation == ScrollOrientation.HorizontalScroll )
				{
					this.Height = SystemInformation.HorizontalScrollBarHeight;
					Anchor = AnchorStyles.Bottom | AnchorStyles.Left
						| AnchorStyles.Right;
				}

				if ( this.DesignMode )
				{
					this.Size = new Size( this.Height, this.Width );
				}

				this.UpdateScrollBar();
			}
		}

		#region Internal 

		/// <summary>
		/// Equals the client area after UpdateOffset; the arrow layout and the painted track are
		/// measured from it.
		/// </summary>
		internal Rectangle ScrollRectangle { get; set; }

		#endregion

		#endregion

		#region Methods

		#region Public

		/// <summary>
		/// Sets the thumb rectangle.
		/// </summary>
		/// <param name="rect">The rect.</param>
		public void SetThumbRectangle( Rectangle rect )
		{
			// A thumb under 1 pixel or larger than the bar is ignored, and the previous thumb
			// stays.
			if ( rect.Width < 1 || rect.Height < 1
				|| rect.Width > this.Width || rect.Height > this.Height )
			{
				return;
			}

			this.UpdateScrollBar();

			// rect arrives in screen coordinates; for a vertical bar Inflate(-2, 0) then trims 2
			// pixels per side and centres it across, so a 17 wide rect in a 17 wide
			// ScrollRectangle becomes 13 wide at X 2.
			Point p = this.PointToClient( rect.Location );
			this.thumbRectangle = rect;
			if ( this.Orientation == ScrollOrientation.VerticalScroll )
			{
				this.thumbRectangle.Inflate( -2, 0 );
				p.X = ( this.ScrollRectangle.Width - this.thumbRectangle.Width )
					/ 2;
			}
			else
			{
				this.thumbRectangle.Inflate( 0, -2 );	
				p.Y = ( this.ScrollRectangle.Height - this.thumbRectangle.Height )
					/ 2;
			}
			this.thumbRectangle.Location = p;

			// While a mouse button is held the current states are kept; otherwise they are
			// recomputed without a repaint, since Invalidate follows.
			if ( MouseButtons == MouseButtons.None )
			{
				this.ResetScrollStatus( false );
			}

			this.Invalidate();
		}

		/// <summary>
		/// Turns off redrawing with WM_SETREDRAW and suspends UpdateScrollBar; each call needs a
		/// matching EndUpdate. Reading Handle creates the window handle if none exists yet.
		/// </summary>
		public void BeginUpdate()
		{
			User32.SendMessage( this.Handle, User32.WM_SETREDRAW, false, 0 );
			this.inUpdate = true;
		}

		public void EndUpdate()
		{
			User32.SendMessage( this.Handle, User32.WM_SETREDRAW, true, 0 );
			this.inUpdate = false;
			this.UpdateScrollBar();
			this.Refresh();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.None;

			// tr is the track between the arrows, inset 1 pixel: a vertical bar 200 high with
			// arrowHeight 17 gets a track starting 18 down and 164 high.
			var tr = this.ScrollRectangle;
			Color backColor = ColorTheme.GetOffsetColor( BackColor, SCROLL_OFFSET_COLOR );
			if ( this.orientation == ScrollOrientation.VerticalScroll )
			{
				tr.X++;
				tr.Y += this.arrowHeight + 1;
				tr.Width -= 2;
				tr.Height -= this.arrowHeight*2 + 2;
			}
			else
			{
				tr.X += this.arrowWidth + 1;
				tr.Y++;
				tr.Width -= this.arrowWidth*2 + 2;
				tr.Height -= 2;
			}
			ScrollBarRenderer.DrawBackground( e.Graphics,
				this.ClientRectangle, backColor );
			// The background is drawn regardless; if the track has no room, thumb and arrows are
			// skipped.
			if ( tr.Width < 1 || tr.Height < 1 )
			{
				return;
			}
			if ( this.thumbState != ScrollBarState.Disabled )
			{
				ScrollBarRenderer.DrawThumb( e.Graphics, this.thumbRectangle,
					this.thumbState, this.orientation, backColor );
			}
			ScrollBarRenderer.DrawArrowButton(
				e.Graphics, this.topArrowRectangle,
				this.topButtonState, true, this.orientation, backColor );
			ScrollBarRenderer.DrawArrowButton(
				e.Graphics, this.bottomArrowRectangle,
				this.bottomButtonState, false, this.orientation, backColor );
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged( e );
			if ( this.Enabled )
			{
				this.thumbState = ScrollBarState.Normal;
				this.topButtonState = ScrollBarArrowButtonState.UpNormal;
				this.bottomButtonState = ScrollBarArrowButtonState.DownNormal;
			}
			else
			{
				this.thumbState = ScrollBarState.Disabled;
				this.topButtonState = ScrollBarArrowButtonState.UpDisabled;
				this.bottomButtonState = ScrollBarArrowButtonState.DownDisabled;
			}

			this.Refresh();
		}

		internal void UpdateScrollBar()
		{
			// Without a live ScrollParent that has a handle, or during BeginUpdate, nothing is
			// laid out.
			if ( this.inUpdate || this.ScrollParent == null
				|| this.ScrollParent.IsDisposed
				|| !this.ScrollParent.IsHandleCreated )
			{
				return;
			}
			var redraw = false;
			if ( this.orientation == ScrollOrientation.VerticalScroll )
			{
				var ss = SystemInformation.VerticalScrollBarWidth;
				Rectangle scrollRect = this.ScrollRectangle;
				// Vertical arrows are as high as the system thickness and 2 pixels narrower: a
				// thickness of 17 gives 15 by 17, with the top arrow at the track's top edge and
				// the bottom one ending at its bottom edge.
				this.arrowHeight = this.arrowWidth = ss;
				this.arrowWidth = ss - 2;
				int x1 = scrollRect.X + 1, y1 = scrollRect.Y;
				// A rectangle is rebuilt, and a repaint requested, only when its location moved.
				if ( this.topArrowRectangle.X != x1 ||
					 this.topArrowRectangle.Y != y1 )
				{
					this.topArrowRectangle =
						new Rectangle( x1, y1, this.arrowWidth, this.arrowHeight );
					redraw = true;
				}
				x1 = scrollRect.X + 1;
				y1 = scrollRect.Bottom - this.arrowHeight;
				if ( this.bottomArrowRectangle.X != x1 ||
					 this.bottomArrowRectangle.Y != y1 )
				{
					this.bottomArrowRectangle =
						new Rectangle( x1, y1, this.arrowWidth, this.arrowHeight );
					redraw = true;
				}
			}
			else
			{
				Rectangle scrollRect = this.ScrollRectangle;
				var hs = SystemInformation.HorizontalScrollBarHeight;
				// Horizontal arrows swap the sizes and sit 1 pixel down from the top, and the
				// right one ends 1 pixel before the track's right edge.
				this.arrowHeight = hs - 2;
				this.arrowWidth = hs;
				int x1, y1 = scrollRect.Y + 1;
				x1 = scrollRect.X + 1;
				if ( this.topArrowRectangle.X != x1 ||
					 this.topArrowRectangle.Y != y1 )
				{
					this.topArrowRectangle =
						new Rectangle( x1, y1, this.arrowWidth, this.arrowHeight );
					redraw = true;
				}
				x1 = scrollRect.Right - this.arrowWidth - 1;
				y1 = scrollRect.Y + 1;
				if ( this.bottomArrowRectangle.X != x1 ||
					 this.bottomArrowRectangle.Y != y1 )
				{
					this.bottomArrowRectangle =
						new Rectangle( x1, y1, this.arrowWidth, this.arrowHeight );
					redraw = true;
				}
			}
			if ( !redraw )
			{
				return;
			}
			this.Refresh();
			if ( this.Focused )
			{
				this.ScrollParent.Select();
			}
		}

		private void ResetScrollStatus(bool refresh = true)
		{
			// A disabled bar gets the disabled looks and no repaint, whatever refresh says.
			if ( !this.Enabled )
			{
				this.thumbState = ScrollBarState.Disabled;
				this.topButtonState = ScrollBarArrowButtonState.UpDisabled;
				this.bottomButtonState = ScrollBarArrowButtonState.DownDisabled;
				return;
			}

			// An arrow under the cursor turns Active and the other turns Normal; a thumb under it
			// turns Hot.
			Point cp = this.PointToClient( Cursor.Position );
			if ( this.bottomArrowRectangle.Contains( cp ) )
			{
				this.bottomButtonState = ScrollBarArrowButtonState.DownActive;
				this.topButtonState = ScrollBarArrowButtonState.UpNormal;
			}
			else if ( this.topArrowRectangle.Contains( cp ) )
			{
				this.bottomButtonState = ScrollBarArrowButtonState.DownNormal;
				this.topButtonState = ScrollBarArrowButtonState.UpActive;
			}
			else
			{
				this.bottomButtonState = ScrollBarArrowButtonState.DownNormal;
				this.topButtonState = ScrollBarArrowButtonState.UpNormal;
			}
			if ( this.thumbRectangle.Contains( cp ) )
			{
				this.thumbState = ScrollBarState.Hot;
			}
			else
			{
				this.thumbState = ScrollBarState.Normal;
			}

			if ( refresh )
			{
				this.Refresh();
			}
		}

		internal void UpdateOffset(BorderStyle borderStyle, Rectangle parentBounds)
		{
			// Empty or negative bounds leave the bar unchanged. ScrollParent must be set, since
			// its location is read.
			if ( parentBounds.IsEmpty || parentBounds.Width < 0
				|| parentBounds.Height < 0 )
			{
				return;
			}
			var offs = 0;
			var prev_offs = 0;
			switch ( borderStyle )
			{
				case BorderStyle.FixedSingle:
					offs = SystemInformation.BorderSize.Width;
					break;
				case BorderStyle.Fixed3D:
					offs = SystemInformation.Border3DSize.Width;
					break;
			}

			var parentLocation = ScrollParent.Location;
			if ( orientation == ScrollOrientation.VerticalScroll )
			{
				// Example: bounds 300 by 200 at the origin, Fixed3D with offs 2, bar width 17 and
				// ScrollParent at (10, 20) give height 196 and location (291, 22), just inside the
				// right border.
				var ht = parentBounds.Height - ( offs * 2 );
				Height = ht - prev_offs;
				var left = ( parentBounds.Right - offs - Width ) + parentLocation.X;
				var top = ( parentBounds.Top + offs + prev_offs ) + parentLocation.Y;
				this.Location = new Point( left, top );
				this.ScrollRectangle = this.ClientRectangle;
			}
			else
			{
				var wd = parentBounds.Width - ( offs * 2 );
				Width = wd - offs;
				var left = ( parentBounds.Left + offs + prev_offs ) + parentLocation.X;
				var top = ( parentBounds.Bottom - offs - Height ) + parentLocation.Y;
				Location = new Point( left, top );
				ScrollRectangle = ClientRectangle;
			}
		}

		#endregion

		#endregion
	}
}
