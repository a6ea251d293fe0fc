/*
 * Whether an HTTP variable holds one value or an array.
 */
using System;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Variables
{
    #region Enums
    public enum VariableCardinality
    {
        Single = 0,
        Array = 1
    }
    #endregion Enums
}
