/*
 * Empty, sealed internal attribute with no members, usable only as a marker.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
