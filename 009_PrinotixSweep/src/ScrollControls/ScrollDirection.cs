/*
 * Names the axis a scroll works along, or both axes.
 */
namespace Prinotix.Sweep.ScrollControls
{
    public enum ScrollDirection
    {
        Horizontal,
        Vertical,
        Both
    }
}
