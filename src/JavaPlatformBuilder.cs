/*
 * Java platform builder: StartBuild can force compilation of the objects in the main call tree and
 * adds extra class references. For web or distributed apps it queues post-build copies of static
 * files, config and service files, image lists, and the resource, help and metadata folders into
 * the static and servlet folders. The object list comes from .gxc files under compilePath,
 * filtered against LastCallTree.info, so getMainCallTree must run before isInMainCallTree. Leaf
 * and External references get Java build descriptions; every other type gets a copy description.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;

using EldeRen.Utils;

namespace EldeRen.Builder
{
	public class JavaPlatformBuilder : PlatformBuilder
	{
		protected const string PACKAGE = "PATHPACK";							//.WEB-INF/ (via reorg)
		protected const string CLIENT_CFG = "client.cfg";
		protected const string SERVER_CFG = "server.cfg";
        protected const string MAIN_CALLTREE_FILE = "LastCallTree.info";
        protected const string GXAPPLICATION_CLASSES = "GXApplicationClasses.txt";

		public short generatorNo;
		public short modelNo;

		public bool isWebApp;
		public string destinationPath;
		public string staticPath;
		public string compilePath;
		public string helpPath;
		public bool distributedExecution;
		public bool distributedExecutionWIN;
		public string webStaticFiles;
		public string webStaticFilesTry;
		public string additionalClasses;
		public string additionalFiles;
		public string package;
		public AssemblyBuilderMonitor monitor;
		public string strSynchronize;
        public Hashtable CursorClases = new Hashtable();
        private string[] callTreeElements;
        public bool forceCopy = true;

		public JavaPlatformBuilder(short generatorNo, short modelNo, string destinationPath, string staticPath,
			string helpPath, bool distributedExecution, bool distributedExecutionWIN, string webStaticFiles,
			string webStaticFilesTry, string additionalClasses, string additionalFiles, string compilePath,
			bool isReorg,   ListDictionary vars, AssemblyBuilderMonitor monitor)
			: base(vars)
		{
			this.generatorNo = generatorNo;
			this.modelNo = modelNo;
			// Generator 12 counts as a web app only outside reorganization.
			this.isWebApp = (generatorNo == 12) && !isReorg;
			this.destinationPath = destinationPath;
			this.staticPath = staticPath;
			this.helpPath = helpPath; 
			this.distributedExecution = distributedExecution;
			this.distributedExecutionWIN = distributedExecutionWIN;
			this.webStaticFiles = webStaticFiles;
			this.webStaticFilesTry = webStaticFilesTry;
			this.additionalClasses = additionalClasses;
			this.additionalFiles = additionalFiles;
			this.compilePath = compilePath;
			this.monitor = monitor;
			// The package prefix comes from PATHPACK through getenv, empty by default, and is
			// prepended to the config and class file names below.
			this.package = getenv(PACKAGE, "");
		}

		public override ObjectBuildDescription GetNewObjectBuildDescription(ObjectReferenceType type, object arguments)
		{
			switch (type)
			{
				case ObjectReferenceType.Leaf:
				case ObjectReferenceType.External:
					return new JavaObjectBuildDescription(this, type);
				default:
					// arguments must be a string or null here, or the cast throws.
					return new JavaCopyObjectBuildDescription(this, type, (string)arguments);
			}
		}

		public override bool Make(ObjectBuildDescription target, CalledObjectCollection sourcesToInclude, string appNameSpace)
		{
			return ((JavaObjectBuildDescriptionBase)target).Make(sourcesToInclude);
		}

		public override void StartBuild(ObjectBuildDescription obd, MainInfoStore mainInfo, bool isReorg)
		{
			base.StartBuild(obd, mainInfo, isReorg);

			// SYNCHRONIZEALL=y skips the forced compile list and sets forceCopy false for the
			// copies that take it; any other value forces this object and adds the compiled
			// objects found in the call tree.
			strSynchronize = Environment.GetEnvironmentVariable("SYNCHRONIZEALL");
			if (strSynchronize == "y")
			{
				forceCopy = false;
			}
			else
			{
				obd.Force = true;
				addObjectToCompile(obd, mainInfo, isReorg);
			}

			// Split returns at least one entry, so an empty additionalClasses still adds one Leaf
			// reference with an empty name.
			string[] addCLASSES = additionalClasses.Split(';');
			foreach (string c in addCLASSES)
			{
				obd.addReference(new ObjectReference(c, ObjectReferenceType.Leaf));
			}

			if (isWebApp || distributedExecution)
			{
				string[] ws = webStaticFiles.Split(';');
				if (staticPath.Equals(""))
				{
					Console.WriteLine("WARNING: You must set the 'Static content directory seen from client' property");
				}
				else
				{
					foreach (string w in ws)
					{
                        obd.addPostBuildReference(new ObjectReference(w, staticPath, ObjectReferenceType.Copy));		// Just copy
					}
				}
				// Optional static files are queued only if they exist at this point.
				ws = webStaticFilesTry.Split(';');
				if (!staticPath.Equals(""))
				{
					foreach (string w in ws)
					{
						if (File.Exists(w))
						{
							obd.addPostBuildReference(new ObjectReference(w, staticPath, ObjectReferenceType.Copy));		// To make, just copy
						}
					}
				}

				if (destinationPath.Equals(""))
				{
					Console.WriteLine("WARNING: You must set the 'Servlet directory' property");
				}
				else
				{
					// Web apps get client.cfg, GXApplicationClasses.txt if present, and every
					// *.services file under the current folder, placed under destinationPath plus
					// the package prefix; other apps get server.cfg and each additional class's
					// .class file.
					if (isWebApp)
					{
                        obd.addPostBuildReference(new ObjectReference(package + CLIENT_CFG, destinationPath, ObjectReferenceType.Copy), forceCopy);		// To make, just copy
                        if (File.Exists(package + GXAPPLICATION_CLASSES))
                        {
                            obd.addPostBuildReference(new ObjectReference(package + GXAPPLICATION_CLASSES, destinationPath, ObjectReferenceType.Copy), forceCopy);		// To make, just copy
                        }
						foreach (string serviceFile in Directory.GetFiles(".", "*.services", SearchOption.AllDirectories))
						{
							obd.addPostBuildReference(new ObjectReference(serviceFile, destinationPath + package, ObjectReferenceType.Copy), forceCopy);		// To make, just copy
						}
					}
					else
					{
						obd.addPostBuildReference(new ObjectReference(package + SERVER_CFG, destinationPath, ObjectReferenceType.Copy), forceCopy);		// To make, just copy
						foreach (string c in addCLASSES) // This shouldn't be done, but we can't be sure of the packages where the classes are
						{
							obd.addPostBuildReference(new ObjectReference(package + c + ".class", destinationPath, ObjectReferenceType.Copy));
						}
					}

					foreach (string aF in additionalFiles.Split(';'))
					{
						obd.addPostBuildReference(new ObjectReference(aF, destinationPath, ObjectReferenceType.Copy));		// Just copy
					}
				}
				// path is the folder where the package's Images.txt would sit; the file itself
				// need not exist.
				FileInfo packageImages = new FileInfo(Path.Combine(Path.Combine(".", package), "Images.txt"));
                String path = packageImages.DirectoryName;

                foreach (String fullName in Directory.GetFiles(".", "*Images.txt", SearchOption.AllDirectories))
                {
                    FileInfo file = new FileInfo(fullName);
                    // Image lists found elsewhere are gathered into that folder, overwriting
                    // existing copies; names starting with "Images" are skipped, and copy failures
                    // are only printed.
                    if (!file.Name.StartsWith("Images") && !file.DirectoryName.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            File.Copy(fullName, Path.Combine(path, file.Name), true);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }
				foreach (string imagesFile in Directory.GetFiles(Path.Combine(".", package), "*Images.txt"))
				{
					obd.addPostBuildReference(new ObjectReference(imagesFile, destinationPath, ObjectReferenceType.Copy));		// To make, just copy
					// The prefix before "Images.txt" names the resource folder, e.g.
					// "SalesImages.txt" gives "Sales" and copies "SalesResources" to
					// staticPath\SalesResources.
					string tablePrefix = new FileInfo(imagesFile).Name.Replace("Images.txt", "");
					CopyFolder(tablePrefix + "Resources", staticPath + Path.DirectorySeparatorChar + tablePrefix + "Resources", obd, forceCopy);
				}
				// Any error while copying Help is ignored.
				try
				{
					if (Directory.Exists("Help"))
						CopyFolder("Help", staticPath + Path.DirectorySeparatorChar + helpPath, obd);
				}
				catch
				{
				}
				try
				{
					if (Directory.Exists("gxmetadata"))
					{
						// Metadata goes one level above the classes folder, so "WEB-INF/classes/"
						// is removed from the destination.
						string metadataPath = destinationPath.Replace("WEB-INF" + Path.DirectorySeparatorChar + "classes" + Path.DirectorySeparatorChar, "");
						CopyFolder("gxmetadata", metadataPath + Path.DirectorySeparatorChar + "gxmetadata", obd, "*.*", metadataPath, true);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
		}

		public void addObjectToCompile(ObjectBuildDescription obd, MainInfoStore mainInfo, bool isReorg)
		{
			getMainCallTree(isReorg);
			string obj;
			// Object names are .gxc file names with this prefix and the extension removed, e.g.
			// compilePath "c\", generator 12, model 3 and "c\compile12_3_foo.gxc" give "foo";
			// files for other generators or models lack the prefix and are skipped.
			string compileFilePrefix = compilePath + "compile" + this.generatorNo.ToString() + "_" + this.modelNo.ToString() + "_";
			foreach (string gxcFile in Directory.GetFiles(this.compilePath, "*.gxc"))
			{
				if (gxcFile.Contains(compileFilePrefix))
				{
					obj = gxcFile.Remove(gxcFile.LastIndexOf(".gxc")).Replace(compileFilePrefix, "");
					if (isInMainCallTree(obj, mainInfo))
					{
						// Each match is added as an InnerRef reference with no path.
						obd.addReference(new ObjectReference(obj, null, ObjectReferenceType.InnerRef, true));
					}
				}
			}
		}

		private void getMainCallTree(bool isReorg)
		{
			// During reorganization, or without the call tree file, the list is empty, so no
			// compiled objects are added.
			if (File.Exists(MAIN_CALLTREE_FILE) && !isReorg)
			{
                callTreeElements = File.ReadAllLines(MAIN_CALLTREE_FILE);
			}
			else
			{
				callTreeElements = new string[0];
			}
		}

		/// <summary>
		/// A name matches a call tree line in three cases: the line, with dots turned to
		/// backslashes and lowercased, resolves to a main whose dotted name equals it; the name
		/// starts with the lowercased line; or, for sdsvc names, the name without "sdsvc_" contains
		/// the line.
		/// </summary>
		private bool isInMainCallTree(string compileFile, MainInfoStore mainInfo)
		{
			string mainFullname;
			foreach (string line in callTreeElements)
			{
				mainFullname = mainInfo.GetMainName(line.Replace('.', '\\').ToLower());
				if (mainFullname != null && mainFullname.Replace('\\', '.').Equals(compileFile))
				{
					return true;
				}
				if (compileFile.StartsWith(line.ToLower()))
				{
					return true;
				}
				if (compileFile.StartsWith("sdsvc") || compileFile.Contains(".sdsvc_"))
				{
					if (compileFile.Replace("sdsvc_", "").Contains(line.ToLower()))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Both shorter overloads copy with the "*.*" pattern relative to staticPath; this one
		/// passes false for copyOnlyChanged.
		/// </summary>
		public void CopyFolder(string Src, string Dst, ObjectBuildDescription obd)
		{
			CopyFolder(Src, Dst, obd, false);
		}

		public void CopyFolder(string Src, string Dst, ObjectBuildDescription obd, bool copyOnlyChanged)
		{
			CopyFolder(Src, Dst, obd, "*.*", this.staticPath, copyOnlyChanged);
		}

		public override void EndBuild(ObjectBuildDescription obd)
		{
			base.EndBuild(obd);
		}

		/// <summary>
		/// E.g. statePath "s\", generator 11, model 2 and name "a\b" give "s\state11_2_a.b.ari".
		/// </summary>
		internal override string buildInfoPath(string statePath, short generatorNo, short modelNo, string name)
		{
			return statePath + "state" + generatorNo.ToString() + "_" + modelNo.ToString() + "_" + name.Replace('\\', '.') + ".ari";
		}
	}
}
