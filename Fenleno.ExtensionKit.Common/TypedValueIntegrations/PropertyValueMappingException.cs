using System;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.TypedValueIntegrations
{
	// The mapping exception that Integrations.cs throws.

	/// <summary>
	/// A value could not be mapped to a property value (search failure, unknown property or data type).
	/// </summary>
	[Serializable()]
	public class PropertyValueMappingException : Exception
	{
		public PropertyValueMappingException() : base() { }
		public PropertyValueMappingException(string message) : base(message) { }
		public PropertyValueMappingException(string message, Exception innerException) : base(message, innerException) { }
		public PropertyValueMappingException(MFDataType dataType, Exception innerException)
			: base(string.Format("Error mapping a value of data type {0}.", dataType), innerException) { }
		protected PropertyValueMappingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}
}
