namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertMFilesValues
{
    // The enums InsertMFilesValuesConfig.cs uses. The piece InsertMFilesValuesConfig.TextOrProperty.cs declares them too,
    // but it is left out of the build (its class is a thinner other copy of
    // InsertMFilesValuesConfig); the members are the ones the callers use, in the piece's order (its Text is
    // StringAfterExpansion, the name FileAction.cs switches on).

    public enum ValueType
    {
        StringAfterExpansion,
        Lookup
    }

    public enum MultiValueInsert
    {
        First,
        All
    }

    public enum MultiValueItemsInsertAs
    {
        SimpleValue,
        HorizontalTable,
        VerticalTable,
        UnorderedList,
        NumberedList
    }

    public enum MultiValueItemsSort
    {
        ById,
        ByName
    }
}
