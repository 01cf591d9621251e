namespace Prinotix.Sweep
{
	/// <summary>
	/// Provides a value that indicates whether the method is run
	/// within the context of a unit test method.
	/// </summary>
	public static class UnitTestDetector
	{
		static UnitTestDetector()
		{
			// This is always false, since the private setter is used only here.
			IsInUnitTest = false;
		}

		/// <summary>
		/// Gets a value indicating whether the method is running in the context of a unit test.
		/// </summary>
		public static bool IsInUnitTest { get; private set; }
	}
}
