using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>
    /// Represents the function parameter contract.
    /// </summary>
    public interface IFunctionParameter
    {
        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <param name="obj">Data source object.</param>
        /// <returns>Typed value.</returns>
        TypedValue GetParameterValue(ObjVerEx obj);
    }
}
