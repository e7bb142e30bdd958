/*
 * Full or Partial; AssemblyBuilder picks Full only for kind "exe".
 */
namespace EldeRen.Builder
{
	public enum BuildType
	{
		Full,
		Partial
	}
}
