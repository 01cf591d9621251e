namespace Prinotix.Sweep.ScrollControls
{
    /// <summary>Arrow button state; the default value is UpNormal.</summary>
    public enum ScrollBarArrowButtonState
    {
        UpNormal,
        UpActive,
        UpDisabled,
        DownNormal,
        DownActive,
        DownDisabled
    }
}
