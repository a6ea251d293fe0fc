// Stand-in for MFilesAPI.TypedValue (continued): IsEmpty (Fenleno.VAF.Helpers).
namespace MFilesAPI
{
    public partial class TypedValue
    {
        /// <summary>True for an uninitialized value and for a NULL (no text, no lookup, no value).</summary>
        public bool IsEmpty() => IsUninitialized() || IsNULL();
    }
}
