// Stand-in for MFiles.VAF.Placeholders.DateContext: a placeholder expansion context of date values (Fenleno.VAF.Helpers).
namespace MFiles.VAF.Placeholders
{
    /// <summary>A placeholder expansion context holding date values.</summary>
    public partial class DateContext : TypedValueContext { }
}
