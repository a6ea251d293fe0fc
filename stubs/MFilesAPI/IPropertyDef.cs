// Stand-in for the M-Files COM API interface IPropertyDef, which PropertyDef implements: only the members the parts use through it.
namespace MFilesAPI
{
    public interface IPropertyDef { int ID { get; set; } MFDataType DataType { get; set; } int ValueList { get; set; } }
    public partial class PropertyDef : IPropertyDef { }
}
