/*
 * Describes a C# step that copies one file into a destination folder under its own file name; Make
 * hands the name and its destination path to addFileToCopy and returns what copyFiles returns.
 */
using System.Collections;
using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// A file copied into its destination folder.
	/// </summary>
	public class CSharpCopyObjectBuildDescription : CSharpObjectBuildDescriptionBase
	{
		private string destination;

		public CSharpCopyObjectBuildDescription(Hashtable objCalledInfoStore, CSharpPlatformBuilder platformBuilder, ObjectReferenceType type, string destination)
			: base(objCalledInfoStore, platformBuilder, type)
		{
			this.destination = destination;
			// Always a target, so AssemblyBuilder makes each copy on its own instead of adding it
			// to a caller's sources.
			isTarget = true;
		}

		protected override string buildSourceName(string name)
		{
			return name;
		}

		protected override string buildTargetName(string name, string targetType)
		{
			return Path.Combine(destination, Path.GetFileName(name));
		}

		public override bool Make(CalledObjectCollection sourcesToInclude, string appNameSpace, BuildType assemblyBuildType, string infoFileName)
		{
			addFileToCopy(name, AssemblyName);
			return copyFiles();
		}
	}
}
