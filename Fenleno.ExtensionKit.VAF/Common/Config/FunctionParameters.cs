/*
 * Abstract base for a function's parameter set. It turns one object version into the TypedValues
 * the function consumes, in parameter order.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract()]
    public abstract class FunctionParameters
    {
        public abstract IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj);
    }
}
