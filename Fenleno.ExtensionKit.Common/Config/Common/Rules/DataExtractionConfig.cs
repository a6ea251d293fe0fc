// The data extraction settings of a file-based rule (Fenleno.ExtensionKit.Modules.XmlProcessing XmlProcessingRule.DataExtraction),
// read in Fenleno.ExtensionKit.Modules.XmlProcessing by XmlProcessingModule.ExecuteDataExtraction, Helpers/XMLProperties and XmlProcessingHelpers.
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Xml;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    /// <summary>
    /// What is read from the XML file: properties and files for the object itself, and objects to create or update.
    /// </summary>
    [DataContract]
    public class DataExtractionConfig
    {
        [DataMember(Order = 1, Name = "SetPropertiesAndFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Set properties and files", HelpText = "Properties and files set on the object from the XML file.")]
        public SetPropertiesAndFiles SetPropertiesAndFiles { get; set; }

        [DataMember(Order = 2, Name = "SaveObjects")]
        [JsonConfEditor(IsRequired = false, Label = "Save objects", ChildName = "Object", HelpText = "Objects created or updated from the XML file.")]
        public IEnumerable<XmlNewObjectRule> SaveObjects { get; set; }
    }
}
