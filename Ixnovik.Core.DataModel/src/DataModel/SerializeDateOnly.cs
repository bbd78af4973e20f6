/*
 * Marker attribute with no members that can only be placed on properties.
 */
using System;

namespace Ixnovik.Core.DataModel
{
	[AttributeUsage(AttributeTargets.Property)]
	public class SerializeDateOnly: Attribute
	{
	}
}
