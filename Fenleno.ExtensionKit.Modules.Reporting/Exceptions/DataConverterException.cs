using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Exceptions;

/// <summary>
/// An exception that is thrown when converting data fails.
/// </summary>
[Serializable]
public class DataConverterException : Exception
{
	/// <summary>
	/// Constructor for the <see cref="DataConverterException"/> exception.
	/// </summary>
	public DataConverterException()
	{
	}

	/// <summary>
	/// Constructor for the <see cref="DataConverterException"/> exception.
	/// </summary>
	public DataConverterException(string message) : base(message)
	{
	}

	/// <summary>
	/// Constructor for the <see cref="DataConverterException"/> exception.
	/// </summary>
	public DataConverterException(string message, Exception innerException) : base(message, innerException)
	{
	}

	/// <summary>
	/// Constructor for the <see cref="DataConverterException"/> exception.
	/// </summary>
	protected DataConverterException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}
