using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// Build-wide switches and the up-to-date test.
	/// </summary>
	public static class GxBaseBuilder
	{
		public static bool CompileWithMSBuild;

		/// <summary>
		/// True when target is missing or older than source.
		/// </summary>
		public static bool checkTime(string source, string target)
		{
			return !File.Exists(target) || File.GetLastWriteTime(target) < File.GetLastWriteTime(source);
		}
	}
}
