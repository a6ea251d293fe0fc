/*
 * Maps one Excel column, named by its header text and stored under the key "ExcelColumn", to
 * M-Files through the settings inherited from ExcelToMfMappingBase.
 */
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles.ColumnMappings
{
    [DataContract]
    public class ExcelColumn2MFMapping : ExcelToMfMappingBase
    {   
        [System.Runtime.Serialization.DataMember(Order = 1, Name = "ExcelColumn")]
        [global::MFiles.VAF.Configuration.JsonConfEditor(Label = "Excel column name", Hidden = false)]
        public string ExcelColumn { get; set; }
    }
}
