/*
 * Declares NullableAttribute and NullableContextAttribute as internal sealed attributes that only
 * store the byte flags passed to their constructors.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// The single-byte constructor wraps its value in a one-element array; the array
        /// constructor stores the given array as it is.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte a) => NullableFlags = new byte[] { a };
        public NullableAttribute(byte[] a) => NullableFlags = a;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Holds the one byte given to the constructor.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte a) => Flag = a;
    }
}
