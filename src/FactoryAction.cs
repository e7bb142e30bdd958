/*
 * Compile-and-execute or compile-only, the two actions a factory offers.
 */
namespace EldeRen.Builder
{
	public enum FactoryAction
	{
		CompileAndExecute,
		CompileOnly
	}
}
