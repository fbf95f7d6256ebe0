namespace JALMENIA.SourceControl
{
    /// <summary>
	/// Represents information about one label on the source control server
	/// </summary>
	public class SCLabel
	{
		/// <summary>
		/// Source control path of the label
		/// </summary>
		public readonly string SourceFile;
		/// <summary>
		/// Name of the version stored in label
		/// </summary>
		public readonly string Name;
		/// <summary>
		/// User
		/// </summary>
		public readonly string User;
		/// <summary>
		/// Comments
		/// </summary>
		public readonly string Comment;

        /// <summary>
        /// Stores the four values exactly as passed; nothing is checked, so any field may be null
        /// or empty.
        /// </summary>
        public SCLabel(string sourceFile, string name, string user, string comment)
        {
            this.SourceFile = sourceFile;
            this.Name = name;
            this.User = user;
            this.Comment = comment;
        }
	}

}
