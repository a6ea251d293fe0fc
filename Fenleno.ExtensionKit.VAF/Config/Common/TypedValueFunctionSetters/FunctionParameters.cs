/*
 * Base for every parameter set a configured function can take; each subclass turns its configured
 * inputs into a sequence of typed values for a given object.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters
{
    [DataContract]
    public abstract class FunctionParameters
    {
        public abstract IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj);
    }
}
