namespace Prinotix.Sweep.IO.Shell
{
	/// <summary>
	/// Describes name mappings from move/rename operations.
	/// </summary>
	public class NameMapping
	{
		#region Constructors

		/// <summary>
		/// Create a new mapping class.
		/// </summary>
		/// <param name="oldPath">The old path (original).</param>
		/// <param name="newPath">The new path (result).</param>
		public NameMapping(string oldPath, string newPath)
		{
			this.OldPath = oldPath;
			// -1 means the original length is not yet known. Callers set it afterwards through the
			// setter.
			this.OldFileLength = -1;
			this.NewPath = newPath;
		}

		#endregion

		#region Accessors

		/// <summary>
		/// Gets the old file path.
		/// </summary>
		public string OldPath { get; private set; }

		/// <summary>
		/// Gets or sets the file length of the original file.
		/// </summary>
		public long OldFileLength { get; set; }

		/// <summary>
		/// Gets the new file path.
		/// </summary>
		public string NewPath { get; private set; }

		#endregion
	}
}
