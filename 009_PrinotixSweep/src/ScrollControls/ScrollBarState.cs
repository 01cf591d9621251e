namespace Prinotix.Sweep.ScrollControls
{
    /// <summary>
    /// Thumb state. Each value is the colour offset of the thumb from the bar background
    /// (ScrollBarRenderer.DrawThumb), on the scale of the arrow buttons: disabled 20, normal 45, hot 65.
    /// </summary>
    public enum ScrollBarState
    {
        Disabled = 20,
        Normal = 45,
        Hot = 65
    }
}
