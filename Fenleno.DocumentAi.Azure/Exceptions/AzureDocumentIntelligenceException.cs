/*
 * Defines this library's exception type with the four usual Exception constructors, all passing
 * straight to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.DocumentAi.Azure.Exceptions
{
	[Serializable()]
	public class AzureDocumentIntelligenceException : Exception
	{
		public AzureDocumentIntelligenceException() : base() { }
		public AzureDocumentIntelligenceException(string message) : base(message) { }
		public AzureDocumentIntelligenceException(string message, Exception inner) : base(message, inner) { }
		/// <summary>
		/// Lets the [Serializable] type be rebuilt by runtime serialization.
		/// </summary>
		protected AzureDocumentIntelligenceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
