/*
 * Label that does its own painting. It leaves the background unpainted unless a background image
 * is set, and clears to BackColor inside OnPaint. It draws Image according to DisplayStyle and
 * ImageAlign, then Text with GDI flags built from TextAlign, right-to-left, ellipsis and mnemonic
 * settings. With Underline on, it draws a line under the text: in the text colour when the mouse
 * is over the text area or the control is disabled, otherwise in a muted colour. Mouse enter and
 * leave repaint for that. GetPreferredSize widens for the image and stretches to the parent's
 * inner size when docked to an edge.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
public class Label : System.Windows.Forms.Label
{

    public Label()
    {
        // With mnemonics off, GetFormatFlags adds NoPrefix, so an & in Text is drawn literally.
        UseMnemonic = false;
        UseCompatibleTextRendering = false;
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        TabStop = false;
        _displayStyle = ToolStripItemDisplayStyle.ImageAndText;
    }

    [DefaultValue(false)]
    public new bool UseMnemonic
    {
        get { return base.UseMnemonic; }
        set { base.UseMnemonic = value; }
    }

    [DefaultValue(false)]
    public bool Underline { get; set; }


    private ToolStripItemDisplayStyle _displayStyle;
    [DefaultValue(ToolStripItemDisplayStyle.ImageAndText)]
    public ToolStripItemDisplayStyle DisplayStyle
    {
        get { return _displayStyle; }
        set
        {
            // Setting the same value returns without repainting.
            if (_displayStyle == value)
            {
                return;
            }

            _displayStyle = value;
            Invalidate();
        }
    }

    public override Size GetPreferredSize(Size proposedSize)
    {
        Size size = base.GetPreferredSize(proposedSize);
        if (Image != null)
        {
            // Adds room for the image plus 4 pixels, e.g. a 16-pixel image widens the size by 20.
            size.Width += Image.Width + 4;
        }

        if (Parent != null)
        {
            switch (this.Dock)
            {
                case DockStyle.None:
                    break;
                case DockStyle.Fill:
                    break;
                case DockStyle.Top:
                case DockStyle.Bottom:
                    // Docked top or bottom, the width becomes the parent's inner width: a parent
                    // 200 wide with padding 5 on each side gives 190.
                    size.Width = Parent.Width - (Parent.Padding.Right + Parent.Padding.Left);
                    break;
                case DockStyle.Left:
                case DockStyle.Right:
                    size.Height = Parent.Height - (Parent.Padding.Top + Parent.Padding.Bottom);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        return size;
    }

    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
        // Without a background image nothing is painted here; OnPaint clears to BackColor instead.
        if (BackgroundImage != null)
        {
            base.OnPaintBackground(pevent);
        }
    }
    
    protected override void OnPaint(PaintEventArgs e)
    {
        Rectangle clientRectangle;
        if (Padding != Padding.Empty)
        {
            // Text and image are laid out inside the padding, e.g. width 100 with horizontal
            // padding 10 gives 90.
            clientRectangle = new Rectangle(ClientRectangle.X + Padding.Left, ClientRectangle.Y + Padding.Top, ClientRectangle.Width - Padding.Horizontal, ClientRectangle.Height - Padding.Vertical);
        }
        else
        {
            clientRectangle = ClientRectangle;
        }

        // A transparent back colour skips the clear, so the parent shows through.
        if (BackColor != Color.Transparent && BackgroundImage == null)
        {
            e.Graphics.Clear(BackColor);
        }
        
        Image? image = null;
        // The image is drawn for every DisplayStyle except Text and None.
        if (DisplayStyle != ToolStripItemDisplayStyle.Text && DisplayStyle != ToolStripItemDisplayStyle.None)
        {
            image = Image;
        }

        if (image != null)
        {
            Rectangle imageRectangle;
            // When both alignments are MiddleCenter and there is text, the image is placed at the
            // left of the centred text-plus-image block: width 100, text 40, image 16 gives X =
            // (100 − 56) / 2 − 2 = 20. The size is set only after drawing, to feed the narrowing
            // below.
            if (ImageAlign == TextAlign && ImageAlign == ContentAlignment.MiddleCenter && !string.IsNullOrEmpty(Text))
            {
                Size textSize = TextRenderer.MeasureText(e.Graphics, Text, Font);
                imageRectangle = clientRectangle;
                textSize.Width += image.Width;
                textSize.Height = clientRectangle.Height;
                imageRectangle.X = (clientRectangle.Width - textSize.Width) / 2 - 2;
                VisualStyles.ButtonRenderer.DrawImage(e.Graphics, image, imageRectangle, ContentAlignment.MiddleLeft, Enabled);
                imageRectangle.Size = new Size(image.Width, clientRectangle.Height);
                imageRectangle.Y = (clientRectangle.Height - image.Height) / 2;
            }
            else
            {
                // The computed bounds only feed the narrowing below; the image itself is drawn
                // aligned within the whole padded area.
                imageRectangle = CalcImageRenderBounds(image, clientRectangle, RtlTranslateAlignment(ImageAlign));
                VisualStyles.ButtonRenderer.DrawImage(e.Graphics, image, clientRectangle, ImageAlign, Enabled);
            }

            // Image with no text: nothing more to draw.
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }

            // When image and text share the same alignment, the text area is narrowed by the image
            // width and moved away from the image; narrowing alone keeps right-aligned text clear.
            if (ImageAlign == TextAlign)
            {
                clientRectangle.Width -= imageRectangle.Width;
                switch (ImageAlign)
                {
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        break;
                    default:
                        clientRectangle.X += imageRectangle.Width;
                        break;
                }
            }
        }

        if (string.IsNullOrEmpty(Text))
        {
            return;
        }

        // The background becomes transparent when an image is drawn.
        Color backColor = image == null ? BackColor : Color.Transparent;
        Color textColor;
        if (Enabled)
        {
            textColor = ForeColor;
        }
        else
        {
            // Disabled text gets a colour derived from both ForeColor and BackColor.
            textColor = ColorTheme.GetDisabledColor(ForeColor, BackColor);
        }

        TextRenderer.DrawText(e.Graphics, Text, Font, clientRectangle, textColor, backColor, GetFormatFlags());
        if (Underline == false)
        {
            return;
        }

        // The underline runs from 4 pixels into the text area to 5 pixels before the measured
        // width of the trimmed text, one pixel above the bottom; text 60 wide gives x 4..55 from
        // the left edge.
        Size textSize2 = TextRenderer.MeasureText(Text.Trim(), Font);

        int x1 = clientRectangle.Left + 4;
        int x2 = clientRectangle.Left + textSize2.Width - 5;
        Point p1 = new Point(x1, clientRectangle.Bottom - 1);
        Point p2 = new Point(x2, clientRectangle.Bottom - 1);

        if (Enabled == false)
        {
            using Pen pn = new Pen(textColor);
            e.Graphics.DrawLine(pn, p1, p2);

            return;
        }
        
        // The underline uses full text colour while the mouse is inside the text area, and the
        // muted colour otherwise.
        if (clientRectangle.Contains(PointToClient(MousePosition)))
        {
            using Pen pn = new Pen(textColor);
            e.Graphics.DrawLine(pn, p1, p2);

            return;
        }

        textColor = ColorTheme.GetDisabledColor(ForeColor, BackColor);
        using Pen pn2 = new Pen(textColor);
        e.Graphics.DrawLine(pn2, p1, p2);
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        // Hover only changes the underline colour, so repainting is skipped when there is no
        // underline.
        if (Underline == false)
        {
            return;
        }

        Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (Underline == false)
        {
            return;
        }

        Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
    }
    
    private TextFormatFlags GetFormatFlags()
    {
        // Right-to-left mirrors the alignment before conversion; WordBreak and TextBoxControl are
        // always added.
        TextFormatFlags textFormatFlags = TextFormatFlagsForAlignmentGDI(RightToLeft == RightToLeft.Yes ? RtlTranslateContent(TextAlign) : TextAlign) | TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl;
        if (AutoEllipsis)
        {
            textFormatFlags |= TextFormatFlags.EndEllipsis;
        }

        if (RightToLeft == RightToLeft.Yes)
        {
            textFormatFlags |= TextFormatFlags.RightToLeft;
        }

        // NoPrefix prints & literally; with mnemonics on, HidePrefix hides the underscores only
        // while keyboard cues are off.
        if (UseMnemonic == false)
        {
            textFormatFlags |= TextFormatFlags.NoPrefix;
        }
        else if (ShowKeyboardCues == false)
        {
            textFormatFlags |= TextFormatFlags.HidePrefix;
        }

        return textFormatFlags;
    }
    
    internal static TextFormatFlags TextFormatFlagsForAlignmentGDI(ContentAlignment align)
    {
        return TextFormatFlags.Default | TranslateAlignmentForGDI(align) | TranslateLineAlignmentForGDI(align);
    }
    
    internal static TextFormatFlags TranslateAlignmentForGDI(ContentAlignment align)
    {
        // ContentAlignment values are single bits, so masks test rows and columns: MiddleRight
        // gives VerticalCenter here and Right in the line method, while top or left falls back to
        // Default.
        if ((align & anyBottom) != 0)
        {
            return TextFormatFlags.Bottom;
        }

        if ((align & anyMiddle) == 0)
        {
            return TextFormatFlags.Default;
        }

        return TextFormatFlags.VerticalCenter;
    }
    
    internal static TextFormatFlags TranslateLineAlignmentForGDI(ContentAlignment align)
    {
        if ((align & anyRight) != 0)
        {
            return TextFormatFlags.Right;
        }

        if ((align & anyCenter) == 0)
        {
            return TextFormatFlags.Default;
        }

        return TextFormatFlags.HorizontalCenter;
    }
    
    private const ContentAlignment anyBottom = ContentAlignment.BottomRight | ContentAlignment.BottomCenter | ContentAlignment.BottomLeft;
    private const ContentAlignment anyMiddle = ContentAlignment.MiddleRight | ContentAlignment.MiddleCenter | ContentAlignment.MiddleLeft;
    private const ContentAlignment anyRight = ContentAlignment.BottomRight | ContentAlignment.MiddleRight | ContentAlignment.TopRight;
    private const ContentAlignment anyCenter = ContentAlignment.BottomCenter | ContentAlignment.MiddleCenter | ContentAlignment.TopCenter;
}

}
