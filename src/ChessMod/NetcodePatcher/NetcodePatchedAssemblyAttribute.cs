/*
 * Defines a marker attribute that carries no data and can be applied only to assemblies.
 */
using System;

namespace ChessMod.NetcodePatcher;

[AttributeUsage(AttributeTargets.Assembly)]
internal class NetcodePatchedAssemblyAttribute : Attribute
{
	internal NetcodePatchedAssemblyAttribute()
	{
	}
}
