// Stand-in for the M-Files COM API interface IPropertyValue, which PropertyValue implements: only the members the parts use through it.
namespace MFilesAPI
{
    public interface IPropertyValue { int PropertyDef { get; set; } TypedValue TypedValue { get; set; } }
    public partial class PropertyValue : IPropertyValue { }
}
