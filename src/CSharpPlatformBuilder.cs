/*
 * Supplies C# descriptions to a build and makes a target by handing it the build type and the path
 * of its state file. Every description this builder creates gets the same call info store. Compile
 * runs the C# compiler on the response file named after the object. Settings come from the command
 * line options or the environment, and each option is also kept under a lower-cased key.
 */
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// Platform builder for C# output: its descriptions share one call info store, and a target is
	/// compiled through its response file.
	/// </summary>
	public class CSharpPlatformBuilder : PlatformBuilder
	{
		/// <summary>
		/// The one table given to each description made below, so all of them read and add the same
		/// entries.
		/// </summary>
		private Hashtable objCalledInfoStore = new Hashtable();
		private short generatorNo;
		private short modelNo;
		public AssemblyBuilderMonitor monitor;
		public bool isWebApp;
		public string staticPath;
		public Hashtable bldConfigOptions = new Hashtable();

		public CSharpPlatformBuilder(short generatorNo, short modelNo, ListDictionary vars, AssemblyBuilderMonitor monitor)
			: base(vars)
		{
			this.generatorNo = generatorNo;
			this.modelNo = modelNo;
			this.monitor = monitor;
			// AssemblyBuilder sends every generator except 11 and 12 here; 15 is the web case.
			this.isWebApp = generatorNo == 15;
			this.staticPath = getenv("STATICPATH", "");
			foreach (DictionaryEntry option in vars)
			{
				// Keys are lower-cased, so "StaticPath" and "STATICPATH" collide and the later one
				// in vars wins.
				bldConfigOptions[option.Key.ToString().ToLower()] = option.Value;
			}
		}

		public override ObjectBuildDescription GetNewObjectBuildDescription(ObjectReferenceType type, object arguments)
		{
			switch (type)
			{
				case ObjectReferenceType.Copy:
					return new CSharpCopyObjectBuildDescription(objCalledInfoStore, this, type, (string)arguments);
				case ObjectReferenceType.ExternalAssembly:
					// AssemblyBuilder.loadDescription returns null for this type before it asks
					// here.
					return null;
				default:
					return new CSharpObjectBuildDescription(objCalledInfoStore, this, type);
			}
		}

		public override bool Make(ObjectBuildDescription target, CalledObjectCollection sourcesToInclude, string appNameSpace)
		{
			return ((CSharpObjectBuildDescriptionBase)target).Make(sourcesToInclude, appNameSpace, buildType,
				buildInfoPath("", generatorNo, modelNo, target.FullName));
		}

		/// <summary>
		/// Runs CSC on the target's response file.
		/// </summary>
		public bool Compile(string fullName)
		{
			Directory.CreateDirectory("bin");
			// Extra words in the CSC setting go before the "@name.rsp" argument in runCompiler;
			// bin is created first so an /out path under it can be written.
			return runCompiler(getenv("CSC", "csc"), "@" + CSharpBuilderHelper.FullnameToFilename(fullName) + ".rsp");
		}

		public void appendFileToStream(StreamWriter sw, string fileName)
		{
			if (File.Exists(fileName))
			{
				foreach (string line in File.ReadAllLines(fileName))
				{
					sw.WriteLine(line);
				}
			}
		}

		public void CopyFolder(string Src, string Dst, ObjectBuildDescription obd)
		{
			CopyFolder(Src, Dst, obd, "*.*", staticPath, false);
		}
	}
}
