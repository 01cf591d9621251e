using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Prinotix.Sweep.WinApi;
using Prinotix.Sweep.WinApi.Drawing;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
	/// <summary>
	/// Owner draw (custom drawing) tab control with flat style (without a 3D effect).
	/// </summary>
	[DefaultProperty("TabPages")]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	[DefaultEvent("SelectedIndexChanged")]
	public class FlatTabControl : TabControl
	{
		#region × Variables ×

		/// <summary>
		/// Help width resize tabs
		/// </summary>
		private bool _sizeChanging;

		/// <summary>
		/// Are tabs headers hidden
		/// </summary>
		private bool _headersIsHidden = false;

		/// <summary>
		/// Tab page, where mouse is
		/// </summary>
		private TabPage _hotPage;

		private const int TCM_FIRST = 0x1300;    //Tab control messages

		/// <summary>
		/// The message, sent by the operating system, where the application should adjust tab control size for form
		/// </summary>
		private const int TCM_ADJUSTRECT = 0x1328;

		private const int WM_WINDOWPOSCHANGING = 0x46;

		private const int TCM_SETITEMSIZE = (TCM_FIRST + 41);

		private const int TCM_SETPADDING = (TCM_FIRST + 43);

		private Size itemSize;

		/// <summary>
		/// We use this as an indicator to make sure that the tab control is fully loaded on the parent form.
		/// </summary>
		private bool isParentVisible = false;

		private int leftPos = -1;
		private int topPos = -1;

		#endregion Variables

		/// <summary>
		/// Initializes a new instance of the <see cref="FlatTabControl"></see> class
		/// </summary>
		public FlatTabControl()
		{
			// Fixed size mode is what lets TCM_SETITEMSIZE control header width, so every tab gets
			// the same even width.
			SizeMode = TabSizeMode.Fixed;
			Multiline = false;

			Cursor = Cursors.Hand;
			DrawMode = TabDrawMode.OwnerDrawFixed;

			// UserPaint with double buffering means the control paints everything itself in
			// OnPaintBackground; OnDrawItem is left empty on purpose.
			SetStyle(
				 ControlStyles.UserPaint |
				 ControlStyles.AllPaintingInWmPaint |
				 ControlStyles.OptimizedDoubleBuffer, true);

			TabDefaultColor = new TabColor(
				ColorTheme.GetOffsetColor(SystemColors.Control, 20),
				ColorTheme.GetOffsetColor(SystemColors.ControlText, 20));

			TabActiveColor = new TabColor(
				SystemColors.Highlight,
				SystemColors.HighlightText);

			TabHotColor = new TabColor(
				SystemColors.Control,
				SystemColors.ControlText);

			BorderColor = SystemColors.ControlDark;

			// Measure the header height

			float tahomaFontPix = GetScaleFontPixels(12);

			HeaderFont = new Font("Tahoma", tahomaFontPix, FontStyle.Bold, GraphicsUnit.Pixel);

			int fontHeight = HeaderFont.Height;

			// The header is one and a half font heights tall, e.g. a 14 px font height gives a 21
			// px header.
			ItemSize = new Size(ItemSize.Width, fontHeight + (fontHeight / 2));

			// The cached itemSize is compared against new sizes in OnResize and WndProc so that
			// TCM_SETITEMSIZE is sent only when the width changes.
			itemSize = ItemSize;
		}

		/// <summary>
		/// Scales the font pixels.
		/// </summary>
		/// <param name="fontPixels">The font pixels.</param>
		/// <returns></returns>
		private float GetScaleFontPixels(float fontPixels)
		{
			using (var g = CreateGraphics())
			{
				// Only DPI above 96 scales the font, so a 12 px font becomes 18 px at 144 DPI. DPI
				// below 96 leaves it unscaled.
				if (g.DpiX > 96)      //Check if DPI is differnt than 96
				{
					var scaleFactor = g.DpiY / 96;
					fontPixels *= scaleFactor;
				}
			}

			return fontPixels;
		}

		/// <summary>
		/// Gets or sets a font of tabs headers
		/// </summary>
		private Font HeaderFont
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a color of borders between tabs
		/// </summary>
		public Color BorderColor
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the drawing mode for the tab control
		/// </summary>
		[DefaultValue(TabDrawMode.OwnerDrawFixed)]
		public new TabDrawMode DrawMode
		{
			get
			{
				return base.DrawMode;
			}
			set
			{
				base.DrawMode = value;
			}
		}

		/// <summary>
		/// Gets or sets a color of tab which is not selected
		/// </summary>
		public TabColor TabDefaultColor
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a color of tab, which currently is selected
		/// </summary>
		public TabColor TabActiveColor
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a color of tab, where the mouse pointer is
		/// </summary>
		public TabColor TabHotColor
		{
			get;
			set;
		}

		/// <summary>
		/// Hide the tab headers which are normally displayed above tab pages.
		/// </summary>
		public void HideHeaders()
		{
			// A second call returns here and does nothing, because the headers stay hidden once
			// hidden.
			if (_headersIsHidden)
				return;

			if (Alignment != TabAlignment.Top)
				Alignment = TabAlignment.Top;

			_headersIsHidden = true;
			DrawMode = TabDrawMode.Normal;
			Appearance = TabAppearance.FlatButtons;
			Multiline = false;
			// A 1 px header height with flat buttons and the Normal draw mode leaves almost no
			// header strip on screen.
			ItemSize = new Size(0, 1);
			SizeMode = TabSizeMode.Fixed;
		}

		/// <summary>
		/// Gets the size of the tabs headers
		/// </summary>
		/// <param name="offset">Offset from the width</param>
		/// <returns>Size of headers</returns>
		private SizeF GetHeaderSize(int offset = 0)
		{
			SizeF result = new SizeF();

			float width = 0;

			if (this._headersIsHidden)
				return result;

			switch (this.Alignment)
			{
				case TabAlignment.Top:
				case TabAlignment.Bottom:
					// Width is split evenly between the tabs less the offset, e.g. 300 px over 3
					// tabs with offset 2 gives 98 px. With no tabs the division yields infinity or
					// NaN.
					width = (float)this.ClientSize.Width / (float)this.TabPages.Count - offset;
					break;

				case TabAlignment.Left:
				case TabAlignment.Right:
					width = (float)this.Height / (float)this.TabPages.Count - offset;
					break;
			}

			// A zero or negative width gives an empty size, and callers check for that and skip
			// drawing and hit testing.
			if (width > 0)
				result = new SizeF(width, this.itemSize.Height);

			return result;
		}

		/// <summary>
		/// Gets the bounds of the tab header
		/// </summary>
		/// <param name="tabIndex">Index of the tab</param>
		private RectangleF GetHeaderBounds(int tabIndex, SizeF headerSize)
		{
			if (_headersIsHidden)
				return RectangleF.Empty;

			if (headerSize.Width < 1)
				return RectangleF.Empty;

			RectangleF result = RectangleF.Empty;

			switch (Alignment)
			{
				case TabAlignment.Top:
					result = new RectangleF(tabIndex * headerSize.Width, 0, headerSize.Width, headerSize.Height);
					break;

				case TabAlignment.Bottom:
					result = new RectangleF(tabIndex * headerSize.Width, this.ClientSize.Height - headerSize.Height, headerSize.Width, headerSize.Height);
					break;

				case TabAlignment.Left:
					// For side tabs the header width runs along Y and the header height becomes
					// the strip thickness on X.
					result = new RectangleF(0, tabIndex * headerSize.Width, headerSize.Height, headerSize.Width);
					break;

				case TabAlignment.Right:
					result = new RectangleF(this.ClientSize.Width - headerSize.Height, tabIndex * headerSize.Width, headerSize.Height, headerSize.Width);
					break;
			}

			return result;
		}

		/// <summary>
		/// Raises the VisibleChanged event.
		/// </summary>
		/// <param name="e">A EventArgs that contains the event data.</param>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			if (this.Visible)
				this.OnResize(System.EventArgs.Empty);
		}

		/// <summary>
		/// Raises the System.Windows.Forms.Control.Resize event.
		/// </summary>
		/// <param name="e">An System.EventArgs that contains the event data.</param>
		protected override void OnResize(EventArgs e)
		{
			// This returns before base.OnResize, so a control with no tabs never raises Resize.
			if (this.TabPages.Count < 1)
				return;

			// Setting ItemSize (TCM_SETITEMSIZE) can resize the control again, and this flag stops
			// that from starting a second pass.
			if (this._sizeChanging)
				return;

			base.OnResize(e);

			this._sizeChanging = true;

			// The offset of 2 keeps the total header width just under the client width, so
			// single-line tabs fit in one row.
			SizeF size = this.GetHeaderSize(2);

			if (size.Width > 0)
			{
				var headerSize = new Size((int)size.Width, (int)size.Height);

				if (headerSize.Width != this.itemSize.Width || headerSize.Height != this.itemSize.Height)
				{
					// Only the width is pushed. The height set in the constructor is kept.
					this.itemSize.Width = headerSize.Width;

					this.ItemSize = this.itemSize;
				}
			}

			this._sizeChanging = false;
		}

		/// <summary>
		/// Paints the backgound of control
		/// </summary>
		/// <param name="e">The parameters for paint event</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			e.Graphics.Clear(TabDefaultColor.BackColor);

			SizeF headerSize = this.GetHeaderSize();

			if (headerSize.Width < 1)
				return;

			int tabIndex = 0;

			foreach (TabPage tabPage in this.TabPages)
			{
				// Each header is first drawn horizontally at a running X offset, then placed or
				// rotated per alignment below.
				RectangleF tabBounds = new RectangleF(
					tabIndex * headerSize.Width,
					0,
					headerSize.Width,
					headerSize.Height);

				using (Image bmp = this.GetTabHeadersImage(tabPage, tabBounds))
				{
					// A missing image ends the whole background paint, not just this tab.
					if (bmp == null)
						return;

					Rectangle rect;

					switch (this.Alignment)
					{
						case TabAlignment.Top:
							rect = new Rectangle((int)tabBounds.X, 0, bmp.Width, bmp.Height);
							// Top alignment draws here and again at the shared DrawImage after the
							// switch, so each top header is drawn twice.
							e.Graphics.DrawImage(bmp, rect);
							break;

						case TabAlignment.Bottom:
							rect = new Rectangle((int)tabBounds.X, (int)(this.ClientSize.Height - headerSize.Height), bmp.Width, bmp.Height);
							break;

						case TabAlignment.Left:
							rect = new Rectangle(0, (int)tabBounds.X, bmp.Height, bmp.Width);
							// Side headers swap width and height and are rotated to run down the
							// side.
							bmp.RotateFlip(RotateFlipType.Rotate90FlipX);
							break;

						case TabAlignment.Right:
							rect = new Rectangle((int)(this.ClientSize.Width - headerSize.Height), (int)tabBounds.X, bmp.Height, bmp.Width);
							bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
							break;

						default:
							return;
					}

					e.Graphics.DrawImage(bmp, rect);
				}

				tabIndex++;
			}
		}

		/// <summary>
		/// Paints the FlatTabControl by user
		/// </summary>
		/// <param name="e">The parameters for paint event</param>
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
		}

		/// <summary>
		/// Get the tab header as an Image object
		/// </summary>
		/// <param name="tabPage">The TabPage</param>
		/// <param name="tabRect">The TabPage reactangle</param>
		/// <returns>The tab Image object</returns>
		private Image GetTabHeadersImage(TabPage tabPage, RectangleF tabRect)
		{
			if (tabRect.Width < 1 || this._headersIsHidden)
				return null;

			Bitmap tabHeadersImage = new Bitmap((int)tabRect.Width, (int)tabRect.Height);

			// The resolution is set to 72 DPI to fix the bitmap's DPI. HeaderFont is sized in
			// pixels.
			tabHeadersImage.SetResolution(72, 72);

			int tabIndex = this.TabPages.IndexOf(tabPage);

			using (Graphics g = Graphics.FromImage(tabHeadersImage))
			{
				RectangleF rect = new RectangleF(0, 0, tabRect.Width, tabRect.Height);

				TabColor headerColor;

				// The selected tab always wins over hover, so hovering the selected tab keeps the
				// active colors.
				if (tabPage == this.SelectedTab)
					headerColor = TabActiveColor;

				else if (tabPage == this._hotPage)
					headerColor = TabHotColor;

				else
					headerColor = TabDefaultColor;

				using (Brush tabBrush = new SolidBrush(headerColor.BackColor))
				{
					g.FillRectangle(tabBrush, rect);
				}

				// Draw border between tabs headers
				if (tabIndex < this.TabPages.Count - 1)
				{
					using (Pen bolderPen = new Pen(BorderColor, 1))
					{
						g.DrawLine(bolderPen, (int)rect.Right - 1, 0, (int)rect.Right - 1, rect.Bottom);
					}
				}

				using (StringFormat stringFormat = new StringFormat
				{
					LineAlignment = StringAlignment.Center,
					Alignment = StringAlignment.Center,
					FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip
				})
				{
					// For left alignment the text is mirrored horizontally here, paired with the
					// Rotate90FlipX in OnPaintBackground.
					if (Alignment == TabAlignment.Left)
					{
						g.TranslateTransform(tabHeadersImage.Width, 0);
						g.ScaleTransform(-1.0f, 1.0f);
					}

					using (Brush headerBrush = new SolidBrush(headerColor.ForeColor))
					{
						g.DrawString(tabPage.Text, HeaderFont, headerBrush, rect, stringFormat);
					}

					if (Alignment == TabAlignment.Left)
						g.ResetTransform();
				}
			}

			return tabHeadersImage;
		}

		/// <summary>
		/// Tab selecting changing..
		/// </summary>
		/// <param name="e">The parameters of the event</param>
		protected override void OnSelected(TabControlEventArgs e)
		{
			base.OnSelected(e);
			// A new selection can shift the layout, so the header width is recomputed before the
			// repaint.
			this.OnResize(EventArgs.Empty);
			this.Invalidate();
		}

		/// <summary>
		/// Mouse leave handler
		/// </summary>
		/// <param name="e">The parameters of the event</param>
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			this._hotPage = null;
			this.Invalidate();
		}

		/// <summary>
		/// Mouse moving handler
		/// </summary>
		/// <param name="e">The parameters for MouseMove event</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			int tabIndex = 0;

			SizeF size = this.GetHeaderSize(0);

			if (size.Width < 1)
				return;

			bool doInvalidate = false;

			foreach (TabPage tabPage in this.TabPages)
			{
				var tabBounds = GetHeaderBounds(tabIndex, size);

				if (tabBounds.Contains(e.Location))
				{
					// Hovering the selected tab clears any hot page, because the selected tab
					// never shows the hot colors.
					if (tabPage == SelectedTab)
					{
						if (this._hotPage != null)
						{
							this._hotPage = null;
							doInvalidate = true;
							this.Invalidate();
						}
					}
					else if (this._hotPage != tabPage)
					{
						this._hotPage = tabPage;
						doInvalidate = true;
						this.Invalidate();
					}
					else
					{
						// The pointer is still on the same hot tab, so there is nothing to
						// repaint.
						return;
					}

					break;
				}

				tabIndex++;
			}

			if (!doInvalidate)
				if (this._hotPage != null)
					this.Invalidate();
		}

		/// <summary>
		/// Called when [parent visible changed].
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void OnParentVisibleChanged(EventArgs e)
		{
			base.OnParentVisibleChanged(e);

			if (isParentVisible)
				return;

			// This runs once: the flag stays false until the control has tabs, and is then
			// latched.
			isParentVisible = this.TabPages.Count > 0;

			// Keep updating until the parent form is visible
			if (isParentVisible)
				this.Size = new Size(Width + 1, Height + 1);
		}

		/// <summary>
		/// Adjusts the display area and the tab headers size to the current window size.
		/// </summary>
		/// <param name="m">Windows Message</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == TCM_ADJUSTRECT)
			{
				if (this.isParentVisible && this.IsHandleCreated && this.itemSize.Width > 0)
				{
					if (this.Visible)
					{
						if (this.TabPages.Count > 1)
						{
							if (this.SelectedTab != null)
							{
								if (this.SelectedTab.Bounds.Top > 0 || this.leftPos != -1)
								{
									// TCM_ADJUSTRECT carries a RECT in LParam that is rewritten in
									// place before the base control handles it.
									var messageBoundsRect = (RECT)m.GetLParam(typeof(RECT));

									// The offsets are measured once, from the first selected tab's
									// bounds, and then reused.
									if (this.leftPos == -1)
									{
										this.leftPos = this.SelectedTab.Bounds.Left;
										this.topPos = this.SelectedTab.Bounds.Top;

										if (Alignment == TabAlignment.Top)
											this.topPos -= this.itemSize.Height;

										else if (Alignment == TabAlignment.Left)
											this.leftPos -= this.itemSize.Height;

										// The top offset is overwritten with the left offset, so
										// both margins end up the same value.
										this.topPos = this.leftPos;
									}

									if (this.leftPos != 0 || this.topPos != 0)
									{
										messageBoundsRect.Left = this.Left - this.leftPos;
										messageBoundsRect.Right = this.Right + this.leftPos;
										messageBoundsRect.Top = this.Top - this.topPos;
										messageBoundsRect.Bottom = this.Bottom + this.topPos;

										// The changed rectangle is written back to LParam so the
										// base handler sees it.
										Marshal.StructureToPtr(messageBoundsRect, m.LParam, true);
									}
								}
							}
						}
					}
				}
			}

			// WM_WINDOWPOSCHANGED
			if (m.Msg == User32.WM_WINDOWPOSCHANGED)
			{
				//set itemSize
				int tabCount = this.TabPages.Count;

				// This mirrors OnResize on WM_WINDOWPOSCHANGED and uses the window rectangle,
				// since ClientSize may not be updated yet.
				if (this.itemSize.Width > 0 && !this._sizeChanging)
					if (this.IsHandleCreated)
						if (tabCount > 1)
							if (this.SelectedTab != null)
								if (this.Visible)
									if (!this._headersIsHidden)
									{
										this._sizeChanging = true;

										if (User32.GetWindowRect(this.Handle, out RECT rect))
										{
											int width;

											if (Alignment == TabAlignment.Left || Alignment == TabAlignment.Right)
												width = rect.Size.Height / TabPages.Count - 2;
											else
												width = rect.Size.Width / TabPages.Count - 2;

											if (this.itemSize.Width != width)
											{
												this.itemSize.Width = width;

												int lp = (int)FlatTabControl.MAKELPARAM(this.itemSize.Width, this.itemSize.Height);
												User32.SendMessage(this.Handle, TCM_SETITEMSIZE, 0, lp);

												Invalidate();
											}
										}

										this._sizeChanging = false;
									}
			}

			// Pass the message to the control
			base.WndProc(ref m);
		}

		/// <summary>
		/// Raises the ControlAdded event.
		/// </summary>
		/// <param name="e">Contains event data.</param>
		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);

			if (e.Control is TabPage p)
			{
				// Added pages fill the control with no border and get the default cursor instead
				// of the control's hand cursor.
				p.Dock = DockStyle.Fill;
				p.BorderStyle = BorderStyle.None;
				p.Cursor = Cursors.Default;
			}
		}

		private static IntPtr MAKELPARAM(int low, int high)
		{
			// The high word carries the height and the low word the width, masked to 16 bits, e.g.
			// (98, 21) gives 0x00150062.
			return new IntPtr((high << 0x10) | (low & 0xffff));
		}

		#region × Structures ×

		/// <summary>
		/// Color of tab
		/// </summary>
		public struct TabColor
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="TabColor"></see> structure.
			/// </summary>
			/// <param name="backColor">The background color</param>
			/// <param name="foreColor">The header color</param>
			public TabColor(Color backColor, Color foreColor) : this()
			{
				BackColor = backColor;
				ForeColor = foreColor;
			}

			/// <summary>
			/// Gets or sets a background color
			/// </summary>
			public Color BackColor
			{
				get;
				set;
			}

			/// <summary>
			/// Gets or sets a header color
			/// </summary>
			public Color ForeColor
			{
				get;
				set;
			}
		}

		#endregion Structures
	}
}
