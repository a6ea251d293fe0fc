namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    /// <summary>
    /// Types of inputs that inputty can represent.
    /// </summary>
    public enum DynamicParameterType
    {
        /// <summary>
        /// Inputty is an expression of following syntax form:
        /// property_value1_{P#####}+'str':8
        /// Where:
        ///    'property_value1_' <--- constant (must be one beginning couple)
        ///    {P#####} <--- property
        ///    '+' ( or others, not excluded already until first numeric [+-0-9] ) <--- operator once or hundred times between the elements of the formula.
        ///         For now only ++ of strings is allowed. We well support numerics by different design at some other time. 
        ///    ':8':<--- finisher to format the value into length of 8, fill in with white spaces so could be used in aligned / sorted representation of data.
        ///    A special constant exist to present 'pipe':'|' digit, as array of values exist and must be captured into the input.
        /// </summary>
        Expression = 0,

        /// <summary>
        /// Property we already have from the property bag as `evt.DataObject.Properties.GetAnyPropertyAvailable(s);` for static syntax card, if resolution is String.
        /// </summary>
        Property = 1,

        /// <summary>
        /// File that ignores the enablement of read to property value, indicating the 'ready for digest' handling from the custom source (for data intake upon input)
        /// </summary>
        File = 2,

        /// <summary>
        /// Filename that is expected to be either expression or property value, not mixture of both.
        /// </summary>
        Filename = 3,

        /// <summary>
        /// Represents single or multiple email addresses.
        /// The emails are integrated by comma.
        /// </summary>
        EmailAddress = 4
    }
}
