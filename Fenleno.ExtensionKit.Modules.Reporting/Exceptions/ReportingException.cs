using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Exceptions;

/// <summary>
/// An exception that is thrown when executing a reporting rule fails.
/// </summary>
[Serializable]
public class ReportingException : Exception
{
	/// <summary>
	/// Constructor for the <see cref="ReportingException"/> exception.
	/// </summary>
	public ReportingException()
	{
	}

	/// <summary>
	/// Constructor for the <see cref="ReportingException"/> exception.
	/// </summary>
	public ReportingException(string message) : base(message)
	{
	}

	/// <summary>
	/// Constructor for the <see cref="ReportingException"/> exception.
	/// </summary>
	public ReportingException(string message, Exception innerException) : base(message, innerException)
	{
	}

	/// <summary>
	/// Constructor for the <see cref="ReportingException"/> exception.
	/// </summary>
	protected ReportingException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}
