/*
 * Converts object names between the backslash-separated package form and the dotted file-name
 * form, splitting each name with Utils.ParseName.
 */
using System;

using EldeRen.Utils;

namespace EldeRen.Builder
{
	public class CSharpBuilderHelper
	{
		public static string FullnameToFilename (string fullName)
		{
			string packageName;
			string className;
			EldeRen.Utils.Utils.ParseName(fullName.Trim(), out packageName, out className);
			// Double backslashes are replaced first, so each becomes a single dot rather than two.
			packageName = packageName.Replace("\\\\", ".");
			packageName = packageName.Replace("\\", ".");
			return packageName + className;
		}

		/// <summary>
		/// Turns dots and dashes in the package part back into backslashes.
		/// </summary>
		public static string FilenameToFullname (string fileName)
		{
			string packageName;
			string className;
			EldeRen.Utils.Utils.ParseName(fileName.Trim(), out packageName, out className);
			packageName = packageName.Replace('-', '\\');
			packageName = packageName.Replace('.', '\\');
			return packageName + className;
		}
	}
}
