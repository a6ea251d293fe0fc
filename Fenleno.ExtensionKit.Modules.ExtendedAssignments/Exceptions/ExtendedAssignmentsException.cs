/*
 * Provides a module-specific exception type with the standard constructors, so callers can catch
 * this module's failures separately from other exceptions.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.ExtendedAssignments.Exceptions
{
    [Serializable]
    public class ExtendedAssignmentsException : Exception
    {
        public ExtendedAssignmentsException()
        { }
        public ExtendedAssignmentsException( string message ) : base( message )
        { }
        public ExtendedAssignmentsException( string message, Exception innerException ) : base( message, innerException )
        { }

        /// <summary>
        /// Used when a serialized instance is restored.
        /// </summary>
        protected ExtendedAssignmentsException( SerializationInfo info, StreamingContext context ) : base( info, context )
        { }
    }
}
