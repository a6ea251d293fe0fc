using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Exceptions;

/// <summary>
/// An exception that is thrown when adding a file to an object fails.
/// </summary>
[Serializable]
public class ObjectFileAppendException : Exception
{
	/// <summary>
	/// Constructor for the <see cref="ObjectFileAppendException"/> exception.
	/// </summary>
	public ObjectFileAppendException()
	{
	}

	/// <summary>
	/// Constructor for the <see cref="ObjectFileAppendException"/> exception.
	/// </summary>
	public ObjectFileAppendException(string message) : base(message)
	{
	}

	/// <summary>
	/// Constructor for the <see cref="ObjectFileAppendException"/> exception.
	/// </summary>
	public ObjectFileAppendException(string message, Exception innerException) : base(message, innerException)
	{
	}

	/// <summary>
	/// Constructor for the <see cref="ObjectFileAppendException"/> exception.
	/// </summary>
	protected ObjectFileAppendException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}
