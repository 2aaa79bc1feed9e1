/*
 * Declares two empty internal attribute types that the C# compiler recognizes by their full names.
 */
namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : System.Attribute
	{
	}
}
namespace System.Runtime.CompilerServices
{
	internal sealed class IsReadOnlyAttribute : Attribute
	{
	}
}
