namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    // The document processing enums the module's files use from this namespace. The older DocumentApproval copy
    // (Fenleno.ExtensionKit.VAF Config/DocumentApproval/DocumentApproval.cs, namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval)
    // holds the first members of these with the same values; the later members are this module's own.

    public enum Anchor
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        BottomLeft = 3,
        BottomCenter = 4,
        BottomRight = 5
    }

    public enum PageFilter
    {
        All = 0,
        Even = 1,
        Odd = 2,
        First = 3,
        Last = 4
    }

    public enum SignaturePlacement
    {
        Location = 0,
        Placeholder = 1
    }

    public enum SignatureType
    {
        Text = 0,
        Image = 1
    }

    public enum StateActionType
    {
        ConvertToPdf = 0,
        RestoreOriginal = 1,
        AddWatermark = 2,
        AddSignature = 3,
        RemoveWatermark = 4,
        RemoveSignature = 5,
        UndoPdfConversion,
        MergeDocuments,
        UndoMergeDocuments,
        SyncFileNamesWithObjectTitle,
        AddBarcode,
        ReadBarcode,
        AddOrReplaceFile,
        RemoveFile,
        AddBlankPage,
        // Actions whose settings and state actions stand in this part (Factories/StateActionFactory,
        // DocumentProcessingStateActionConfig).
        SplitDocument,
        EncryptFile,
        DecryptFile,
        AddDigitalSignature,
        ConvertToSearchablePdf,
        OpticalTextExtraction
    }

    public enum DocumentInsertLocation
    {
        Start,
        AfterPage,
        End
    }

    public enum MergeMode
    {
        AddToSourceFile,
        CreateNewFileOnSource,
        CreateNewObject
    }

    public enum SplitMode
    {
        Interval,
        FixedPoints
    }

    public enum SaveMode
    {
        SaveAsObjects,
        SaveAsSingleObject,
        SaveToSource,
        Update
    }

    public enum FileActionMode
    {
        AddToCustomObject,
        AddFromCustomObject,
        ReplaceOnCustomObject,
        ReplaceFromCustomObject
    }

    public enum RemoveFileActionMode
    {
        RemoveFromSourceObject,
        RemoveFromCustomObject
    }

    public enum BlankPagePlacement
    {
        Start,
        FirstPage,
        LastPage
    }

    /// <summary>
    /// Barcode symbology; the member name is handed to the barcode library's encode type by name.
    /// </summary>
    public enum SimbologyType
    {
        QR
    }

    public enum PageSelector
    {
        First,
        Last,
        Specify
    }

    public enum PageFilterExt
    {
        First
    }
}
