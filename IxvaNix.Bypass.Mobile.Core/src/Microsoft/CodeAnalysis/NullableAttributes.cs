/*
 * Declares internally the attributes that carry nullable reference annotations in metadata, for
 * frameworks that do not provide them.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Marks a type as embedded in this assembly, so other assemblies do not bind to it.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// A special version of <see cref="NullableAttribute" /> only used for compilation.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter |
        AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One flag per type component, in order; a single-entry array applies its flag to the
        /// whole type.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte e)
        {
            NullableFlags = new byte[] { e };
        }
        public NullableAttribute(byte[] e)
        {
            NullableFlags = e;
        }
    }

    /// <summary>
    /// A special version of <see cref="NullableContextAttribute" /> only used for compilation.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method |
        AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Default nullability for members of the annotated scope that carry no NullableAttribute
        /// of their own.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte e)
        {
            this.Flag = e;
        }
    }
}
