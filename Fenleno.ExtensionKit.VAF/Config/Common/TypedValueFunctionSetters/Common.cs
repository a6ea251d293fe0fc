/*
 * Function setters compute a typed value from parameters. These enums pick the function group, the
 * function within that group, and where each parameter's value comes from. DateParameterType keeps
 * ParameterType's numbers for Property and Constant and adds Today and Now for date arithmetic.
 */
using MFilesAPI;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters
{
    public enum DateFunctions
    {
        AddHours = 0,
        AddDays = 1,
        AddMonths = 2,
        AddYears = 3
    }

    public enum DateParameterType
    {
        Property = 0,
        Constant = 1,
        Today = 2,
        Now = 3
    }

    public enum FunctionsGroup
    {
        Text = 0,
        Date = 1,
        Numeric = 2,
        Regex = 3
    }

    public enum NumericFunctions
    {
        Sum = 0,
        Subtract = 1,
        Multiply = 2,
        Divide = 3,
        Average = 4,
        Percent = 5
    }

    public enum ParameterType
    {
        Property = 0,
        Constant = 1
    }

    public enum RegexFunctions
    {
        Extract = 0
    }

    public enum TextFunctions
    {
        Concatenate = 0,
        ToLower = 1,
        ToUpper = 2,
        ToLowerInvariant = 3,
        ToUpperInvariant = 4
    }

    public interface IFunctionParameter
    {
        /// <summary>
        /// Produces this parameter's value as a TypedValue for the object being processed.
        /// </summary>
        TypedValue GetParameterValue(ObjVerEx obj);
    }
}
