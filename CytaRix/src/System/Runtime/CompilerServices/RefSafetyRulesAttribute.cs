/*
 * Module-level attribute whose constructor stores the given integer in its Version member.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed partial class RefSafetyRulesAttribute : Attribute
	{
		public RefSafetyRulesAttribute(int version)
		{
			Version = version;
		}
	}
}
