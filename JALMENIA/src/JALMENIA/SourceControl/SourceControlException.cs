/*
 * Defines two exception types that only pass a message, and optionally an inner exception, to
 * Exception. SCNotInstalledException derives straight from Exception, not from
 * SourceControlException.
 */
using System;

namespace JALMENIA.SourceControl
{
	/// <summary>
	/// Summary description for SourceControlException.
	/// </summary>
	public class SourceControlException : Exception
	{
		public SourceControlException(string message, Exception inner) : base(message, inner)
		{
		}
		public SourceControlException(string message) : base(message)
		{
		}
	}

	public class SCNotInstalledException : Exception
	{
		public SCNotInstalledException(string message, Exception inner) : base(message, inner)
		{ }
		public SCNotInstalledException(string message) : base(message)
		{ }
	}
}
