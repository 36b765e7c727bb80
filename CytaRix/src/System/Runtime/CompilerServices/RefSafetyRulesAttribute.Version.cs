/*
 * Declares the readonly integer Version field of the internal RefSafetyRulesAttribute.
 */
namespace System.Runtime.CompilerServices
{
	internal sealed partial class RefSafetyRulesAttribute
	{
		public readonly int Version;
	}
}
