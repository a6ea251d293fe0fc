namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config
{
    // Enums that the rule and action configurations and ExcelIntegrationModule use.

    /// <summary>
    /// Where a rule writes the Excel data: into M-Files objects (Excel2MFilesActions) or into a database
    /// table (Excel2DatabaseActions).
    /// </summary>
    public enum ExcelIntegrationTargetType
    {
        MFiles,
        Database
    }

    /// <summary>
    /// How an action reads the sheet: one cell, or a range read row by row (vertical) or column by
    /// column (horizontal).
    /// </summary>
    public enum ExcelLookupType
    {
        Cell,
        HorizontalRange,
        VerticalRange
    }
}
