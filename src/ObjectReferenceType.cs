/*
 * Matched case-insensitively against the first argument of ref_i facts.
 */
namespace EldeRen.Builder
{
	public enum ObjectReferenceType
	{
		Leaf,
		External,
		Copy,
		InnerRef,
		ExternalAssembly
	}
}
