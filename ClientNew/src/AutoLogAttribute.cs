/*
 * Empty property marker attribute; overriding properties do not inherit it.
 */
using System;

[AttributeUsage(AttributeTargets.Property, Inherited = false)]
internal sealed class AutoLogAttribute : System.Attribute;
