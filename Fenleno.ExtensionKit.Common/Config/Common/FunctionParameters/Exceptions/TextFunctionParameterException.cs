/*
 * Exception type for text function parameter errors; each constructor only forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters.Exceptions
{
    [Serializable]
    public class TextFunctionParameterException : Exception
    {
        #region Constructors
        public TextFunctionParameterException() : base()
        {

        }

        public TextFunctionParameterException(String message) : base(message)
        {

        }

        public TextFunctionParameterException(String message, Exception innerException)
                : base(message, innerException)
        {
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Paired with [Serializable], this lets a serialized instance be rebuilt from
        /// SerializationInfo.
        /// </summary>
        protected TextFunctionParameterException(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }

        #endregion
    }
}
