/*
 * Marker attribute with no members for properties; Address and Appointment put it on derived
 * properties.
 */
using System;

namespace Ixnovik.Core.DataModel
{
	[AttributeUsage(AttributeTargets.Property)]
	public class IgnoreSerialization: Attribute
	{
	}
}
