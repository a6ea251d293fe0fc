// Stand-in for the M-Files COM API interface ITypedValue, which TypedValue implements: only the members the parts use through it.
namespace MFilesAPI
{
    public interface ITypedValue { MFDataType DataType { get; } int CompareTo(TypedValue other); }
    public partial class TypedValue : ITypedValue { }
}
