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
        Table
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
