/*
 * Two property attributes: one marker that carries no data, and one that carries a single unsigned
 * index exposed as Index.
 */
using System;

using ElleVia.Extensions;

[AttributeUsage(AttributeTargets.Property, Inherited = false)]
internal sealed class AutoLogAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
internal class LayoutIndexAttribute : Attribute
{
    public uint Index { get; }

    public LayoutIndexAttribute(uint index)
    {
        Index = index;
    }
}
