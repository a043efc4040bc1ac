using System;

/// <param name="index">The index of this field in the byte array</param>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
internal class LayoutIndexAttribute(uint index) : System.Attribute
{
    /// <summary>
    /// The zero-based or one-based meaning of the position is up to the reader of this attribute;
    /// at most one is allowed per property.
    /// </summary>
    public uint Index { get; } = index;
}
