/*
 * Abstract base for the named value storage exceptions. It holds the namespace and value type that
 * derived constructors assign, and it writes both into serialization data.
 */
using System;
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.NamedValueStorage.Exceptions
{
    /// <summary>
    ///     The exception that is thrown when a NVS operation fails.
    /// </summary>
    [Serializable]
    public abstract class NvsOperationException : Exception
    {
        #region Properties

        public string Namespace { get; protected set; }

        public MFNamedValueType Type { get; protected set; }


        /// <summary>
        /// Holds the exception passed to the two-argument constructor, so it is the same object as
        /// InnerException.
        /// </summary>
        public Exception Exception { get; protected set; }

        #endregion

        #region Ctors

        protected NvsOperationException(string message)
            : base(message)
        {
        }

        protected NvsOperationException(string message, Exception e)
            : base(message, e)
        {
            Exception = e;
        }

        protected NvsOperationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Overridden methods

        public override Exception GetBaseException()
        {
            // Returns the directly wrapped exception instead of walking down to the innermost one.
            // With no wrapped exception it falls back to the standard behaviour.
            return Exception ?? base.GetBaseException();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Namespace", Namespace);
            // Type is stored by its enum name, not by its numeric value.
            info.AddValue("Type", Type.ToString());
        }

        #endregion
    }
}
