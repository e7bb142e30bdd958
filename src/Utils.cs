namespace EldeRen.Utils
{
	public class Utils
	{
		/// <summary>
		/// Splits a name at its last "\", "." or "-"; the package keeps that separator, e.g.
		/// "a\b\C" gives "a\b\" and "C", and a name with no separator has an empty package.
		/// </summary>
		public static void ParseName(string name, out string packageName, out string className)
		{
			int start = name.LastIndexOfAny(new char[] { '\\', '.', '-' }) + 1;
			packageName = name.Substring(0, start);
			className = name.Substring(start);
		}
	}
}
