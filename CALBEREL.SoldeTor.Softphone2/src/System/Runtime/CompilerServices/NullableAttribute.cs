namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Declared in this assembly under the runtime namespace so the compiler can emit nullability
	/// annotations.
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Class |
		AttributeTargets.Event |
		AttributeTargets.Field |
		AttributeTargets.GenericParameter |
		AttributeTargets.Parameter |
		AttributeTargets.Property |
		AttributeTargets.ReturnValue,
		AllowMultiple = false,
		Inherited = false)]
	sealed class NullableAttribute : global::System.Attribute
	{
		/// <summary>
		/// One flag per type position; the single-byte constructor applies one flag to the whole
		/// type.
		/// </summary>
		public readonly byte[] NullableFlags;

		/// <summary> Initializes the attribute with a single byte </summary>

		public NullableAttribute(byte a) { NullableFlags = new byte[] { a }; }



		/// <summary> Initializes the attribute with an array of bytes </summary>

		public NullableAttribute(byte[] a) { NullableFlags = a; }
	}
}
