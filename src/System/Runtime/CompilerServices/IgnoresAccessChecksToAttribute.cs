using System;

#pragma warning disable IDE0130

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices;

/// <summary>
/// This attribute lets the runtime skip access checks against the named assembly, so its non-public
/// members can be used directly. The constructor argument names that assembly.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
// ReSharper disable once InconsistentNaming
internal sealed class IgnoresAccessChecksToAttribute : Attribute
{
    internal IgnoresAccessChecksToAttribute(string assemblyName)
    {
    }
}

#pragma warning restore IDE0130
