/*
 * Configuration element that names a lookup or multi-select lookup property. It also sets how a
 * multi-select value is updated, defaulting to Append. This default comes from both the property
 * initializer and the editor setting.
 */
using CsvHelper.Configuration;
using MFiles.VAF.Configuration;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Value;

namespace Fenleno.ExtensionKit.VAF.ObjectCreator.Config
{
    [DataContract]
    public class Reference
    {
        /// <summary>
        /// Optional. Only lookup and multi-select lookup property definitions can be chosen, and an
        /// empty value is accepted, so consumers must handle a null or unset Property.
        /// </summary>
        [DataMember(Order = 1, Name = "Property")]
        [MFPropertyDef(Required = false, Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeLookup, MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup }, AllowEmpty = true)]

        public MFIdentifier Property { get; set; }

        /// <summary>
        /// Determines how values of multi select lookup property are handled.
        /// </summary>
        [DataMember(Order = 2, Name = "MultiSelectLookupBehaviour")]
        [JsonConfEditor(
            DefaultValue = MultiSelectLookupBehaviour.Append,
            Label = "Multi select lookup behaviour",
            HelpText = "If property is multi select lookup, defines how it is updated.",
            IsRequired = false
        )]
        public MultiSelectLookupBehaviour MultiSelectLookupBehaviour { get; set; } = MultiSelectLookupBehaviour.Append;
    }
}
