// ReSharper disable once CheckNamespace
namespace Microsoft.CodeAnalysis
{
	// Define the attribute required to indicate embedded code.
	[EmbeddedAttribute]
	internal sealed class EmbeddedAttribute : System.Attribute
	{
		public EmbeddedAttribute()
		{
		}
	}
}
