/*
 * Carries a scroll direction and a scroll unit as event data; both are set once in the constructor
 * and are read-only outside the class.
 */
namespace Prinotix.Sweep.ScrollControls
{
    #region

    using System;

    #endregion


    /// <summary>
    /// CustomScrollEventArgs
    /// </summary>
	public class CustomScrollEventArgs : EventArgs
	{
		#region Properties

		public ScrollBy ScrollBy { get; private set; }

		public ScrollDirection ScrollDirection { get; private set; }

		#endregion

		public CustomScrollEventArgs(ScrollDirection scroll, ScrollBy scrollBy)
		{
			ScrollDirection = scroll;
			ScrollBy = scrollBy;
		}
	}
}
