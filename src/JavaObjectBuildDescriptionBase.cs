using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// Common state for Java descriptions: the platform builder, and the source and class file of
	/// an object, PATHPACK plus its name with "." and "\" as folders.
	/// </summary>
	public abstract class JavaObjectBuildDescriptionBase : ObjectBuildDescription
	{
		protected JavaPlatformBuilder platformBuilder;
		protected ObjectReferenceType type;

		public JavaObjectBuildDescriptionBase(JavaPlatformBuilder platformBuilder, ObjectReferenceType type)
		{
			LoadPlatformInfo(platformBuilder, type);
		}

		public abstract bool Make(CalledObjectCollection sourcesToInclude);

		public override void LoadPlatformInfo(PlatformBuilder platformBuilder, ObjectReferenceType refType)
		{
			this.platformBuilder = (JavaPlatformBuilder)platformBuilder;
			type = refType;
		}

		protected override string buildSourceName(string name)
		{
			return javaFileName(name) + ".java";
		}

		protected override string buildTargetName(string name, string targetType)
		{
			return javaFileName(name) + ".class";
		}

		private string javaFileName(string name)
		{
			return platformBuilder.package + name.Trim().Replace('.', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
		}
	}
}
