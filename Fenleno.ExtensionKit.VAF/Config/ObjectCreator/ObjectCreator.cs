/*
 * Object creator choices: create manually or from a template, continue or suspend the transaction
 * on an error, and use a fixed template or one referenced from the source.
 */
namespace Fenleno.ExtensionKit.VAF.Config.ObjectCreator
{
    #region Enums
    public enum CreateType
    {
        Manual = 0,
        FromTemplate = 1
    }

    public enum ErrorHandlingBehaviour
    {
        Continue = 0,
        SuspendTransaction = 1
    }

    public enum TemplateType
    {
        StaticObject = 0,
        ReferenceOnSource = 1
    }
    #endregion Enums
}
