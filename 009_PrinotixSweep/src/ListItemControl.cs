using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Sweep.ScrollControls;
using Prinotix.Sweep.Drawing;

namespace Prinotix.Sweep
{
	/// <summary>
	/// Represents a custom control for <see cref="ListItemWithControls"/>.
	/// </summary>
	public sealed class ListItemControl
	{
		private AnchorStyles _anchor;
		private bool _checked;

		/// <summary>
		/// Initializes a new instance of the <see cref="ListItemControl"/> class.
		/// </summary>
		/// <param name="image">The image.</param>
		public ListItemControl(Icon image) : this(image, null, ItemControlType.Simple, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ListItemControl"/> class.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="type">The <see cref="ItemControlType"/>.</param>
		public ListItemControl(Icon image, ItemControlType type) : this(image, null, type, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ListItemControl"/> class.
		/// </summary>
		/// <param name="image">The image when control is not checked.</param>
		/// <param name="checkedImage">The image when control is checked.</param>
		/// <param name="type">The <see cref="ItemControlType"/>.</param>
		/// <param name="dispayOnlyOnHover">
		/// if set to <c>true</c> when displays only on hover - hover all the row not only the control.
		/// </param>
		public ListItemControl(Icon image, Icon checkedImage, ItemControlType type, bool dispayOnlyOnHover = false) : this(image?.ToBitmap(), checkedImage?.ToBitmap(), type, dispayOnlyOnHover)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ListItemControl"/> class.
		/// </summary>
		/// <param name="image">The image .</param>
		/// <param name="type">The <see cref="ItemControlType"/>.</param>
		/// <param name="dispayOnlyOnHover">
		/// if set to <c>true</c> when displays only on hover - hover all the row not only the control.
		/// </param>
		public ListItemControl(Image image, ItemControlType type, bool dispayOnlyOnHover = false) : this(image, null, type, dispayOnlyOnHover)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ListItemControl"/> class.
		/// </summary>
		/// <param name="image">The image displayed on the control when is unchecked.</param>
		/// <param name="checkedImage">The image displayed on the control when is checked.</param>
		/// <param name="type">The <see cref="ItemControlType"/>.</param>
		/// <param name="dispayOnlyOnHover"></param>
		public ListItemControl(Image image, Image checkedImage, ItemControlType type, bool dispayOnlyOnHover = false)
		{
			Image = image;
			CheckedImage = checkedImage;
			Type = type;
			Background = Color.Empty;
			Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			Width = 14;
			Visible = true;
			DispayOnlyOnHover = dispayOnlyOnHover;
		}

		/// <summary>
		/// Gets the name of the <see cref="ListItemControl"/>.
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the item control type.
		/// </summary>
		public ItemControlType Type
		{
			get;
			private set;
		}

		/// <summary>
		/// Get the <see cref="ListItemWithControls"/> which contains this <see cref="ListItemControl"/>.
		/// </summary>
		public ListItemWithControls Parent
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets a value indicating whether [displays when is not hover the other controls].
		/// The Text and Icon are displayed always.
		/// </summary>
		/// <value>
		///   <c>true</c> if [dispay only on hover]; otherwise, <c>false</c>.
		/// </value>
		public bool DispayOnlyOnHover { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ListItemControl"/> is checked.
		/// </summary>
		public bool Checked
		{
			get
			{
				return _checked;
			}

			set
			{
				_checked = value;

				if (Parent != null)
				{
					if (Parent.ListView != null)
					{
						// Errors from invalidation are swallowed so that setting Checked never
						// throws.
						try
						{
							//The list view may already be gone when exiting.
							Parent.ListView.Invalidate(Parent.Bounds);
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is visible.
		/// </summary>
		public bool Visible
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the background.
		/// </summary>
		/// <value>
		/// The background.
		/// </value>
		public Color Background
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is mouse over.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is mouse over; otherwise, <c>false</c>.
		/// </value>
		public bool IsActive
		{
			get
			{
				return IsMouseOver(false);
			}
		}

		/// <summary>
		/// Gets or sets the anchor of item control..
		/// </summary>
		public AnchorStyles Anchor
		{
			get
			{
				return _anchor;
			}

			set
			{
				if (_anchor == value)
					return;

				_anchor = value;

				// A redraw happens only for a visible control in a live owner-drawn list view.
				if (IsValid())
				{
					Parent.ListView.Invalidate(Parent.Bounds);
					Parent.ListView.Update();
				}
			}
		}

		/// <summary>
		/// Gets the current image.
		/// </summary>
		/// <value>
		/// The current image.
		/// </value>
		public Image CurrentImage
		{
			get
			{
				Image returnImage;

				if (Checked)
				{
					if (CheckedImage != null)
						returnImage = CheckedImage;
					else
						returnImage = Image;
				}
				else
				{
					returnImage = Image;
				}

				// Simple controls and the hovered control draw at full opacity. Others are drawn
				// at 65% opacity.
				if (Type.HasFlag(ItemControlType.Simple) || IsActive)
					return returnImage;
				else
					return ImageUtils.ChangeOpacity(returnImage, 0.65f);
			}
		}

		/// <summary>
		/// Gets or sets the width of <see cref="ListItemControl"/> .
		/// </summary>
		[DefaultValue(14)]
		public int Width { get; set; }

		/// <summary>
		/// Gets the bounds of the <see cref="ListItemControl"/>.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				if (!IsValid())
					return Rectangle.Empty;

				int index = 0;

				// The index counts visible controls with the same anchor that come before this
				// one, which sets its slot on that side.
				foreach (var item in Parent.ItemControls)
				{
					if (item != null && item.Anchor == Anchor)
					{
						if (item == this)
							break;

						if (item.Visible)
							index++;
					}
				}

				// Slot spacing is 8 px for the first and 18 px after that, e.g. index 0 gives 8
				// and index 2 gives 24+20=44.
				int currentMoving = (index + 1) * 8;

				if (index > 0)
					currentMoving = currentMoving + (index * 10);

				Size size = new Size(Width, Width);

				int extraMarginX = 0;
				int extraMarginY = 0;
				int extraMarginCurrentMovingSameSide = 0;

				// Details view shifts the controls by fixed margins.
				if (Parent.ListView.View == View.Details)
				{
					extraMarginX = 12;
					extraMarginY = 6;
					extraMarginCurrentMovingSameSide = 8;
				}

				// Bounds are computed only for a ScrollListView, since ImageSize comes from it.
				// Other list views get an empty rectangle.
				if (!(this.Parent.ListView is ScrollListView listView))
					return Rectangle.Empty;

				int x;

				if (Anchor.HasFlag(AnchorStyles.Right))
				{
					x = Parent.Bounds.X + listView.ImageSize - currentMoving - extraMarginX;
				}
				else
				{
					x = Parent.Bounds.X + currentMoving + 5 - extraMarginCurrentMovingSameSide;
				}

				int y;

				if (Anchor.HasFlag(AnchorStyles.Bottom))
				{
					y = Parent.Bounds.Y + listView.ImageSize - Width;
				}
				else
				{
					y = Parent.Bounds.Y + Width + 5 - 4;
				}

				return new Rectangle(new Point(x, y - extraMarginY), size);
			}
		}

		private Image Image { get; set; }
		private Image CheckedImage { get; set; }

		private bool IsValid()
		{
			if (Visible)
				if (Parent?.ListView != null)
					if (!Parent.ListView.IsDisposed)
						if (Parent.ListView.IsHandleCreated)
							return Parent.ListView.OwnerDraw;

			return false;
		}

		/// <summary>
		/// Determines whether the <see cref="System.Windows.Forms.Control.MousePosition"/> is over this <see cref="ListItemControl"/>.
		/// </summary>
		/// <param name="click">if set to <c>true</c> it's a click.</param>
		/// <returns></returns>
		internal bool IsMouseOver(bool click = false)
		{
			if (!IsValid())
				return false;

			Point mousePoint = Parent.ListView.PointToClient(System.Windows.Forms.Control.MousePosition);

			// A pointer left of or above the list view is treated as outside it.
			if (mousePoint.X < 0 || mousePoint.Y < 0)
				return false;

			ListViewHitTestInfo lvitem = Parent.ListView.HitTest(mousePoint);

			if (lvitem.Item == null || Parent != lvitem.Item)
				return false;

			// Hover-only controls count as active anywhere on their row, but a click must still
			// land inside Bounds.
			if (DispayOnlyOnHover && !click)
				return true;

			return Bounds.Contains(mousePoint);
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public ListItemControl Clone()
		{
			// The clone keeps the images and type but not the hover setting, check state, anchor,
			// width or parent.
			return new ListItemControl(Image, CheckedImage, Type);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return string.Format("ItemControlType: {0} Parent: {1}", Type, Parent);
		}
	}
}
