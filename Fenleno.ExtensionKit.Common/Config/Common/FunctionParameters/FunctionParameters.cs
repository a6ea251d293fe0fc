/*
 * Abstract base for a group of parameters that turns an object version into the sequence of typed
 * values a function receives.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract]
    public abstract class FunctionParameters
    {
        #region Functionality

        public abstract IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj);

        #endregion Functionality
    }
}
