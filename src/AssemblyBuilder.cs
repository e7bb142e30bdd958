using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// Drives a build: loads the target and what it references from their state files, makes each
	/// target that is out of date on its platform, then makes the post-build references.
	/// </summary>
	public class AssemblyBuilder
	{
		private ListDictionary vars;
		private short generatorNo;
		private short modelNo;
		private bool isReorg;
		private AssemblyBuilderMonitor monitor;
		private PlatformBuilder platformBuilder;
		private ObjectNamesStore objNames = new ObjectNamesStore();
		private MainInfoStore mains = new MainInfoStore();
		private BuildType buildType;
		private Hashtable builtTargets;
		private ArrayList postBuildReferences;

		/// <summary>
		/// Generators 11 and 12 build Java (12 a web app), any other C# (15 a web app).
		/// </summary>
		public AssemblyBuilder(ListDictionary vars, short generatorNo, short consoleTrace, bool isReorg)
		{
			this.vars = vars;
			this.generatorNo = generatorNo;
			this.isReorg = isReorg;
			monitor = new AssemblyBuilderMonitor(consoleTrace);
			modelNo = Int16.Parse(getenv("MODELNO", "1"));
			if (generatorNo == 11 || generatorNo == 12)
			{
				platformBuilder = new JavaPlatformBuilder(generatorNo, modelNo, getenv("DESTINATIONPATH", ""), getenv("STATICPATH", ""),
					getenv("HELPPATH", ""), getenv("DISTRIBUTEDEXECUTION", "") == "y", getenv("DISTRIBUTEDEXECUTIONWIN", "") == "y",
					getenv("WEBSTATICFILES", ""), getenv("WEBSTATICFILESTRY", ""), getenv("ADDITIONALCLASSES", ""),
					getenv("ADDITIONALFILES", ""), getenv("COMPILEPATH", "." + Path.DirectorySeparatorChar), isReorg, vars, monitor);
			}
			else
			{
				platformBuilder = new CSharpPlatformBuilder(generatorNo, modelNo, vars, monitor);
			}
			GxBaseBuilder.CompileWithMSBuild = getenv("COMPILEWITHMSBUILD", "") == "y";
			loadStores();
		}

		public AssemblyBuilderMonitor Monitor
		{
			get
			{
				return monitor;
			}
		}

		/// <summary>
		/// Builds target; kind "exe" is a full build, any other a partial one.
		/// </summary>
		public bool Build(string target, string kind)
		{
			ObjectBuildDescription obd = loadTarget(target, kind);
			if (!File.Exists(platformBuilder.buildInfoPath("", generatorNo, modelNo, target)) && !File.Exists(obd.SourceName))
			{
				Console.WriteLine("Neither a state file nor a source for " + target + ".");
				return false;
			}
			return build(obd);
		}

		/// <summary>
		/// Builds the developer menu with every object that has a state file.
		/// </summary>
		public bool BuildAllJava(string kind)
		{
			ObjectBuildDescription obd = loadTarget("developermenu", kind);
			foreach (string name in objNames)
			{
				obd.addReference(new ObjectReference(name, ObjectReferenceType.Leaf));
			}
			return build(obd);
		}

		private string getenv(string name, string dflt)
		{
			return PlatformBuilder.getenv(vars, name, dflt);
		}

		/// <summary>
		/// Takes the names of the objects and the mains from every state file of this generator
		/// and model.
		/// </summary>
		private void loadStores()
		{
			string[] affixes = platformBuilder.buildInfoPath("", generatorNo, modelNo, "*").Split('*');
			foreach (string path in Directory.GetFiles(".", affixes[0] + "*" + affixes[1]))
			{
				string name = Path.GetFileName(path);
				name = name.Substring(affixes[0].Length, name.Length - affixes[0].Length - affixes[1].Length);
				ArrayList objFact = null;
				bool isMain = false;
				foreach (ArrayList fact in ObjectBuildDescription.readStateFile(path))
				{
					if ((string)fact[0] == "obj_i(")
						objFact = fact;
					isMain = isMain || (string)fact[0] == "main_i(";
				}
				if (objFact != null)
				{
					objNames.Add(name);
					if (isMain)
						mains.Add((string)objFact[1], (string)objFact[2], name);
				}
			}
		}

		private ObjectBuildDescription loadTarget(string target, string kind)
		{
			buildType = kind == "exe" ? BuildType.Full : BuildType.Partial;
			platformBuilder.buildType = buildType;
			return loadDescription(new ObjectReference(target, ObjectReferenceType.Leaf));
		}

		/// <summary>
		/// The description of a reference, loaded from its state file; none for an external
		/// assembly or an empty name.
		/// </summary>
		private ObjectBuildDescription loadDescription(ObjectReference objRef)
		{
			if (objRef.Reference.Trim() == "" || objRef.Type == ObjectReferenceType.ExternalAssembly)
				return null;
			ObjectBuildDescription obd = platformBuilder.GetNewObjectBuildDescription(objRef.Type, objRef.Arguments);
			obd.load(platformBuilder.buildInfoPath("", generatorNo, modelNo, objRef.Reference), objRef.Reference, objNames, mains, buildType);
			obd.Force = objRef.Force;
			return obd;
		}

		private bool build(ObjectBuildDescription obd)
		{
			builtTargets = new Hashtable();
			postBuildReferences = new ArrayList();
			platformBuilder.StartBuild(obd, mains, isReorg);
			builtTargets[obd.FullName] = obd;
			bool built = buildTarget(obd);
			for (int i = 0; i < postBuildReferences.Count; i++)
			{
				ObjectBuildDescription copy = loadDescription((ObjectReference)postBuildReferences[i]);
				if (copy != null)
					built = buildTarget(copy) && built;
			}
			platformBuilder.EndBuild(obd);
			return built;
		}

		/// <summary>
		/// Makes target with the sources it includes when it or any of them is forced, or when a
		/// source is newer than its assembly.
		/// </summary>
		private bool buildTarget(ObjectBuildDescription target)
		{
			CalledObjectCollection sourcesToInclude = new CalledObjectCollection();
			ArrayList included = new ArrayList();
			bool built = include(target, sourcesToInclude, included);
			bool make = false;
			foreach (ObjectBuildDescription obd in included)
			{
				make = make || obd.Force || GxBaseBuilder.checkTime(obd.SourceName, target.AssemblyName);
			}
			if (make)
				built = platformBuilder.Make(target, sourcesToInclude, getenv("APPNAMESPACE", "")) && built;
			return built;
		}

		/// <summary>
		/// Adds obd's source and, through its references, those of every description it reaches
		/// that is not a target; a reached target is built on its own, once a build.
		/// </summary>
		private bool include(ObjectBuildDescription obd, CalledObjectCollection sourcesToInclude, ArrayList included)
		{
			sourcesToInclude[obd.FullName] = new CalledObject(obd.SourceName, obd.FullName);
			included.Add(obd);
			bool built = true;
			foreach (ObjectReference objRef in obd.References)
			{
				if (objRef.isPostBuild)
				{
					postBuildReferences.Add(objRef);
					continue;
				}
				if (sourcesToInclude[objRef.Reference] != null || builtTargets.Contains(objRef.Reference))
					continue;
				ObjectBuildDescription called = loadDescription(objRef);
				if (called == null)
					continue;
				if (!called.isTarget)
				{
					built = include(called, sourcesToInclude, included) && built;
				}
				else
				{
					builtTargets[called.FullName] = called;
					built = buildTarget(called) && built;
				}
			}
			return built;
		}
	}
}
