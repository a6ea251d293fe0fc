namespace Fenleno.WordIntegration.Core.WordWriter
{
    /// <summary>
    /// Where in the Word document a value is written.
    /// </summary>
    public enum WordTarget
    {
        Bookmark,
        Textbox,
        Cell,
        // The configuration (Fenleno.ExtensionKit.Modules.WordWriter InsertMFilesValuesConfig) names a table cell target Cell, the writer
        // (Fenleno.WordIntegration.MFiles MFiles2WordWriter) Table: one target under two names.
        Table = Cell
    }

    /// <summary>
    /// How a value (or a list of values) is laid out in the Word document.
    /// </summary>
    public enum WordFormat
    {
        SimpleWordDocument,
        HorizontalTable,
        VerticalTable,
        UnorderedList,
        NumberedList,
        ExcelDashboard
    }
}
