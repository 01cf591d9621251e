/*
 * Owner-drawn list view that shows each item as a thumbnail whose size can be set between 96 and
 * 256 pixels, with a framed label and small per-item control icons. Images are cached under
 * item.Text in two image lists. _imageList keeps each loaded original at 256×256, and
 * LargeImageList keeps copies scaled to the current ImageSize. GetImage fills both lazily while
 * items are drawn, loading each image through the OnGetImage event or from a .jpg beside
 * item.Name. OnMouseMove records the hovered item whose control is active, and WndProc turns a
 * left click on that control into ItemsMenuClick.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Fusion;
using Prinotix.Fusion.ScrollControls;
using Prinotix.Sweep;
using Prinotix.Sweep.WinApi;
using Message = System.Windows.Forms.Message;

namespace Prinotix.Forms.Fusion
{
    public class ListViewEx : ListViewExtended
    {
        /// <summary>
        /// Starts at 0, so the first ImageSize assignment always rebuilds the lists.
        /// </summary>
        private int imageSize;

        public event EventHandler<ItemControlEventArgs> ItemsMenuClick;
        public event EventHandler<ItemImageEventArgs> OnGetImage;
        private readonly ImageList _imageList;
        private Thread cacheThread;
        private readonly StringFormat _strFormat;
        /// <summary>
        /// The item under the mouse that has an active control. OnMouseMove sets it and WndProc
        /// reads it on a left click.
        /// </summary>
        private ListItemWithControls _itemWithMenu;
        private bool isSizeChanging;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int LISTVIEW_MIN = 96;
        private const int LISTVIEW_MAX = 256;

        public ListViewEx()
        {
            _imageList = new ImageList();
            _imageList.ColorDepth = ColorDepth.Depth24Bit;
            // An ImageList stores every added image at its own ImageSize, so originals are kept
            // here as 256×256 copies from which the smaller sizes are scaled.
            _imageList.ImageSize = new Size(LISTVIEW_MAX, LISTVIEW_MAX);
            LargeImageList = new ImageList();
            LargeImageList.ColorDepth = ColorDepth.Depth24Bit;
            SmallImageList = new ImageList();

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.EnableNotifyMessage, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            _strFormat = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
                FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit,
                Trimming = StringTrimming.EllipsisPath
            };
            FullRowSelect = true;
            LabelEdit = true;
        }

        public ImageList ImageList => _imageList;

        [DefaultValue(typeof(int), "256")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override int ImageSize
        {
            get => imageSize;
            // Clamps the value to the 96–256 range, so 300 becomes 256 and 50 becomes 96. An
            // unchanged value does nothing.
            set
            {
                if (value > LISTVIEW_MAX) value = LISTVIEW_MAX;
                if (value < LISTVIEW_MIN) value = LISTVIEW_MIN;
                if (imageSize == value) return;

                // Makes OnDrawItem skip drawing while the image lists are being rebuilt.
                isSizeChanging = true;
                BeginUpdate();
                this.SuspendDrawing();
                if (LargeImageList != null)
                {
                    // Scaled copies of the old size are dropped here and rebuilt on the next draw,
                    // while the originals in _imageList are kept.
                    ClearImageList(LargeImageList);
                    LargeImageList.ImageSize = new Size(value, value);
                }

                if (SmallImageList != null)
                {
                    SmallImageList.ImageSize = new Size(value, value);
                }

                // Icon spacing leaves 20 pixels between cells, so a size of 128 gives 148×148.
                // Reading Handle creates the window handle if it does not exist yet.
                ListViewApi.SetIconSpacing(Handle, value + 20, value + 20);

                imageSize = value;
                isSizeChanging = false;

                this.ResumeDrawing();
                EndUpdate();
            }
        }

        public void ClearItems()
        {
            Items.Clear();
            ClearImageList(ImageList);
            ClearImageList(LargeImageList);
        }

        private static void ClearImageList(ImageList imageList)
        {
            // Disposes each image the list enumerates, logs any failure, then empties the list.
            if (imageList == null || imageList.Images.Count == 0 || imageList.Images.Empty) return;
            try
            {
                foreach (Image image in imageList.Images)
                {
                    image?.Dispose();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }

            imageList.Images.Clear();
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // Skips drawing while the ImageSize setter is rebuilding the lists.
            if (isSizeChanging) return;
            using (BufferedGraphicsContext context = new BufferedGraphicsContext())
            {
                int offset = GetOffSet();
                Rectangle rectFonts;
                Rectangle rectBackground;

                // In LargeIcon view the background is inset 10 pixels and the label sits just
                // under the image. For ImageSize 128 at bounds (0,0), the background is
                // (10,10,128,138) and the text is (10,130,128,18).
                if (View == View.LargeIcon)
                {
                    _strFormat.Alignment = StringAlignment.Center;
                    rectFonts = new Rectangle(e.Bounds.X + offset, e.Bounds.Y + ImageSize + 2, ImageSize, 18);
                    rectBackground = new Rectangle(e.Bounds.X + offset, e.Bounds.Y + offset, ImageSize,
                        ImageSize + 10);
                }
                else
                {
                    // In Details view the row spans column 0, shifted by any horizontal scroll.
                    // With a 300-pixel column, bounds.X of -50 and ImageSize 128, the background
                    // is 250 wide and the text runs from X 78 and is 172 wide. A row scrolled
                    // fully out of view returns early.
                    _strFormat.Alignment = StringAlignment.Near;
                    int scrollOffset = GetScrollOffset(e.Bounds);
                    int height = e.Bounds.Height - 1;
                    int width = Columns[0].Width;

                    rectBackground = new Rectangle(0, e.Bounds.Y, width + scrollOffset, height);
                    rectFonts = new Rectangle(ImageSize + scrollOffset, e.Bounds.Y, rectBackground.Width - (ImageSize + scrollOffset), height + 1);
                    if (rectBackground.Width <= 0) return;
                }

                using (BufferedGraphics g = context.Allocate(e.Graphics, rectBackground))
                {
                    using (Graphics gfs = g.Graphics)
                    {
                        // Mono's buffer, unlike .NET's, is not offset to the rectangle.
                        if (gfs.Transform.IsIdentity) gfs.TranslateTransform(-rectBackground.X, -rectBackground.Y);
                        gfs.PixelOffsetMode = PixelOffsetMode.None;
                        gfs.InterpolationMode = InterpolationMode.HighQualityBicubic;

                        gfs.Clear(BackColor);
                        context.MaximumBuffer = rectBackground.Size;

                        DrawImage(e.Item, e.Bounds, gfs);
                        DrawIcon(e.Item as ListItemWithControls, gfs);
                        DrawRectangle(e.Item as ListItemWithControls, gfs, rectBackground, rectFonts);
                        // Copies the finished buffer onto the control's graphics in one step.
                        g.Render(e.Graphics);
                    }
                }
            }
        }

        /// <summary>
        /// Column 0 is drawn by OnDrawItem. The other columns reuse _strFormat, whose Alignment was
        /// last set by OnDrawItem (Near in Details view).
        /// </summary>
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            if (e.ColumnIndex <= 0) return;
            Brush backColor;
            Brush foreColor;
            if (e.Item.Selected)
            {
                backColor = SystemBrushes.Highlight;
                foreColor = SystemBrushes.HighlightText;
            }
            else
            {
                backColor = new SolidBrush(BackColor);
                foreColor = new SolidBrush(ForeColor);
            }

            e.Graphics.FillRectangle(backColor, e.SubItem.Bounds);
            e.Graphics.DrawString(e.SubItem.Text, Font, foreColor, e.Bounds, _strFormat);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            // No headers are drawn in LargeIcon view.
            if (View == View.LargeIcon) return;
            e.DrawDefault = true;
        }

        private int GetOffSet()
        {
            return View == View.LargeIcon ? 10 : 0;
        }

        /// <summary>
        /// Returns the negative X of a row scrolled to the left, or 0 otherwise.
        /// </summary>
        private static int GetScrollOffset(Rectangle bounds)
        {
            return bounds.X > 0 ? 0 : bounds.X;
        }

        private void DrawRectangle(ListItemWithControls itm, Graphics gfs, Rectangle boundRectangle,
                                   Rectangle stringRectangle)
        {
            Color frameColor;
            Brush fillBrush;
            Brush textBrush;
            if (itm.Selected)
            {
                frameColor = SystemColors.Highlight;
                fillBrush = SystemBrushes.Highlight;
                textBrush = SystemBrushes.HighlightText;
            }
            else
            {
                frameColor = Color.DarkGray;
                fillBrush = Brushes.LightGray;
                textBrush = new SolidBrush(ForeColor);
            }

            // A missing item gets a red frame, even when it is selected.
            if (itm.Missing) frameColor = Color.Red;
            gfs.DrawRectangle(new Pen(frameColor, 2), boundRectangle);
            gfs.FillRectangle(fillBrush, stringRectangle);
            // In Details view only the text is moved 5 pixels right, after the label area has been
            // filled.
            if (View == View.Details) stringRectangle.X += 5;
            gfs.DrawString(itm.Text, Font, textBrush, stringRectangle, _strFormat);
        }

        private void DrawImage(ListViewItem item, Rectangle bounds, Graphics gfs)
        {
            // A cached scaled copy comes back from the image list as a new bitmap, disposed here.
            bool cached = LargeImageList.Images.Keys.Contains(item.Text);
            Image img = GetImage(item);
            if (img == null) return;
            int offset = GetOffSet();
            var size = LargeImageList.ImageSize;
            // The image is centred in an ImageSize square. In LargeIcon view it is then moved down
            // by 5 pixels rather than 10, so at bounds (0,0) with matching sizes it lands at
            // (10,5).
            float imgX = bounds.X + ((ImageSize - size.Width) / 2f) + offset;
            if (View == View.LargeIcon) offset -= 5;
            float imgY = bounds.Y + ((ImageSize - size.Height) / 2f) + offset;
            RectangleF rectF = new RectangleF(imgX, imgY, size.Width, size.Height);
            gfs.DrawImage(img, rectF);
            // An image that was not cached beforehand is the one GetSizedImage just added, and it
            // is left undisposed.
            if (cached) img.Dispose();
        }

        private Image GetImage(ListViewItem item)
        {
            // Items not attached to a list view get no image.
            if (item?.ListView == null) return null;
            Image outImg;
            // Lookup order is the scaled copy, then the stored original, then a fresh load. Any
            // new load replaces an original held under the same key before it is scaled and
            // cached.
            if (!LargeImageList.Images.Keys.Contains(item.Text))
            {
                Image prevImage = null;
                if (ImageList.Images.Count > 0)
                {
                    if (ImageList.Images.Keys.Contains(item.Text))
                    {
                        Debug.WriteLine(InvokeRequired);
                        Debug.WriteLine(ImageList.Images.Count);
                        prevImage = ImageList.Images[item.Text];
                    }
                }

                if (prevImage == null)
                {
                    prevImage = LoadImage(item);
                    if (ImageList.Images.Keys.Contains(item.Text))
                    {
                        ImageList.Images.RemoveByKey(item.Text);
                    }

                    ImageList.Images.Add(item.Text, prevImage);
                }

                return GetSizedImage(item, prevImage);
            }

            // The fallbacks below cover a key that is listed but yields no image.
            outImg = LargeImageList.Images[item.Text];
            if (outImg != null) return outImg;
            outImg = ImageList.Images[item.Text];
            if (outImg != null) return GetSizedImage(item, outImg);

            outImg = LoadImage(item);
            ImageList.Images.Add(item.Text, outImg);
            return GetSizedImage(item, outImg);
        }

        private Image LoadImage(ListViewItem item)
        {
            Image outImg = null;

            // A subscriber to OnGetImage that supplies an image takes precedence over the
            // thumbnail file.
            if (OnGetImage != null)
            {
                ItemImageEventArgs ea = new ItemImageEventArgs(item);
                OnGetImage(this, ea);
                if (ea.Image != null) return ea.Image;
            }

            const string ext = ".jpg";
            // The thumbnail is expected at item.Name with its extension changed to .jpg.
            string thumb = Path.ChangeExtension(item.Name, ext);
            if (File.Exists(thumb))
            {
                using (FileStream fs = new FileStream(thumb, FileMode.Open, FileAccess.Read))
                using (Image image = new Bitmap(fs))
                {
                    // Copying into a new Bitmap lets the stream close, so the file is not held
                    // open.
                    outImg = new Bitmap(image);
                }
            }

            // Falls back to a blank 10×10 bitmap, so callers never receive null.
            return outImg ?? new Bitmap(10, 10);
        }

        private Image GetSizedImage(ListViewItem item, Image img)
        {
            // Only the height is compared. A mismatch stretches the image to the full list size
            // without keeping its aspect ratio.
            if (img.Height != LargeImageList.ImageSize.Height)
            {
                Image newImg = new Bitmap(LargeImageList.ImageSize.Width, LargeImageList.ImageSize.Height);
                using (Graphics gfx = Graphics.FromImage(newImg))
                {
                    gfx.PixelOffsetMode = PixelOffsetMode.None;
                    gfx.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gfx.DrawImage(img, 0, 0, newImg.Width, newImg.Height);
                }

                LargeImageList.Images.Add(item.Text, newImg);
                return newImg;
            }
            else
            {
                LargeImageList.Images.Add(item.Text, img);
                return img;
            }
        }

        /// <summary>
        /// Removing both cached copies makes the next draw load the item's image again. If removal
        /// throws, both lists are cleared completely instead.
        /// </summary>
        public void UpdateImage(ListViewItem item)
        {
            BeginUpdate();
            try
            {
                LargeImageList.Images.RemoveByKey(item.Text);
                ImageList.Images.RemoveByKey(item.Text);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                Debug.WriteLine(e);
                Console.WriteLine(e);
                LargeImageList.Images.Clear();
                ImageList.Images.Clear();
            }

            EndUpdate();
        }

        private static void DrawIcon(ListItemWithControls item, Graphics gfs)
        {
            if (item == null) return;

            foreach (ListItemControl itc in item.ItemControls)
            {
                // Each control is drawn with its current image at its own bounds, relative to the
                // list view.
                gfs.DrawImage(itc.CurrentImage, itc.Bounds);
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == User32.WM_ERASEBKGND)
            {
                // Sets the result to 1, the value that reports the background as already erased.
                m.Result = new IntPtr(1);
            }

            // A left click while a hovered item shows an active control selects that item,
            // clearing other selections first if it was not selected, and raises ItemsMenuClick.
            // If the item was already selected, the click is not passed to the base class, so the
            // selection stays as it is.
            if (m.Msg == WM_LBUTTONDOWN && _itemWithMenu != null && ItemsMenuClick != null)
            {
                var controlItem = _itemWithMenu.ItemControls.GetActiveControl(false);
                if (controlItem != null)
                {
                    var isSelected = _itemWithMenu.Selected;
                    if (!isSelected) SelectedItems.Clear();
                    _itemWithMenu.Selected = true;
                    ItemControlEventArgs args = new ItemControlEventArgs(_itemWithMenu, controlItem);
                    ItemsMenuClick(this, args);
                    if (isSelected) return;
                }
            }

            base.WndProc(ref m);

            // After normal painting, the background is painted again on a new Graphics object when
            // a BackgroundImage is set.
            if (m.Msg == User32.WM_PAINT && BackgroundImage != null)
            {
                using (Graphics gfs = CreateGraphics())
                {
                    PaintEventArgs e = new PaintEventArgs(gfs, ClientRectangle);
                    OnPaintBackground(e);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Hover tracking only happens when owner drawing is on. It hit-tests the current
            // cursor position rather than e.Location.
            if (OwnerDraw)
            {
                Point p = PointToClient(Cursor.Position);
                ListViewHitTestInfo info = HitTest(p);
                var hoveredItem = info.Item as ListItemWithControls;

                if (_itemWithMenu != null)
                {
                    var prevItemControl = _itemWithMenu.ItemControls.GetActiveControl(false);

                    // Invalidates the previous control's area so it is redrawn without its hover
                    // state.
                    if (prevItemControl != null) Invalidate(prevItemControl.Bounds);
                    _itemWithMenu = null;
                }

                if (hoveredItem != null)
                {
                    var itmControl = hoveredItem.ItemControls.GetActiveControl(false);

                    // Only an item whose control is active becomes the click target used by
                    // WndProc.
                    if (itmControl != null)
                    {
                        Invalidate(itmControl.Bounds);
                        _itemWithMenu = hoveredItem;
                    }
                }
            }

            base.OnMouseMove(e);
        }
    }
}
