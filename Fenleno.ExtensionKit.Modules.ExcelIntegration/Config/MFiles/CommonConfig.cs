/*
 * Configuration contracts that tell how Excel data is matched with target objects, one for row
 * layouts and one for column layouts. In each, Field picks the kind of match. The editor shows
 * Property only when Field is 'Property' and shows the Excel location otherwise. That location is
 * a row number in one contract and a column name in the other.
 */
using System.Linq;
using System.Runtime.Serialization;
using MFilesAPI;
using MFPropertyDef = MFiles.VAF.Configuration.MFPropertyDefAttribute; 
using MFClass = MFiles.VAF.Configuration.MFObjectClassAttribute;
 
using MFObjType = MFiles.VAF.Configuration.MFObjectTypeAttribute;
using MFIdentifier = MFiles.VAF.Configuration.MFIdentifier;
using JsonConfEditor = MFiles.VAF.Configuration.JsonConfEditorAttribute;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles
{
    [DataContract]
    public class RowStatusFieldProperty
    {
        [DataMember(Order = 1, Name = "Field")]
        [JsonConfEditor(IsRequired = true, HelpText = "Status field or property condition. \nChoose whether you want to match data from excel with target objects by status field or by property from row mapping.")]
        public StatusFieldTypeExt Field { get; set; } 
        
        /// <summary>
        /// Starts as an empty identifier instead of null, so it holds a value even when the editor
        /// keeps it hidden.
        /// </summary>
        [DataMember(Order = 2, Name = "Property")]
        [JsonConfEditor(Label = "Property", Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value == 'Property' }")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get; set; } = new MFIdentifier();

        /// <summary>
        /// Shares Order 2 with Property; the two are told apart by their serialized names.
        /// </summary>
        [DataMember(Order = 2, Name = "ExcelRow")]
        [JsonConfEditor(Label = "Excel row", Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value != 'Property' }")]
        public int ExcelRow { get; set; }
    }


    [DataContract]
    public class ColumnStatusFieldProperty
    {
        [DataMember(Order = 1, Name = "Field")]
        [JsonConfEditor(IsRequired = true, HelpText = "Status field or property condition. \nChoose whether you want to match data from excel with target objects by status field or by property from column mapping.")]
        public StatusFieldTypeExt Field { get; set; }
         
        [DataMember(Order = 2, Name = "Property")]
        [JsonConfEditor(Label = "Property", Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value == 'Property' }")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]

        public MFIdentifier Property { get; set; } = new MFIdentifier();

        /// <summary>
        /// Holds a column name, while the row contract holds a numeric row.
        /// </summary>
        [DataMember(Order = 2, Name = "ExcelColumn")]
        [JsonConfEditor(Label = "Excel column name", Hidden = true, ShowWhen = ".parent._children{.key == 'Field' && .value != 'Property' }")]
        public string ExcelColumn { get; set; }
    }
 
}
