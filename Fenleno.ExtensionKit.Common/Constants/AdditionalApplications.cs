using System;

namespace Fenleno.ExtensionKit.Common.Constants;

/// <summary>
/// It is necessary the user add other to .mfplugins file which is included in Plugins folder
/// </summary>
public static class AdditionalApplications
{
    /// <summary>
    /// File names of packages listed in AllApplications.
    /// </summary>
    public const string UiPath = "UI.mfappx";
    public const string ImlPath = "Fenleno.ExtensionKit.DocumentAi.IML.mfappx";

    public static readonly Guid ExtensionKitGuid = Guid.Parse("0c5ecf2d-7f21-4009-8270-bd5f3e3c8d51");
    public static readonly Guid EkDocumentAiImlGuid = Guid.Parse("60772d47-5f8c-4e90-b166-df8ad383c433");
    
    /// <summary>
    /// Must list each package path above.
    /// </summary>
    public static readonly string[] AllApplications = new[]
    {
        UiPath,
        ImlPath
    };
}
