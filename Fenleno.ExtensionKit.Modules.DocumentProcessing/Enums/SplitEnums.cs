namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums
{
    // Split enums, used by Common/BuildPageGroups.cs, Config/RequiredProperties and Config/SaveOptionsConfig.cs.

    /// <summary>
    /// How one fixed split point is given: a number, a number read from a property, or split
    /// instructions parsed from a property's text.
    /// </summary>
    public enum PageSplitValueTypeExt
    {
        Static,
        Dynamic,
        ParseFromProperty
    }

    /// <summary>
    /// Where the value of one split file name parameter comes from.
    /// </summary>
    public enum SplitFileNameParameterType
    {
        Expression,
        Property,
        FromSourceFile
    }

    /// <summary>
    /// The value a FromSourceFile file name parameter takes from the source file or the part.
    /// </summary>
    public enum SourceFileParameterType
    {
        Filename,
        StartPage,
        EndPage,
        Iterator
    }
}
