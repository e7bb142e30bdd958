using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// With a destination, a file copied into that folder; without one, the named object's Java
	/// source, compiled with the target that reaches it.
	/// </summary>
	public class JavaCopyObjectBuildDescription : JavaObjectBuildDescriptionBase
	{
		private string destination;

		public JavaCopyObjectBuildDescription(JavaPlatformBuilder platformBuilder, ObjectReferenceType type, string destination)
			: base(platformBuilder, type)
		{
			this.destination = destination;
			isTarget = destination != null;
		}

		protected override string buildSourceName(string name)
		{
			if (destination == null)
				return base.buildSourceName(name);
			return name;
		}

		protected override string buildTargetName(string name, string targetType)
		{
			if (destination == null)
				return base.buildTargetName(name, targetType);
			return Path.Combine(destination, Path.GetFileName(name));
		}

		/// <summary>
		/// Copies the file, creating the folder first; a file that is its own destination is left
		/// as it is.
		/// </summary>
		public override bool Make(CalledObjectCollection sourcesToInclude)
		{
			if (Path.GetFullPath(SourceName) == Path.GetFullPath(AssemblyName))
				return true;
			Directory.CreateDirectory(Directory.GetParent(Path.GetFullPath(AssemblyName)).FullName);
			platformBuilder.monitor.Msg(2, "Copying: " + SourceName + " to " + AssemblyName, 2, -2);
			File.Copy(SourceName, AssemblyName, true);
			return true;
		}
	}
}
