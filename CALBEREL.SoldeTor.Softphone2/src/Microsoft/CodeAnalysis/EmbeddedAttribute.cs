/*
 * Declares an empty sealed attribute class in the Microsoft.CodeAnalysis namespace.
 */
namespace Microsoft.CodeAnalysis
{
	sealed class EmbeddedAttribute : global::System.Attribute
	{
	}
}
