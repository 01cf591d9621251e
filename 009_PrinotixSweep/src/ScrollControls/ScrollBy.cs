namespace Prinotix.Sweep.ScrollControls
{
    /// <summary>What made a control scroll.</summary>
    public enum ScrollBy
    {
        Unknown,
        Mouse,
        KeyBoard,
        HScrollBar,
        VScrollBar,
        Programm,
        Resize
    }
}
