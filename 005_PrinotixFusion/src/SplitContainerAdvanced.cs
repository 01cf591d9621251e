/*
 * Extends the standard split container with a self-painted splitter bar: a gradient or flat fill,
 * grip lines, an optional caption and up to two arrow buttons that collapse one panel and restore
 * it. Painting records each arrow's hit rectangle, and the mouse handlers test the pointer against
 * those rectangles, so the buttons respond only after a paint has placed them. A button click
 * toggles the split through SetSplitterDistance. That method raises _panelMoving so
 * OnSplitterMoved ignores programmatic moves and updates DefaultDistance only from user drags.
 * Collapsing remembers the open position and reopening returns to it, falling back to
 * DefaultDistance.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Windows.Forms;
using Prinotix.Fusion.VisualStyles;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Fusion
{
	public class SplitContainerAdvanced : SplitContainer
	{
		/// <summary>
		/// Hit rectangles of the two arrow buttons in client coordinates, overwritten by DrawArrow
		/// on each paint and read by the mouse handlers.
		/// </summary>
		private RectangleF _arrowPanel1;
		private RectangleF _arrowPanel2;
		private bool _overPanel1Button;
		private bool _overPanel2Button;
		/// <summary>
		/// True while the control itself moves the splitter, so OnSplitterMoved and the
		/// SplitterMoving handler can tell those moves from user drags.
		/// </summary>
		private bool _panelMoving;
		private bool _panelMouseMoving;
		private SplitStyle _buttonsStyle;
		/// <summary>
		/// Splitter position saved when a button collapses a panel, in the form
		/// GetFixedPanelDistance returns; zero means none is saved, and reopening then uses
		/// DefaultDistance.
		/// </summary>
		private int _lastOpenDistance;
		/// <summary>
		/// Floor for the closed tests: a panel counts as collapsed against the larger of this and
		/// its own minimum size.
		/// </summary>
		private const int PANEL_MIN_SIZE = 10;

		private int _defaultDistance = 200;

		public SplitContainerAdvanced() 
		{
			_arrowPanel1 = new RectangleF();
			_arrowPanel2 = new RectangleF();
			// Grip lines, caption and arrows are only painted when the bar is at least 14 pixels
			// wide.
			SplitterWidth = 14;
			// Width/2 goes through the setter, so a control narrower than 70 pixels starts at 200
			// instead.
			DefaultDistance = Width/2;
			FlatStyle = FlatStyle.Flat;
			TabStop = false;
			SplitterMoving += SplitContainerAdvanced_SplitterMoving;
			SplitterMoved += OnSplitterMoved;
			VisibleChanged += OnVisibleChanged;
			DoubleBuffered = true;
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public new FlatStyle FlatStyle
		{
			get;
			set;
		}

		/// <summary>
		/// Raised after a button reopens a collapsed panel and after the first button collapses the
		/// second panel.
		/// </summary>
		public event EventHandler<StateEventArgs> ChangeState;

		/// <summary>
		/// Fallback splitter position for reopening; values under 35 are replaced by 200, so
		/// setting 20 stores 200.
		/// </summary>
		public int DefaultDistance
		{
			get => _defaultDistance;
			set
			{
				if (value < 35)
					value = 200;
				_defaultDistance = value;
			}
		}

		public SplitStyle ButtonsStyle
		{
			get
			{
				return _buttonsStyle;
			}
			set
			{
				_buttonsStyle = value;
				Invalidate();
			}
		}

		/// <summary>
		/// True when the splitter sits at or beyond the far edge less the minimum size and bar
		/// width; e.g. Height 300, minimum 10 and bar 14 count as closed from 276.
		/// </summary>
		public bool Panel2Closed
		{
			get
			{
				int min = Math.Max(PANEL_MIN_SIZE, Panel2MinSize);
				if (Orientation == Orientation.Horizontal)
					return SplitterDistance >= Height - min - SplitterWidth;
				return SplitterDistance >= Width - min - SplitterWidth;
			}
		}

		/// <summary>
		/// True when the splitter is closer to the near edge than the minimum size plus the bar
		/// width, e.g. below 24 with the defaults.
		/// </summary>
		public bool Panel1Closed
		{
			get
			{
				int min = Math.Max(PANEL_MIN_SIZE, Panel1MinSize);
				return SplitterDistance < min + SplitterWidth;
			}
		}

		private void SplitContainerAdvanced_SplitterMoving(object sender, SplitterCancelEventArgs e)
		{
			if (!_panelMoving)
			{
				_panelMouseMoving = true;
			}
		}

		/// <summary>
		/// Resets any padding side above 20 to 1 and keeps the others, so Padding(25, 3, 3, 3)
		/// becomes (1, 3, 3, 3).
		/// </summary>
		private void FixPadding(SplitterPanel panel)
		{
			int top = panel.Padding.Top;
			int left = panel.Padding.Left;
			int right = panel.Padding.Right;
			int bottom = panel.Padding.Bottom;
			if (top > 20)
				top = 1;
			if (left > 20)
				left = 1;
			if (right > 20)
				right = 1;
			if (bottom > 20)
				bottom = 1;
			panel.Padding = new Padding(left, top, right, bottom);
		}

		private void OnVisibleChanged(object sender, EventArgs e)
		{
			FixPadding(Panel1);
			FixPadding(Panel2);
		}

		/// <summary>
		/// Records a user-dragged position as the new DefaultDistance. It skips fixed splitters,
		/// moves made by SetSplitterDistance, and positions near either edge where a panel is
		/// collapsed.
		/// </summary>
		private void OnSplitterMoved(object sender, SplitterEventArgs e)
		{
			if (IsSplitterFixed || _panelMoving)
				return;
			if (SplitterDistance > SplitterWidth && SplitterDistance > 0)
			{
				if (Orientation == Orientation.Horizontal)
				{
					if (SplitterDistance < Height - SplitterWidth && 
					    SplitterDistance >= Panel1MinSize)
					{
						int d = GetFixedPanelDistance(SplitterDistance);
						// With a 14-pixel bar only distances over 19 are kept, and the setter
						// still turns anything under 35 into 200.
						if (d > SplitterWidth + 5)
							DefaultDistance = d;
					}
				}
				else
				{
					if (SplitterDistance < Width - SplitterWidth && 
					    SplitterDistance > Panel1MinSize + SplitterWidth)
					{
						int d = GetFixedPanelDistance(SplitterDistance);
						if (d > SplitterWidth + 5)
							DefaultDistance = d;
					}
				}
			}
		}

		/// <summary>
		/// When Panel2 is the fixed panel, converts a distance from the near edge into one from the
		/// far edge; e.g. with ClientSize.Height 400, 300 becomes 100, and applying it again turns
		/// 100 back into 300. Results under 1 fall back to DefaultDistance.
		/// </summary>
		private int GetFixedPanelDistance(int distance)
		{
			if (FixedPanel == FixedPanel.Panel2)
			{
				if (Orientation == Orientation.Horizontal)
					distance = ClientSize.Height - distance;
				else
					distance = ClientSize.Width - distance;
			}
			if (distance < 1)
				return DefaultDistance;
			return distance;
		}

		/// <summary>
		/// If either panel is collapsed, reopens it; otherwise the first button collapses the
		/// second panel and the second button collapses the first. Setting _panelMoving first keeps
		/// OnSplitterMoved from treating these moves as drags.
		/// </summary>
		private void SetSplitterDistance(bool panel1)
		{
			_panelMoving = true;

			int w = Width;
			if (Orientation == Orientation.Horizontal)
				w = Height;

			if (Panel2Closed || Panel1Closed)
			{
				// The Open event reports this stored value, not the mapped distance actually
				// applied.
				var d = _lastOpenDistance > 0 ? _lastOpenDistance : DefaultDistance;
				SetSplitterDistance(GetFixedPanelDistance(d));
				if (ChangeState != null)
				{
					ChangeState(this, new StateEventArgs(State.Open, d));
				}
			}
			else if (panel1)
			{
				// Stored as GetFixedPanelDistance gives it, so the reopen above maps it back.
				if (Orientation == Orientation.Horizontal)
					_lastOpenDistance = GetFixedPanelDistance(Panel1.ClientSize.Height);
				else
					_lastOpenDistance = GetFixedPanelDistance(Panel1.ClientSize.Width);

				// Requests the full length, pushing the splitter to the far edge so the second
				// panel collapses.
				SetSplitterDistance(w);
				if (ChangeState != null)
				{
					ChangeState(this, new StateEventArgs(State.Close, _lastOpenDistance));
				}
			}
			else
			{
				// This branch sets zero directly to collapse the first panel and raises no event.
				_lastOpenDistance = GetFixedPanelDistance(SplitterDistance);
				SplitterDistance = 0;
			}
			_panelMoving = false;
		}

		/// <summary>
		/// Clamps the request to the range from 0 to the full length along the split; e.g. -5
		/// becomes 0, and 350 on a 300-pixel control becomes 300.
		/// </summary>
		private void SetSplitterDistance(int distance)
		{
			_panelMoving = true;
			if (distance < 0)
				distance = 0;
			int w = Width;
			if (Orientation == Orientation.Horizontal)
				w = Height;
			if (distance > w)
				distance = w;
			SplitterDistance = distance;
			_panelMoving = false;
		}

		/// <summary>
		/// Clicks on a button toggle the split and are not passed on. The first button acts only
		/// while the second panel is open, and the second only while the first is open.
		/// </summary>
		protected override void OnMouseClick(MouseEventArgs e) 
		{
			if (_overPanel1Button || _overPanel2Button)
			{
				Cursor.Current = Cursors.Arrow;
				Cursor.Show();
			}
			
			if (_overPanel1Button)
			{
				if (!Panel2Closed)
					SetSplitterDistance(true);
			}
			else if (_overPanel2Button)
			{
				if (!Panel1Closed)
					SetSplitterDistance(false);
			}
			if (_overPanel1Button || _overPanel2Button)
				return;
			base.OnMouseClick(e);
		}

		protected override void OnMouseLeave(EventArgs e) 
		{
			if (_overPanel1Button || _overPanel2Button) Invalidate();
			_overPanel1Button = _overPanel2Button = false;
			base.OnMouseLeave(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) 
		{
			if (_panelMouseMoving)
			{
				_panelMouseMoving = false;
			}
			base.OnMouseUp(e);
			Invalidate();
		}

		/// <summary>
		/// Presses on a button are kept from the base class so they don't start a splitter drag.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) 
		{
			if (_overPanel1Button || _overPanel2Button)
			{
				Cursor.Current = Cursors.Arrow;
				Cursor.Show();
			}
			else
				base.OnMouseDown(e);
		}

		/// <summary>
		/// Hit-tests the pointer against the rectangles saved by the last paint. A repaint is
		/// requested only on entering a button or leaving both, to update the hover highlight.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) 
		{
			if (ButtonsStyle != SplitStyle.None && SplitterRectangle.Contains(e.Location))
			{
				if (_arrowPanel1.Contains(e.Location)) 
				{
					Cursor.Current = Cursors.Arrow;
					if (!_overPanel1Button && !Panel2Closed)
						Invalidate();
					_overPanel1Button = true;
				}
				else if (_arrowPanel2.Contains(e.Location)) 
				{
					Cursor.Current = Cursors.Arrow;
					if (!_overPanel2Button && !Panel1Closed)
						Invalidate();
					_overPanel2Button = true;
				}
				else
				{
					if (_overPanel1Button || _overPanel2Button)
						Invalidate();
					_overPanel1Button = _overPanel2Button = false;
					base.OnMouseMove(e);
				}
				Cursor.Show();
			}
			else 
			{
				base.OnMouseMove(e);
			}
		}

		/// <summary>
		/// Refresh repaints at once, so the bar and the saved arrow rectangles follow the new size.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e) 
		{
			base.OnSizeChanged(e);
			Refresh();
		}

		/// <summary>
		/// Left empty: OnPaint fills the bar itself, and WndProc also skips background erasing.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) 
		{
			
		}
		
		protected override void OnPaint(PaintEventArgs e) 
		{
			// draw background
			int delta = 15;
			// The shade comes from the red channel only. Light backgrounds darken by 20 with a
			// gradient span of 30, and dark ones lighten by 20 with a span of 120. The floor keeps
			// the gradient end at zero or above; e.g. R 240 gives 220 to 190, and R 30 gives 50,
			// raised to 120, ending at 0.
			int c = BackColor.R - 20;
			if (BackColor.R < 128)
			{
				c = BackColor.R + 20;
				delta = 60;
			}
			if (c < delta * 2)
				c = delta * 2;
			Rectangle r = SplitterRectangle;
			r.Inflate(new Size(1, 1));
			
			Brush b;
			if (FlatStyle == FlatStyle.Standard)
			{
				LinearGradientMode lgm = Orientation == Orientation.Horizontal ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal;
				b = new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.FromArgb(c, c, c), Color.FromArgb(c - delta*2, c - delta*2, c - delta*2), lgm);
			}
			else 
				b = new SolidBrush(BackColor);
			
			// The outline extends 2 pixels past each end of the bar and is pulled in 1 pixel on
			// each long side.
			Rectangle outlineRectangle = SplitterRectangle;
			if (Orientation == Orientation.Horizontal)
				outlineRectangle.Inflate(2, -1);
			else
				outlineRectangle.Inflate(-1, 2);

			Graphics g = e.Graphics;
			using (b)
			{
				g.FillRectangle(b, r);
			}
			using (var outline = new Pen(BackColor.GetOffsetColor(-20), 0.5f))
			{
				g.DrawRectangle(outline, outlineRectangle);
			}
			// Narrower bars keep just the fill and outline.
			if (SplitterWidth < 14)
				return;

			// draw marks
			Color color1 = BackColor.GetOffsetColor(delta);
			Color color2 = color1.GetOffsetColor(-60);

			SizeF stringSize = Size.Empty;
			// A fixed bar draws no grip lines, but its caption is still measured here.
			if (!IsSplitterFixed || !string.IsNullOrEmpty(Text))
			{
				// Grip length is 75, or the measured caption plus 40 when that is longer; e.g. a
				// 50-pixel caption becomes 60 after padding and gives a length of 90.
				int width = 75;
				if (!string.IsNullOrEmpty(Text))
				{
					stringSize = TextRenderer.MeasureText(Text, Font);
					stringSize.Width += 10;
					width = (int)Math.Max(stringSize.Width + 30, width);
				}
				bool drawMark = true;
				// With buttons shown, the grip is drawn only when it plus 30 pixels of room fits
				// along the bar.
				if (ButtonsStyle != SplitStyle.None)
				{
					if (Orientation == Orientation.Horizontal)
						drawMark = width + 30 < SplitterRectangle.Width;
					else
						drawMark = width + 30 < SplitterRectangle.Height;
				}
				if (drawMark && !IsSplitterFixed)
				{
					using (var pen1 = new Pen(color1))
					{
						using (var pen2 = new Pen(color2, 0.75f))
						{
							PointF drawPointStart;
							PointF drawPointEnd;
							GetDrawPoints(out drawPointStart, out drawPointEnd, 1.75f, width);
							g.DrawLine(pen2, drawPointStart, drawPointEnd);
							GetDrawPoints(out drawPointStart, out drawPointEnd, 0.75f, width);
							g.DrawLine(pen1, drawPointStart, drawPointEnd);
							GetDrawPoints(out drawPointStart, out drawPointEnd, -1.75f, width);
							g.DrawLine(pen2, drawPointStart, drawPointEnd);
							GetDrawPoints(out drawPointStart, out drawPointEnd, -2.75f, width);
							g.DrawLine(pen1, drawPointStart, drawPointEnd);
						}
					}
				}
			}

			// draw text
			if (!string.IsNullOrEmpty(Text))
			{
				Color textColor;
				if (Enabled)
					textColor = ForeColor.GetOffsetColor(-60);
				else
					textColor = ForeColor.GetDisabledColor(BackColor);
				using (var format = new StringFormat())
				{
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					format.Trimming = StringTrimming.EllipsisWord;
					format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;

					// draw horizontal string
					if (Orientation == Orientation.Horizontal)
					{
						// The caption rectangle is centred on the bar and filled with BackColor
						// first, so the grip lines don't show behind the text.
						double formY = SplitterRectangle.Top - 2.75f + (SplitterRectangle.Height/2.0 - stringSize.Height/2.0);
						var txtRectangle = new RectangleF((float)((SplitterRectangle.Width - stringSize.Width)/2.0), (float)formY,
							stringSize.Width,
							SplitterRectangle.Height);
						using (var coverBrush = new SolidBrush(BackColor))
						{
							g.FillRectangle(coverBrush, txtRectangle);
						}
						using (var textBrush = new SolidBrush(textColor))
						{
							g.DrawString(Text, Font, textBrush, txtRectangle, format);
						}
					}
					// draw vertical string
					else
					{
						format.FormatFlags |= StringFormatFlags.DirectionVertical;
						var txtRectangle = new RectangleF(SplitterRectangle.Left, (float)((SplitterRectangle.Height - stringSize.Width) / 2.0), 
							SplitterRectangle.Width,
							stringSize.Width);

						using (var coverBrush = new SolidBrush(BackColor))
						{
							g.FillRectangle(coverBrush, txtRectangle);
						}

						// Both sides are positive here, since the bar is at least 14 wide and the
						// measured caption at least 10 long.
						using (var bmp = new Bitmap((int)txtRectangle.Width, (int)txtRectangle.Height))
						{
							using (var txtGraph = Graphics.FromImage(bmp))
							{
								txtGraph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
								txtGraph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
								var txtRect = new RectangleF(0, 0, bmp.Width, bmp.Height);
								using (Brush textBrush = new SolidBrush(textColor))
								{
									txtGraph.DrawString(Text, Font, textBrush, txtRect, format);
								}
							}
							// Rendering into a bitmap and turning it 180 degrees makes the
							// vertical caption read from bottom to top.
							bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
							g.DrawImage(bmp, txtRectangle);
							
						}
					}
				}
			}

			// draw arrows for fixers
			if (ButtonsStyle == SplitStyle.None)
				return;
			// Arrows use the darker grip color, lightened by 60 on dark backgrounds.
			var solidColor = color2;
			if (BackColor.R < 128)
				solidColor = solidColor.GetOffsetColor(60);
			switch(ButtonsStyle)
			{
				case SplitStyle.None:
					break;
				// both
				case SplitStyle.Standart:
					DrawArrow(g, solidColor, true);
					DrawArrow(g, solidColor, false);
					break;
				// panel1
				case SplitStyle.Panel1Button:
					// While the opposite panel is closed, the single arrow is drawn as the other
					// button's arrow, which also stores its hit rectangle in _arrowPanel2.
					if (Panel2Closed)
						DrawArrow(g, solidColor, false); // top
					else
						DrawArrow(g, solidColor, true); // down
					break;
				// panel2
				case SplitStyle.Panel2Button:
					if (Panel1Closed)
						DrawArrow(g, solidColor, true); // down
					else
						DrawArrow(g, solidColor, false); // top
					break;
				default:
					// Any value outside the four named styles throws here.
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Draws one arrow near the end of the bar and saves its enlarged rectangle as that
		/// button's hit area. The arrow lights up when the current mouse position lies inside the
		/// rectangle saved on the previous paint.
		/// </summary>
		private void DrawArrow(Graphics g, Color color, bool panel1Button = true)
		{
			Point position = PointToClient(MousePosition);
			if (panel1Button && _arrowPanel1.Contains(position))
			{
				color = color.GetOffsetColor(115);
			}
			else if(!panel1Button && _arrowPanel2.Contains(position))
			{
				color = color.GetOffsetColor(115);
			}

			float x;
			float y;
			float wOffset = 0;
			float hOffset = 0;
			// With both buttons shown, or for the first button, the second arrow shifts 11.25
			// along the bar and the first shifts 4.5 across it; horizontal bars use only the shift
			// along the bar.
			if (ButtonsStyle == SplitStyle.Standart | panel1Button)
			{
				wOffset = panel1Button ? 0 : 11.25f;
				hOffset = panel1Button ? 4.5f : 0;
			}
			var rect = new RectangleF(0, 0, 9, 4.5f);

			if (Orientation == Orientation.Horizontal)
			{
				y = SplitterRectangle.Top + (SplitterRectangle.Height - 4.5f) / 2;
				// On a horizontal bar the 9 by 4.5 arrow sits 4 pixels from the right end, centred
				// across the thickness, and its hit area grows to 11 by 12.5.
				x = SplitterRectangle.Right - 9 - wOffset - 4;
				rect.Location = new PointF(x, y);
				DrawArrowButtonHorizontal(g, rect, panel1Button, color);
				rect.Inflate(1, 4);
			}
			else
			{
				// On a vertical bar the arrow sits near the top; DrawArrowButtonVertical turns
				// rect upright through ref before it becomes the hit area.
				y = SplitterRectangle.Top + 4.5f + wOffset + 4;
				x = SplitterRectangle.Left + (SplitterRectangle.Width - 4.5f)/ 2 + hOffset;
				rect.Location = new PointF(x, y);
				DrawArrowButtonVertical(g, ref rect, panel1Button, color);
				rect.Inflate(4, 1);
			}
			if (panel1Button)
			{
				_arrowPanel1 = rect;
			}
			else
			{
				_arrowPanel2 = rect;
			}
		}

		/// <summary>
		/// Produces a grip line of the given length centred on the bar and shifted across it by
		/// offset plus 1; e.g. Left 0, Width 400 and length 75 on a horizontal bar give x from
		/// 162.5 to 237.5.
		/// </summary>
		private void GetDrawPoints(out PointF pointStart, out PointF pointEnd, float offset = 0, float width = 75)
		{
			var r = SplitterRectangle;
			float offsetX;
			float offsetY;
			if (Orientation == Orientation.Horizontal)
			{
				offsetX = r.Left + (r.Width / 2f - width / 2);
				offsetY = r.Top + 1 + r.Height / 2f + offset;
				pointStart = new PointF(offsetX, offsetY);
				pointEnd = new PointF(offsetX + width, offsetY);
			}
			else
			{
				offsetX = r.Left + 1 + r.Width / 2f + offset;
				offsetY = r.Top + (r.Height / 2f - width / 2);
				pointStart = new PointF(offsetX, offsetY);
				pointEnd = new PointF(offsetX, offsetY + width);
			}
		}
		
		/// <summary>
		/// Draws the down-pointing triangle unchanged when arrowUp is true and turned 180 degrees
		/// otherwise, scaled into rect.
		/// </summary>
		private void DrawArrowButtonHorizontal(Graphics gfs, RectangleF rect, bool arrowUp, Color backGround)
		{
			if (rect.Width < 1 || rect.Height < 1)
				return;
			Rectangle rect2 = new Rectangle(0, 0, (int)rect.Width, (int)rect.Height);
			using (Image image = GetArrowDownButtonImage(rect2, backGround))
			{
				if (image == null)
					return;
				// rotate to 180 for up arrow;
				if (!arrowUp)
				{
					image.RotateFlip(RotateFlipType.Rotate180FlipNone);
				}
				gfs.DrawImage(image, rect);
			}
		}

		/// <summary>
		/// When arrowUp is true, turns the down-pointing triangle to point right and moves rect
		/// left by its height; otherwise turns it to point left. It then swaps rect's sides, and
		/// the int casts truncate, so a 9 by 4.5 rect becomes 4 by 9.
		/// </summary>
		private void DrawArrowButtonVertical(Graphics gfs, ref RectangleF rect, bool arrowUp, Color backGround)
		{
			Rectangle rect2 = new Rectangle(0, 0, (int)rect.Width, (int)rect.Height);
			using (Image image = GetArrowDownButtonImage(rect2, backGround))
			{
				if (image == null)
					return;

				if (arrowUp)
				{
					image.RotateFlip(RotateFlipType.Rotate270FlipNone);
					rect.X -= rect.Height;
				}
				else 
				{
					image.RotateFlip(RotateFlipType.Rotate90FlipNone);
				}
				rect = new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Height, (int)rect.Width);
				gfs.DrawImage(image, rect);
			}
		}

		// create image for down arrow.
		private static Image GetArrowDownButtonImage(RectangleF rect, Color color)
		{
			Bitmap image = new Bitmap((int)rect.Width, (int)rect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			image.SetResolution(72, 72);
			using (Graphics g = Graphics.FromImage(image))
			{
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				PointF[] points = new PointF[3];
				if (rect.Width < 1 || rect.Height < 1)
					return null;
				points[0] = new PointF(rect.X, rect.Y);
				points[1] = new PointF(rect.Right, rect.Y);
				points[2] = new PointF(rect.X + rect.Width / 2f, rect.Bottom);
				using (Brush brush = new SolidBrush(color))
				{
					g.FillPolygon(brush, points);
				}
			}
			return image;
		}

		// prevent flicker
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message msg)
		{
			if (msg.Msg == User32.WM_ERASEBKGND)
				msg.Result = IntPtr.Zero;
			else
				base.WndProc(ref msg);
		}

		/// <summary>
		/// None hides the arrows and turns off button hit testing, Standart shows both arrows, and
		/// the other two styles show a single arrow.
		/// </summary>
		public enum SplitStyle
		{
			None,
			Standart,
			Panel1Button,
			Panel2Button, 
		}
	}

	/// <summary>
	/// Carries whether a button opened or closed a panel, along with the remembered distance
	/// involved.
	/// </summary>
	public class StateEventArgs : EventArgs
	{
		public State State { get; }

		public int ChangedDistance { get; }

		public StateEventArgs(State state, int changedDistance)
		{
			State = state;
			ChangedDistance = changedDistance;
		}
	}
}
