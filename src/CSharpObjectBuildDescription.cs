/*
 * Builds one C# object. endStateLoad decides whether the object is a target, its calling stub name
 * and its exe or library type, and records an ObjectCalledInfo in the objCalledInfoStore table;
 * that info points at this description's parameter list, which stateLineLoad fills while also
 * queuing web files. Make then writes, for full builds, a generated _CallFactory.cs with one
 * static entry method per called source. It finishes with either a .csproj for MSBuild or a .rsp
 * response file that the platform builder compiles.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;

using EldeRen.Utils;

namespace EldeRen.Builder
{
	public class CSharpObjectBuildDescription : CSharpObjectBuildDescriptionBase
	{
		public CSharpObjectBuildDescription()
		{
		}
		public CSharpObjectBuildDescription(Hashtable objCalledInfoStore, CSharpPlatformBuilder platformBuilder, ObjectReferenceType type)
			: base(objCalledInfoStore, platformBuilder, type)
		{
		}
		
		protected override void endStateLoad(string path, string objType, string id, ObjectNamesStore objNames, MainInfoStore mains,
			string mainType, BuildType assemblyBuildType)
		{
			try
			{			
				// Web and trn objects are always targets, but only other main objects get a
				// calling stub; with no main type the stub is just the source name, e.g. "foo"
				// gives "foo.cs".
				bool isObjectTrg = mains.IsMainObjectByTypeId(objType, id);
				bool isBcObject = false;
				if (isObjectTrg || objType == "web" || objType == "trn")
				{
					this.isTarget = true;
				}
				if (isObjectTrg && objType != "web" && objType != "trn")
				{
					if (mainType != "")
					{
						this.callingStubName = buildStubName(objType, mainType, name);
					}
					else
					{
						this.callingStubName = this.buildSourceName(name);
					}
				}
				else
					this.callingStubName = "";

				// A name ending in "_bc" marks a business component and clears the target flag, as
				// IsRedundancyProc does below.
				if (name.EndsWith("_bc"))
				{
					this.isTarget = false;
					isBcObject = true;
				}
				if (IsRedundancyProc)
					this.isTarget = false;

				// && binds tighter than ||, so a CUTILITY main type yields an exe even when
				// isObjectTrg is false, while CLINE also needs isObjectTrg.
				if (isObjectTrg && (mainType == "CLINE") || (mainType == "CUTILITY"))
					this.targetType = "exe";
				else
					this.targetType = "library";

				// The table is keyed by full name, so an entry already stored for this name is
				// updated in place rather than replaced.
				ObjectCalledInfo objCInfo = (ObjectCalledInfo)objCalledInfoStore[this.FullName];
				if (objCInfo == null)
				{
					objCInfo = new ObjectCalledInfo();
					objCalledInfoStore[this.FullName] = objCInfo ;
				}
				objCInfo.ActionOnCall = FactoryAction.CompileAndExecute;
				// The same precedence applies here: HTTP needs isObjectTrg, while web and trn
				// objects are compile-only regardless.
				if (isObjectTrg && (mainType == "HTTP") || objType == "web" || objType == "trn")
					objCInfo.ActionOnCall = FactoryAction.CompileOnly;
				
				objCInfo.Parms = this.parms;
				objCInfo.isBusinessComponent = isBcObject;
				// Every stub name built here ends in ".cs", so dropping three characters also keys
				// the same info under the stub's bare name, e.g. "main.cs" gives "main".
				if (this.callingStubName.Trim().Length > 0)
					objCalledInfoStore[this.callingStubName.Substring(0, this.callingStubName.Length - 3)] = objCInfo;
			}
			catch
			{
				// Any failure inside, including a bad cast of a stored entry, is rethrown as a
				// plain Exception that names only the path.
				throw new Exception("Failed to load" + path + ".");
			}
		} 

		protected override void stateLineLoad(ArrayList pred, string objType, ObjectBuildDescription obd)
		{	 
			// pred[0] is the predicate name; for parameters, pred[1] holds declaration strings and
			// pred[2] one type list per declaration, and index 0 of both is skipped.
			if (((string)pred[0]) == "obj_parms_i(" && pred.Count > 1)
			{
				ArrayList vars = (ArrayList)pred[1];
				ArrayList types = (ArrayList)pred[2];
				if (vars.Count > 1)
				{
					for (int i = 1; i < vars.Count; i++)
					{
						string s = (string)vars[i];
						// A declaration such as "int count" splits at the first space into type
						// "int" and name "count"; with no space, sp is -1, so the whole string
						// becomes the name and the type is empty. Element 3 of the matching type
						// list gives the direction.
						int sp = s.IndexOf(" ");

						this.parms.Add(new ObjectParm(s.Substring(sp + 1), s.Substring(0, Math.Max(sp, 0)), gxToCsharpIO((string)((ArrayList)types[i])[3] )));
					}
				}
			}

			// In web apps, each trn or web object that is not a business component has its .js
			// file copied to the static path after the build.
			if (platformBuilder.isWebApp)
			{
				if (objType.Equals("trn") || objType.Equals("web"))
				{
					if (!name.EndsWith("_bc"))
						this.addPostBuildReference(references, new ObjectReference(this.name + ".js", platformBuilder.staticPath, ObjectReferenceType.Copy));
				}
			}

			// A user control directory is copied under the static path only when that path is set
			// and is not ".".
			if ((string)pred[0] == "ij_usercontrol_directory_i(" && !string.IsNullOrEmpty(platformBuilder.staticPath) && platformBuilder.staticPath != ".")
			{
				string directory = (string)pred[1];
				this.platformBuilder.CopyFolder(directory, platformBuilder.staticPath + Path.DirectorySeparatorChar + directory, obd);
			}

		}
		/// <summary>
		/// Maps direction words to C# modifiers: "out" stays "out", "inout" becomes "ref", and
		/// anything else becomes empty, meaning by value.
		/// </summary>
		private string gxToCsharpIO(string gxIO)
		{
			if ( gxIO == "out")
				return "out";
			else if ( gxIO == "inout")
				return "ref";
			else
				return "";

		}

		protected override string buildTargetName(string name, string targetType)
		{
			string fn = CSharpBuilderHelper.FullnameToFilename(name.Trim());
			if (targetType == "exe")
				return "bin" + Path.DirectorySeparatorChar + fn + ".exe";
			return "bin" + Path.DirectorySeparatorChar + fn + ".dll";
		}

		protected override string buildTargetRelativeName(string name)
		{
			return CSharpBuilderHelper.FullnameToFilename(name.Trim());
		}

		protected override string buildSourceName(string name)
		{
			return name.Trim() + ".cs";
		}
		/// <summary>
		/// Drops the first character of the class name and keeps the package prefix; when ParseName
		/// finds no package, "amain" gives "main.cs". objType and mainType are not used.
		/// </summary>
		protected override string buildStubName(string objType, string mainType, string name)
		{
			string packageName;
			string className;
			EldeRen.Utils.Utils.ParseName(name, out packageName, out className);
			if (packageName.Length > 0)
				return (packageName + className.Substring(1) + ".cs");
			else
				return (name.Substring(1) + ".cs");
		}
		public override bool Make(CalledObjectCollection sourcesToInclude, string appNameSpace, BuildType assemblyBuildType, string infoFileName)
		{
			// Only full builds regenerate the call factory; other builds delete any leftover
			// factory source and ignore errors from doing so.
			if (assemblyBuildType == BuildType.Full)
			{
				buildCallFactory(this, sourcesToInclude, appNameSpace, assemblyBuildType, infoFileName);
			}
			else
				try
				{
					File.Delete(FullName + "_CallFactory.cs");
				}
				catch
				{
				}

			// With MSBuild the project file is only written, and success is reported without
			// compiling here; otherwise the result comes from platformBuilder.Compile for this
			// object.
			if (GxBaseBuilder.CompileWithMSBuild)
			{
				buildCSproj(this, sourcesToInclude, String.Format("{0}.Common", appNameSpace));
				return true;
			}
			else
			{
				buildRSP(this, sourcesToInclude);
				return platformBuilder.Compile(FullName);
			}
		}

		/// <summary>
		/// Overwrites FullName_CallFactory.cs with usings and an internal ObjectFactory class
		/// holding one static method per entry of sourcesToInclude. Compile-only objects get
		/// Compile_&lt;class&gt;(context); all others get CompileAndExecute_&lt;class&gt;(context,
		/// methodName, ...) with the stored parameters appended as "io type name". The factory
		/// source is then added to sourcesToInclude so the later .rsp or .csproj step compiles it.
		/// </summary>
		private void buildCallFactory(ObjectBuildDescription obj, CalledObjectCollection sourcesToInclude, string appNameSpace, BuildType assemblyBuildType, string infoFileName)
		{
			StreamWriter sw = new StreamWriter(obj.FullName + "_CallFactory.cs", false);
			sw.WriteLine("using System;");
			sw.WriteLine("using System.IO;");
			sw.WriteLine("using EldeRen.Builder;");
			if (appNameSpace.Trim().Length > 0)
				sw.WriteLine("using " + appNameSpace + ";");
			sw.WriteLine("using EldeRen.Metadata;");
			sw.WriteLine("using EldeRen.Http;");
			sw.WriteLine("using EldeRen.Http.Client;");
			sw.WriteLine("using EldeRen.Http.Server;");
			sw.WriteLine("using EldeRen.Application;");
			sw.WriteLine("using EldeRen.Data.ADO;");
			sw.WriteLine("using EldeRen.Utils;");
			sw.WriteLine("using EldeRen.XML;");
			sw.WriteLine("using System.Runtime.Remoting;");
			sw.WriteLine("using System.Runtime.Remoting.Channels;");
			sw.WriteLine("using System.Runtime.Remoting.Channels.Http;");

			sw.WriteLine("internal class ObjectFactory {");
			bool compiledOrExecuted = false;

			foreach (CalledObject calledObject in sourcesToInclude)
			{
				string className = calledObject.ClassName;
				if (calledObject.SourceName == obj.SourceName)
				{
					className = obj.FullName;
				}
				// The object's own source is looked up under its full name, the key endStateLoad
				// used; objects with no stored info get an empty method body, since factoryCall
				// returns at once for null.
				ObjectCalledInfo objInfo = (ObjectCalledInfo)objCalledInfoStore[className];
				ArrayList parms = null;
				if (objInfo != null)
					parms = objInfo.Parms;

				if ((objInfo != null) && (objInfo.ActionOnCall == FactoryAction.CompileOnly))
				{
					sw.Write("   public static void Compile_" + className + "( IGxContext context)");
					compiledOrExecuted = true;
				}
				else
				{
					sw.Write("   public static void CompileAndExecute_" + className + "( IGxContext context, string methodName ");
					if (parms != null)
					{
						foreach (ObjectParm op in parms)
						{
							sw.Write(", " + op.IO + " " + op.Type + " " + op.Name);
						}
					}
					sw.WriteLine(" )");
					compiledOrExecuted = true;
				}
				sw.WriteLine("   {");

				factoryCall(sw, className, objInfo, appNameSpace, assemblyBuildType, infoFileName);
				sw.WriteLine("   }");
			}
			// configure() is emitted only for full builds, the only builds whose method bodies
			// call it. It loads remoting from BuildClient.config when that file exists, and
			// otherwise registers an HTTP channel and the RemotableBuilder client type.
			if (compiledOrExecuted && assemblyBuildType == BuildType.Full)
			{
				sw.WriteLine("   static void configure()");
				sw.WriteLine("   {");
				sw.WriteLine("      if ( RemotingConfiguration.IsWellKnownClientType( \"EldeRen.Builder.RemotableBuilder\", \"GxBaseBuilder\") == null) ");
				sw.WriteLine("      {");
				sw.WriteLine("         if (File.Exists( \"BuildClient.config\"))");
				sw.WriteLine("            RemotingConfiguration.Configure(\"BuildClient.config\");");
				sw.WriteLine("         else");
				sw.WriteLine("         {");
				sw.WriteLine("            ChannelServices.RegisterChannel(new HttpChannel());");
				sw.WriteLine("            RemotingConfiguration.RegisterWellKnownClientType( new WellKnownClientTypeEntry(typeof(EldeRen.Builder.RemotableBuilder), \"http://localhost:8989/RemotableBuilder.rem\"));");
				sw.WriteLine("         }");
				sw.WriteLine("      }");
				sw.WriteLine("   }");
			}
			sw.WriteLine("}");
			sw.Close();
			sourcesToInclude[obj.FullName + "_CallFactory"] = new CalledObject(obj.FullName + "_CallFactory.cs", "");
		}

		private void factoryCall(StreamWriter sw, string objName, ObjectCalledInfo objInfo, string appNameSpace, BuildType assemblyBuildType, string infoFileName)
		{
			if (objInfo == null)
				return;
			ArrayList parms = objInfo.Parms;
			
			// Full builds emit a remote Build call that makes the object as a dll, then, for
			// compile-and-execute objects, reflective execution through ClassLoader.Execute.
			if(assemblyBuildType == BuildType.Full)
			{
				sw.WriteLine("      configure();");
				sw.WriteLine("      new RemotableBuilder().Build( \"" + infoFileName + "\", \"" + objName + "\", \"dll\", 0 );");
				if (objInfo.ActionOnCall == FactoryAction.CompileAndExecute)
				{
					// Out arguments enter the array as type defaults and all others by name, and
					// out and ref values are read back by index afterwards; e.g. (int a, out
					// string b) gives "new object[] {a,"" };" and then "b = (string)(parms[1]);".
					sw.Write("      object[] parms = new object[] {");
					if (parms != null)
					{
						for (int i = 0; i < parms.Count; i++)
						{
							ObjectParm op = (ObjectParm)parms[i];
							if (op.IO == "out")
								sw.Write(defaultValue(op.Type));
							else
								sw.Write(op.Name); 
							if (i + 1 < parms.Count)
								sw.Write(",");
						}
					}
					sw.WriteLine(" };");

					sw.WriteLine("      ClassLoader.Execute(\"" + objName + "\", \"" + appNameSpace + "." + objName + "\", new Object[] {context}, methodName, parms);");
					if (parms != null)
					{
						for (int i = 0; i < parms.Count; i++)
						{
							ObjectParm op = (ObjectParm)parms[i];
							if (op.IO == "out" || op.IO == "ref")
								sw.WriteLine("      " + op.Name + " = (" + op.Type + ")(parms[" + i.ToString() + "]);");
						}
						return;
					}
				}
			}
			else if (objInfo.ActionOnCall == FactoryAction.CompileAndExecute)
			{
				// Other builds call the object directly, e.g. "new foo(context).execute(out b );";
				// compile-only objects get no statement.
				sw.Write("      new " + objName + "(context).execute(");
				if (parms != null)
				{
					for (int i = 0; i < parms.Count; i++)
					{
						ObjectParm op = (ObjectParm)parms[i];
						sw.Write(op.IO + " " + op.Name);
						if (i + 1 < parms.Count)
							sw.Write(",");
					}
				}
				sw.WriteLine(" );");
				return;
			}
		}
		/// <summary>
		/// Gives the literal used for an out argument's initial value: 0 for the listed numeric
		/// types, an empty string for string, false for bool, and null for any other type name.
		/// </summary>
		private string defaultValue(string type)
		{
			switch (type)
			{
				case "short":
				case "int":
				case "long":
				case "double":
				case "decimal":
					return "0";
				case "string":
					return "\"\"";
				case "bool":
					return "false";
				default:
					return "null";
			}
		}
		/// <summary>
		/// The response file holds, in order, compile options copied from &lt;targetType&gt;.bld,
		/// external references, the base builder reference, the output assembly and one source per
		/// line. addOtherBuildOptions must run before the source loop, because it may add sources
		/// to the collection.
		/// </summary>
		private void buildRSP(ObjectBuildDescription obj, CalledObjectCollection sourcesToInclude)
		{
			StreamWriter sw = new StreamWriter(CSharpBuilderHelper.FullnameToFilename(obj.FullName) + ".rsp", false);
			addCompileOptions(obj, sw);
			addOtherBuildOptions(obj, sw, sourcesToInclude);
			addExternalReferences(obj, sw);
			sw.WriteLine("/r:GxBaseBuilder.dll");
			sw.WriteLine("/out:" + obj.AssemblyName);
			foreach (CalledObject calledObject in sourcesToInclude)
			{
				string objName = calledObject.SourceName.Trim();
				if (objName.Length > 0)
					sw.WriteLine(objName);
			}
			sw.Close();
		}

		public static void buildCSProjFromRsp(string appNamespace, ObjectBuildDescription obj, List<string> rspList)
		{
			string projectFile = CSharpBuilderHelper.FullnameToFilename(obj.FullName) + ".csproj";
			// The project is rewritten only when it is missing or when GxBaseBuilder.checkTime
			// says so for the assembly and project file. Sources are every line ending in ".cs" in
			// each existing <name>.rsp, keyed by the line itself, so repeats across files collapse
			// and no common project is referenced.
			if (!File.Exists(projectFile) || GxBaseBuilder.checkTime(obj.AssemblyName, projectFile))
			{
				CalledObjectCollection sourcesToInclude = new CalledObjectCollection();
				foreach (string rspFileName in rspList)
				{
					string rspString = string.Format("{0}.rsp", rspFileName);
					if (File.Exists(rspString))
					{
						foreach (string line in File.ReadAllLines(rspString))
						{
							if (line.EndsWith(".cs"))
							{
								sourcesToInclude[line] = new CalledObject(line, line);
							}
						}
					}
				}
				buildCSproj(obj, sourcesToInclude, string.Empty);
			}
		}

		private static void buildCSproj(ObjectBuildDescription obj, CalledObjectCollection sourcesToInclude, string commonAssembly)
		{
			string itemTemplate = "    <Compile Include = \"{0}\" />";
			System.Text.StringBuilder itemsList = new System.Text.StringBuilder();
			foreach (CalledObject calledObject in sourcesToInclude)
			{
				string objName = calledObject.SourceName.Trim();
				if (objName.Length > 0)
				{
					itemsList.AppendLine(String.Format(itemTemplate, objName));
				}
			}
			// Csproj.template is read from the current folder, and its {Guid}, {CompileItems},
			// {AssemblyName}, {CommonProjectReference} and {OutputType} placeholders are replaced;
			// OutputType is the title-cased target type, e.g. "library" becomes "Library".
			string projTemplate = File.ReadAllText("Csproj.template");
			projTemplate = projTemplate.Replace("{Guid}", "{" + obj.ObjGuid + "}");
			projTemplate = projTemplate.Replace("{CompileItems}", itemsList.ToString());
			projTemplate = projTemplate.Replace("{AssemblyName}", obj.AssemblyShortName);
			if (string.IsNullOrEmpty(commonAssembly))
				projTemplate = projTemplate.Replace("{CommonProjectReference}", string.Empty);
			else
				projTemplate = projTemplate.Replace("{CommonProjectReference}", String.Format("    <ProjectReference Include=\"{0}.csproj\"/>", commonAssembly));
			
			projTemplate = projTemplate.Replace("{OutputType}", System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(obj.TargetType));
			File.WriteAllText(CSharpBuilderHelper.FullnameToFilename(obj.FullName) + ".csproj", projTemplate);
		}

		private void addCompileOptions(ObjectBuildDescription obj, StreamWriter sw)
		{
			platformBuilder.appendFileToStream(sw, obj.TargetType + ".bld");
		}

		private void addOtherBuildOptions(ObjectBuildDescription obj, StreamWriter sw, CalledObjectCollection sourcesToInclude)
		{
			// GxAssemblyInfo.cs and the calling stub source are added only when the
			// strongnamedassembly config option is set; the stub is keyed by its file name and
			// gets its name without ".cs" as the second argument.
			if (this.platformBuilder.bldConfigOptions.ContainsKey("strongnamedassembly"))
			{
				sourcesToInclude["GxAssemblyInfo.cs"] = new CalledObject("GxAssemblyInfo.cs", "");
				if (obj.CallingStubName.Length > 0)
				{
					sourcesToInclude[obj.CallingStubName] = new CalledObject(obj.CallingStubName, obj.CallingStubName.Substring(0, obj.CallingStubName.Length - 3));
				}
			}
		}

		private void addExternalReferences(ObjectBuildDescription obj, StreamWriter sw)
		{
			foreach (ObjectReference objRef in obj.References)
			{
				// Only ExternalAssembly references become /r: lines, resolved under the bin
				// folder.
				if (objRef.Type == ObjectReferenceType.ExternalAssembly)
					sw.WriteLine(String.Format("/r:bin" + Path.DirectorySeparatorChar + "{0}", objRef.Reference));
			}
		}
	}
}
