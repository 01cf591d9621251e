/*
 * Shows an image centered at its own pixel size and turns mouse input into pan and zoom
 * notifications for a host to act on. A left or middle button drag records the press point.
 * Depending on PanUpdate, either a preview rectangle follows the pointer and one Pan event carries
 * the whole displacement on release, or each move raises a Pan event with the step since the last
 * one. The wheel changes a zoom factor and reports it through ZoomChanged, but painting never
 * scales by that factor. The Image setter owns the current image and disposes the one it replaces.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public class PanZoomPictureBox : Control
    {
        private string _imageLocation;
        private Image _image;

        private const double ZOOM_TOLERANCE = 0.1;
        /// <summary>
        /// The wheel raises and lowers this factor, and ZoomChanged reports it; UpdateZoom sets it
        /// directly without raising the event or repainting.
        /// </summary>
        private double _zoom = 1;
        private double _zoomDelta;
        /// <summary>
        /// The client height when the handle was created, used as the base for ZoomMult.
        /// </summary>
        private double _initialClientHeight;

        private bool _dragging;
        /// <summary>
        /// _offsetX/_offsetY hold the pointer position at the press (and, in OnMouseMove mode, at
        /// the last move); _offsetPaintX/_offsetPaintY hold where inside the image the pointer was
        /// pressed.
        /// </summary>
        private float _offsetX, _offsetY, _offsetPaintX, _offsetPaintY;
        private RectangleF _imgRectangle;

        private bool _disposed;

        public PanZoomPictureBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            _zoomDelta = 0.15;
            EnablePan = true;
            EnableZoom = true;

            MouseDown += PanZoomPictureBox_MouseDown;
            MouseMove += PanZoomPictureBox_MouseMove;
            MouseUp += PanZoomPictureBox_MouseUp;
        }

        public void UpdateZoom(double zoom)
        {
            _zoom = zoom;
        }

        public event EventHandler<ZoomChangedEventArgs> ZoomChanged;
        public event EventHandler<PanEventArgs> Pan;

        [DefaultValue(true)]
        public bool EnablePan { get; set; }


        [DefaultValue(true)]
        public bool EnableZoom { get; set; }


        /// <summary>
        /// The constructor does not set this, so it defaults to OnMouseUp, the enum's first member.
        /// </summary>
        public UpdatePanType PanUpdate { get; set; }

        /// <summary>
        /// Only file URIs load: an absolute path parses as a file URI, while a relative path makes
        /// the Uri constructor throw. A null or empty value, or a non-file URI, clears the image.
        /// </summary>
        public string ImageLocation
        {
            get
            {
                return _imageLocation;
            }
            set
            {
                _imageLocation = value;
                if (!string.IsNullOrEmpty(_imageLocation))
                {
                    var uri = new Uri(_imageLocation);
                    if (uri.IsFile)
                    {
                        using (var sr = new System.IO.StreamReader(uri.LocalPath))
                        {
                            // The image reads from a copy in memory, which stays open for its
                            // lifetime as GDI+ needs. The Image setter disposes the previous image
                            // and requests a repaint.
                            var ms = new System.IO.MemoryStream();
                            sr.BaseStream.CopyTo(ms);
                            Image = Image.FromStream(ms);
                        }
                    }
                    else
                    {
                        Image = null;
                        return;
                    }
                }
                else
                {
                    Image = null;
                }
            }
        }

        public Image Image
        {
            get
            {
                return _image;
            }
            set
            {
                // The old image is disposed here, so a caller must not keep using an Image after
                // it has been replaced.
                _image?.Dispose();
                _image = value;
                Invalidate();
            }
        }

        private void PanZoomPictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            // Panning starts only when it is enabled and an image is loaded; buttons other than
            // left and middle are ignored.
            if (!EnablePan || _image == null) return;

            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle)
            {
                _dragging = true;
                _offsetX = e.X;
                _offsetY = e.Y;

                // The rectangle starts where OnPaint draws the centered image. Example: a 400x300
                // client and a 200x100 image give (100, 100, 200, 100), and a press at (150, 120)
                // then stores a paint offset of (50, 20).
                var centerX = ClientRectangle.Width - _image.Width;
                var centerY = ClientRectangle.Height - _image.Height;
                this._imgRectangle = new RectangleF(centerX / 2.0f, centerY / 2.0f, _image.Width, _image.Height);

                _offsetPaintX = e.X - this._imgRectangle.X;
                _offsetPaintY = e.Y - this._imgRectangle.Y;


                Cursor = Cursors.Hand;
            }
        }

        private void PanZoomPictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging && _image != null)
            {
                switch (this.PanUpdate)
                {
                    // Moves the preview so the pressed point stays under the cursor; in the
                    // example, a move to (170, 130) puts the rectangle at (120, 110).
                    case UpdatePanType.OnMouseUp:
                        this._imgRectangle.X = e.X - _offsetPaintX;
                        this._imgRectangle.Y = e.Y - _offsetPaintY;
                        break;
                    case UpdatePanType.OnMouseMove:
                        // Raises the step since the previous event, then advances the reference
                        // point, so the deltas add up to the total drag.
                        float deltaX = e.X - _offsetX;
                        float deltaY = e.Y - _offsetY;

                        _offsetX = e.X;
                        _offsetY = e.Y;

                        Pan?.Invoke(this, new PanEventArgs(deltaX, deltaY));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                Invalidate();
            }
        }

        private void PanZoomPictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (!EnablePan || _image == null) return;

            _dragging = false;

            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle)
            {
                // In OnMouseUp mode _offsetX/_offsetY still hold the press point, so the single
                // Pan carries the whole drag: a press at (150, 120) and a release at (190, 100)
                // give (40, -20). In OnMouseMove mode the moves have already reported everything.
                if (this.PanUpdate == UpdatePanType.OnMouseUp)
                {
                    float x = e.X - _offsetX;
                    float y = e.Y - _offsetY;

                    Pan?.Invoke(this, new PanEventArgs(x, y));
                }
            }


            Cursor = Cursors.Default;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            _initialClientHeight = ClientRectangle.Height;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // Focus is taken on hover so wheel messages reach this control and the Focused test in
            // OnPaint passes during a drag.
            Select();
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Scales the wheel step by how much the height has grown: a control created 300 high and
        /// now 600 high doubles every step.
        /// </summary>
        private double ZoomMult
        {
            get { return ClientRectangle.Height / _initialClientHeight; }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (EnableZoom)
            {
                // Steps are finer below 1.0. Example: zoom 0.9 gives 0.025, times a ZoomMult of 2
                // is 0.05, so a wheel up yields 0.95. Zoom 1.0 steps by 0.15, or 0.3 at multiplier
                // 2.
                if (_zoom < 1.0)
                    _zoomDelta = 0.025;
                else
                    _zoomDelta = 0.15;

                _zoomDelta *= this.ZoomMult;

                if (e.Delta > 0)
                    _zoom += _zoomDelta;
                else
                    _zoom -= _zoomDelta;

                // Zoom is clamped at zero from below and has no upper limit.
                if (_zoom < 0.0)
                    _zoom = 0.0;

                ZoomChanged?.Invoke(this, new ZoomChangedEventArgs(_zoom));
            }

            base.OnMouseWheel(e);
        }

        #region Paint

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_image != null)
            {
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                // The dragged rectangle is drawn only in OnMouseUp mode, while the control has
                // focus and the left or middle button is physically down. Otherwise, including
                // right after release, the image is drawn centered.
                if (this.PanUpdate == UpdatePanType.OnMouseUp && !_imgRectangle.IsEmpty && this.Focused && (Control.MouseButtons == MouseButtons.Left || Control.MouseButtons == MouseButtons.Middle))
                {
                    e.Graphics.DrawImage(_image, this._imgRectangle);
                }
                else
                {
                    var centerX = ClientRectangle.Width - _image.Width;
                    var centerY = ClientRectangle.Height - _image.Height;
                    // A local rectangle, so painting the centered image does not reset the drag
                    // rectangle.
                    var centeredRectangle = new RectangleF(centerX / 2.0f, centerY / 2.0f, _image.Width, _image.Height);

                    e.Graphics.DrawImage(_image, centeredRectangle);
                }
            }

            base.OnPaint(e);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (_disposed) return;

            _image?.Dispose();

            _disposed = true;
            base.Dispose(disposing);
        }

        ~PanZoomPictureBox()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// OnMouseUp previews the drag and raises one Pan on release; OnMouseMove raises a Pan per
        /// move and draws nothing moved.
        /// </summary>
        public enum UpdatePanType
        {
            OnMouseUp,
            OnMouseMove
        }
    }

    public class ZoomChangedEventArgs : EventArgs
    {
        public double Zoom { get; private set; }

        public ZoomChangedEventArgs(double zoom)
        {
            Zoom = zoom;
        }
    }

    public class PanEventArgs : EventArgs
    {
        /// <summary>
        /// In both uses by PanZoomPictureBox this holds a displacement in pixels, not a position.
        /// </summary>
        public PointF Location { get; private set; }

        public PanEventArgs(PointF location)
        {
            Location = location;
        }

        public PanEventArgs(float x, float y)
        {
            Location = new PointF(x, y);
        }
    }
}
