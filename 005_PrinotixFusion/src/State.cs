namespace Prinotix.Fusion
{
	/// <summary>
	/// Panel state reported by SplitContainerAdvanced.ChangeState.
	/// </summary>
	public enum State
	{
		Open,
		Close
	}
}
