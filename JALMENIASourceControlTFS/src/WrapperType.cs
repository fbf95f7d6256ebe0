namespace JALMENIA.SourceControl.TFS
{
	/// <summary>
	/// Enumeration of reflected TFS types.
	/// </summary>
	internal enum WrapperType
	{
		/// <summary>
		/// Represents Microsoft.TeamFoundation.Client.TeamFoundationServer type,
		/// </summary>
		TeamFoundationServer = 0,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.VersionControlServer type,
		/// </summary>
		VersionControlServer,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.VersionControlLabel type,
		/// </summary>
		VersionControlLabel,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.Workspace type,
		/// </summary>
		Workspace,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.Item type,
		/// </summary>
		Item,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.VersionSpec type,
		/// </summary>
		VersionSpec,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.TeamProject type,
		/// </summary>
		TeamProject,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.ItemSet type,
		/// </summary>
		ItemSet,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.ExtendedItem type,
		/// </summary>
		ExtendedItem,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.LabelResult type,
		/// </summary>
		LabelResult,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.LabelItemSpec type,
		/// </summary>
		LabelItemSpec,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.RecursionType type,
		/// </summary>
		RecursionType,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.DeletedState type,
		/// </summary>
		DeletedState,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.ItemType type,
		/// </summary>
		ItemType,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.LabelChildOption type,
		/// </summary>
		LabelChildOption,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.Changeset type,
		/// </summary>
		Changeset,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.ChangeType type,
		/// </summary>
		ChangeType,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.ItemSpec type,
		/// </summary>
		ItemSpec,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.WorkingFolder type,
		/// </summary>
		WorkingFolder,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.GetStatus type,
		/// </summary>
		GetStatus,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.GetRequest type,
		/// </summary>
		GetRequest,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.GetOptions type,
		/// </summary>
		GetOptions,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.PendingChange type,
		/// </summary>
		PendingChange,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.Change type,
		/// </summary>
		Change,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.Failure type,
		/// </summary>
		Failure,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.LockLevel type,
		/// </summary>
		LockLevel,
		/// <summary>
		/// Represents Microsoft.TeamFoundation.VersionControl.Client.ExceptionEventArgs type,
		/// </summary>
		ExceptionEventArgs
	}
}
