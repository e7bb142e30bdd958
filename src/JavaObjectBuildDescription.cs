using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// A Java object compiled with the target that reaches it.
	/// </summary>
	public class JavaObjectBuildDescription : JavaObjectBuildDescriptionBase
	{
		public JavaObjectBuildDescription(JavaPlatformBuilder platformBuilder, ObjectReferenceType type)
			: base(platformBuilder, type)
		{
		}

		/// <summary>
		/// Compiles, in one JAVAC run, the included sources whose files exist; with none there is
		/// nothing to do.
		/// </summary>
		public override bool Make(CalledObjectCollection sourcesToInclude)
		{
			string sources = "";
			foreach (CalledObject calledObject in sourcesToInclude)
			{
				if (File.Exists(calledObject.SourceName))
					sources += " \"" + calledObject.SourceName + "\"";
			}
			if (sources == "")
				return true;
			return platformBuilder.runCompiler(platformBuilder.getenv("JAVAC", "javac"), (platformBuilder.getenv("-classpath", "") + sources).Trim());
		}
	}
}
