/*
 * Base entry of an extraction pipeline: the M-Files class it applies to, which may be left empty,
 * and the extraction model ID, which derived entries such as the Azure pipeline can override.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config
{
  [DataContract]
  public class DocumentAiImlExtractionConfiguration 
  {
    /// <summary>
    /// The M-Files class to extract document class information from.
    /// </summary>
    [DataMember(Order = 1)]
    [JsonConfEditor(Label = "Document class", HelpText = "The M-Files document class for which this model will be used.")]
    [MFClass(Required = false, AllowEmpty = true)]
    public MFIdentifier? Class { get; set; }

    public virtual string? ExtractionModel { get; set; }
  }
}
