/*
 * End-to-end tests of C# builds for generator 15, model 1. Each test writes state files and
 * sources into a ModelFolder and runs a build through it. It then checks the response file, the
 * compiled program, the written call factory or project, or the copied files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class CSharpTests
	{
		/// <summary>
		/// aFoo is a command-line main calling aBar, whose parameters are inout, out and in;
		/// running aFoo prints "sum 4" since a = 1 + 3 and b = "sum ".
		/// </summary>
		private static ModelFolder mainAndProcedure()
		{
			ModelFolder model = new ModelFolder("model");
			foreach (string file in new string[] { "exe.bld", "library.bld", "Csproj.template" })
			{
				File.Copy(Path.Combine(ModelFolder.Repo, "src", file), file);
			}
			File.Copy(Path.Combine(AppContext.BaseDirectory, "GxBaseBuilder.dll"), "GxBaseBuilder.dll");
			model.Write("state15_1_aFoo.ari", "obj_i(prc, 1).\nmain_i('CLINE').\nref_i(leaf, aBar).\n",
				"state15_1_aBar.ari", "obj_i(prc, 2).\nobj_parms_i(['int a', 'string b', 'int c'], [[a, int, inout], [b, string, out], [c, int, in]]).\n",
				"aFoo.cs", "class aFoo { static void Main() { int a = 1; string b; new aBar().execute(ref a, out b, 3); System.Console.Write(b + a); } }",
				"aBar.cs", "class aBar { public void execute(ref int a, out string b, int c) { a += c; b = \"sum \"; } }");
			return model;
		}

		private static string run(string program, string arguments)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
			startInfo.RedirectStandardOutput = true;
			using (Process process = Process.Start(startInfo))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				// Output is the failure message, so a non-zero exit shows what the program
				// printed.
				Assert.True(process.ExitCode == 0, output);
				return output;
			}
		}

		[Fact]
		public void PartialBuildCompilesTheMainWithWhatItCalls()
		{
			using (ModelFolder model = mainAndProcedure())
			{
				// The empty aFoo_CallFactory.cs must be gone after a partial build; aLib is a main
				// whose main type is empty.
				model.Write("aFoo_CallFactory.cs", "", "state15_1_aLib.ari", "obj_i(prc, 3).\nmain_i('').\nobj_parms_i(['x'], [[x, int, in]]).\n", "aLib.cs", "class aLib { }");
				Assert.True(model.Build(15, "aFoo", "dll"), model.Output);
				// aBar is no target, so its source is compiled into aFoo's executable rather than
				// on its own.
				Assert.Equal(new string[] { "/target:exe", "/nologo", "/r:System.Runtime.Remoting.dll", "/r:GxBaseBuilder.dll",
					"/out:bin/aFoo.exe", "aFoo.cs", "aBar.cs" }, File.ReadAllLines("aFoo.rsp"));
				Assert.False(File.Exists("aFoo_CallFactory.cs"));
				Assert.Equal("sum 4", run("mono", "bin/aFoo.exe"));
				// Nothing is newer than bin/aFoo.exe now, so the next build makes nothing and
				// writes no response file.
				File.Delete("aFoo.rsp");
				Assert.True(model.Build(15, "aFoo", "dll"));
				Assert.False(File.Exists("aFoo.rsp"));
				// A broken aBar.cs is newer than the exe, so aFoo is remade and the failing
				// compile makes Build return false.
				model.Write("aBar.cs", "class aBar {");
				Assert.False(model.Build(15, "aFoo", "dll"));
				// A main with an empty main type still yields bin/aLib.dll.
				Assert.True(model.Build(15, "aLib", "dll"), model.Output);
				Assert.True(File.Exists("bin/aLib.dll"));
			}
		}

		[Fact]
		public void FullBuildWritesTheCallFactory()
		{
			using (ModelFolder model = mainAndProcedure())
			{
				// Each .bld file gets the path of stubs/Runtime.cs as an extra line, so a full
				// build's factory compiles against the types it names.
				string stub = Path.Combine(ModelFolder.Repo, "stubs", "Runtime.cs") + "\n";
				File.AppendAllText("exe.bld", stub);
				File.AppendAllText("library.bld", stub);
				model.Write("state15_1_aWeb.ari", "obj_i(web, 4).\n", "aWeb.cs", "class aWeb { }");
				// aWeb, of object type web, becomes a further leaf of aFoo.
				File.AppendAllText("state15_1_aFoo.ari", "ref_i(leaf, aWeb).\n");
				Assert.True(model.Build(15, "aFoo", "exe"), model.Output);
				string factory = File.ReadAllText("aFoo_CallFactory.cs");
				// The signature follows aBar's parameter list: ref for inout, out for out, plain
				// for in.
				Assert.Contains("public static void CompileAndExecute_aBar( IGxContext context, string methodName , ref int a, out string b,  int c )", factory);
				// b goes in as "" since it is out; after the call a and b are read back from
				// parms, while c, input only, is not.
				Assert.Contains("object[] parms = new object[] {a,\"\",c };", factory);
				Assert.Contains("      a = (int)(parms[0]);\n      b = (string)(parms[1]);\n   }", factory);
				Assert.Contains("aFoo_CallFactory.cs", File.ReadAllLines("aFoo.rsp"));
				Assert.Contains("public static void Compile_aWeb( IGxContext context)", File.ReadAllText("aWeb_CallFactory.cs"));
			}
		}

		[Fact]
		public void MSBuildWritesTheProjectInstead()
		{
			using (ModelFolder model = mainAndProcedure())
			{
				// Extra arguments are name and value pairs; COMPILEWITHMSBUILD=y writes
				// aFoo.csproj instead of compiling, and APPNAMESPACE names the App.Common project
				// it references.
				Assert.True(model.Build(15, "aFoo", "dll", "COMPILEWITHMSBUILD", "y", "APPNAMESPACE", "App"));
				string project = File.ReadAllText("aFoo.csproj");
				Assert.Contains("<Compile Include = \"aBar.cs\" />", project);
				Assert.Contains("<AssemblyName>aFoo</AssemblyName>", project);
				Assert.Contains("<OutputType>Exe</OutputType>", project);
				Assert.Contains("<ProjectReference Include=\"App.Common.csproj\"/>", project);
				Assert.False(File.Exists("bin/aFoo.exe"));
				// run asserts a zero exit, so the written project must build.
				run("dotnet", "build aFoo.csproj");
			}
		}

		[Fact]
		public void ProjectFromResponseFilesIsWrittenWhenMissingOrOlder()
		{
			using (ModelFolder model = mainAndProcedure())
			{
				model.Write("one.rsp", "/out:x.exe\naFoo.cs\n", "two.rsp", "aBar.cs\naFoo.cs\n");
				ObjectBuildDescription obd = new CSharpPlatformBuilder(15, 1, new ListDictionary(), null).GetNewObjectBuildDescription(ObjectReferenceType.Leaf, null);
				obd.load("state15_1_aFoo.ari", "aFoo", new ObjectNamesStore(), new MainInfoStore(), BuildType.Partial);
				// Sources from both response files are merged in order without duplicates and "/"
				// options are skipped: aFoo.cs from one, then aBar.cs from two.
				CSharpObjectBuildDescription.buildCSProjFromRsp("App", obd, new List<string> { "one", "two" });
				string project = File.ReadAllText("aFoo.csproj");
				Assert.Contains("<Compile Include = \"aFoo.cs\" />\n    <Compile Include = \"aBar.cs\" />\n  </ItemGroup>", project);
				Assert.DoesNotContain("x.exe", project);
				model.Write("bin/aFoo.exe", "", "aFoo.csproj", "kept");
				model.Touch("bin/aFoo.exe", -1);
				// With bin/aFoo.exe moved back in time, the existing project is left as it is.
				CSharpObjectBuildDescription.buildCSProjFromRsp("App", obd, new List<string> { "one" });
				Assert.Equal("kept", File.ReadAllText("aFoo.csproj"));
			}
		}

		[Fact]
		public void WebApplicationCopiesScriptsAndUserControls()
		{
			using (ModelFolder model = mainAndProcedure())
			{
				model.Write("state15_1_aTrn.ari", "obj_i(trn, 5).\nij_usercontrol_directory_i('Ctl').\n", "aTrn.cs", "class aTrn { }",
					"aTrn.js", "js", "Ctl/sub/c.txt", "c");
				// With STATICPATH set, the object's script and every file under its user control
				// folder Ctl are copied below static, keeping subfolders such as sub.
				Assert.True(model.Build(15, "aTrn", "dll", "STATICPATH", "static"), model.Output);
				Assert.True(File.Exists("static/aTrn.js") && File.Exists("static/Ctl/sub/c.txt"));
			}
		}

		[Fact]
		public void StrongNamesExternalAssembliesAndObjectsThatAreNoTargets()
		{
			using (ModelFolder model = mainAndProcedure())
			{
				model.Write("state15_1_aBar_bc.ari", "obj_i(prc, 6).\nmain_i('CLINE').\n", "aBar_bc.cs", "class aBar_bc { }",
					"state15_1_aRed.ari", "obj_i(prc, 7).\nmain_i('CLINE').\nredundancy_proc_i(y).\n", "aRed.cs", "class aRed { }",
					"GxAssemblyInfo.cs", "", "Foo.cs", "", "Lib.cs", "public class Lib { }");
				// aFoo gains an external assembly, found as bin/Lib.dll, and two more mains, one
				// of them a redundancy procedure.
				File.AppendAllText("state15_1_aFoo.ari", "ref_i(externalassembly, 'Lib.dll').\nref_i(leaf, aBar_bc).\nref_i(leaf, aRed).\n");
				Directory.CreateDirectory("bin");
				run("mcs", "-target:library -out:bin/Lib.dll Lib.cs");
				// With STRONGNAMEDASSEMBLY=y the mains aBar_bc and aRed are compiled into aFoo
				// rather than built alone, and GxAssemblyInfo.cs and Foo.cs are added.
				Assert.True(model.Build(15, "aFoo", "dll", "STRONGNAMEDASSEMBLY", "y"), model.Output);
				string[] rsp = File.ReadAllLines("aFoo.rsp");
				foreach (string line in new string[] { "/r:bin/Lib.dll", "aBar_bc.cs", "aRed.cs", "GxAssemblyInfo.cs", "Foo.cs" })
				{
					Assert.Contains(line, rsp);
				}
				Assert.False(File.Exists("aBar_bc.rsp") || File.Exists("aRed.rsp"));
			}
		}
	}
}
