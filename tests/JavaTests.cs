/*
 * Drives the JavaBuilder program through ModelFolder, each test in a fresh temporary folder, and
 * checks exit codes, printed output and which .class files appear. Most tests start from
 * mainAndHelper, a main object that refers to a helper. The last three tests call the builder's
 * own helpers directly: the state-file reader, the timestamp check and the name conversions. Tests
 * that set SYNCHRONIZEALL rely on ModelFolder.Dispose to clear it.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class JavaTests
	{
		/// <summary>
		/// aMain's state file refers to aHelper, and aMain.java reads aHelper.S, so aMain only
		/// compiles together with aHelper. The caller owns the returned folder and must dispose it.
		/// </summary>
		private static ModelFolder mainAndHelper()
		{
			ModelFolder model = new ModelFolder("model");
			model.Write("state11_1_aMain.ari", "obj_i(prc, 1).\nmain_i('CLINE').\n\nref_i(leaf, aHelper).\n",
				"state11_1_aHelper.ari", "obj_i(prc, 2).\n",
				"aMain.java", "public class aMain { String s = aHelper.S; }",
				"aHelper.java", "public class aHelper { static String S = \"\"; }");
			return model;
		}

		[Fact]
		public void WithoutTargetPrintsUsage()
		{
			using (ModelFolder model = new ModelFolder("model"))
			{
				// With no arguments, or with options but no -f, the program exits 1 and prints the
				// usage text.
				Assert.Equal(1, model.Exec());
				Assert.Equal(1, model.Exec("-x", "aMain"));
				Assert.Contains("Usage: JavaBuilder -f main_target", model.Output);
			}
		}

		[Fact]
		public void CompilesTargetAndWhatItReferences()
		{
			using (ModelFolder model = mainAndHelper())
			{
				// The JAVAC setting replaces the compiler command. The next line expects the -cp
				// value as -classpath, then both sources quoted, the target before what it
				// references.
				Assert.Equal(0, model.Exec("-f", "aMain.mak", "-cp", ".", "JAVAC", "javac -nowarn"));
				Assert.Contains("javac -nowarn -classpath . \"aMain.java\" \"aHelper.java\"", model.Output);
				Assert.Contains("Build succeeded.", model.Output);
				Assert.True(File.Exists("aMain.class") && File.Exists("aHelper.class"));
			}
		}

		[Fact]
		public void SynchronizedBuildCompilesOnlyWhatIsOutOfDate()
		{
			using (ModelFolder model = mainAndHelper())
			{
				// With SYNCHRONIZEALL set, the second run finds both classes newer than their
				// sources and runs no javac. Moving aHelper.java one minute ahead makes it newer
				// than its class, so the third run compiles again.
				Environment.SetEnvironmentVariable("SYNCHRONIZEALL", "y");
				model.Exec("-f", "aMain");
				Assert.Equal(0, model.Exec("-f", "aMain"));
				Assert.DoesNotContain("javac", model.Output);
				model.Touch("aHelper.java", 1);
				model.Exec("-f", "aMain");
				Assert.Contains("javac", model.Output);
			}
		}

		[Fact]
		public void CompileErrorFailsTheBuild()
		{
			using (ModelFolder model = mainAndHelper())
			{
				// An unclosed class body makes javac fail; its error line reaches Output and the
				// exit code is 1.
				model.Write("aHelper.java", "public class aHelper {");
				Assert.Equal(1, model.Exec("-f", "aMain"));
				Assert.Contains("aHelper.java:1: error", model.Output);
				Assert.Contains("Build failed.", model.Output);
			}
		}

		[Fact]
		public void DeveloperMenuCompilesEveryObject()
		{
			using (ModelFolder model = mainAndHelper())
			{
				// aMain never refers to aOther, yet the developermenu target still compiles it
				// because it has a state file.
				model.Write("state11_1_aOther.ari", "obj_i(prc, 3).\n", "aOther.java", "class aOther { }");
				Assert.Equal(0, model.Exec("-f", "developermenu"));
				Assert.True(File.Exists("aMain.class") && File.Exists("aHelper.class") && File.Exists("aOther.class"));
			}
		}

		[Fact]
		public void CompilesObjectsOfTheMainCallTree()
		{
			using (ModelFolder model = mainAndHelper())
			{
				// Only amainpart is named in LastCallTree.info's tree. Its class appears only on a
				// plain aMain build; the reorganization target and a SYNCHRONIZEALL build leave it
				// uncompiled, and other is never compiled.
				model.Write("LastCallTree.info", "aMain\n", "compile11_1_amainpart.gxc", "", "amainpart.java", "class amainpart { }",
					"compile11_1_other.gxc", "", "other.java", "class other { }", "reorganization.java", "class reorganization { }");
				Assert.Equal(0, model.Exec("-f", "reorganization"));
				Assert.False(File.Exists("amainpart.class"));
				Environment.SetEnvironmentVariable("SYNCHRONIZEALL", "y");
				model.Exec("-f", "aMain");
				Assert.False(File.Exists("amainpart.class"));
				Environment.SetEnvironmentVariable("SYNCHRONIZEALL", null);
				Assert.Equal(0, model.Exec("-f", "aMain"));
				Assert.True(File.Exists("amainpart.class"));
				Assert.False(File.Exists("other.class"));
			}
		}

		[Fact]
		public void MalformedFactOrMissingTargetFailsTheBuild()
		{
			using (ModelFolder model = mainAndHelper())
			{
				Assert.Equal(1, model.Exec("-f", "aNone"));
				Assert.Contains("Neither a state file nor a source for aNone.", model.Output);
				// The unclosed quote in 'x makes the reader reject the fact, and the message names
				// the file and line.
				model.Write("state11_1_aHelper.ari", "obj_i(prc, 'x).\n");
				Assert.Equal(1, model.Exec("-f", "aMain"));
				Assert.Contains("state11_1_aHelper.ari line 1: malformed fact", model.Output);
			}
		}

		[Fact]
		public void StateFileReaderKeepsQuotedAtomsAndNestedLists()
		{
			using (ModelFolder model = new ModelFolder("model"))
			{
				// The blank line between facts is skipped. A dotted name such as b.c stays one
				// atom.
				model.Write("s.ari", "obj_parms_i(['int a', b.c], [[a, int, in], []]).\n\nf(g(x)).\n");
				ArrayList facts = ObjectBuildDescription.readStateFile("s.ari");
				ArrayList fact = (ArrayList)facts[0];
				// Each fact is an ArrayList whose first item is its name with the open
				// parenthesis. Each list becomes an ArrayList headed by "[", and quoted atoms lose
				// their quotes.
				Assert.Equal("obj_parms_i(", fact[0]);
				Assert.Equal(new ArrayList { "[", "int a", "b.c" }, (ArrayList)fact[1]);
				Assert.Equal(new ArrayList { "[", "a", "int", "in" }, (ArrayList)((ArrayList)fact[2])[1]);
				Assert.Equal(new ArrayList { "[" }, (ArrayList)((ArrayList)fact[2])[2]);
				Assert.Equal(new ArrayList { "g(", "x" }, (ArrayList)((ArrayList)facts[1])[1]);
				// These cases are, in order: no final period, text after the period, an empty
				// argument and a mismatched bracket. Each one throws.
				foreach (string bad in new string[] { "f(a)", "f(a) b.", "f(a,).", "f(a]." })
				{
					model.Write("s.ari", bad);
					Assert.Throws<Exception>(() => ObjectBuildDescription.readStateFile("s.ari"));
				}
			}
		}

		[Fact]
		public void CheckTimeTellsWhenTheTargetIsMissingOrOlder()
		{
			using (ModelFolder model = new ModelFolder("model"))
			{
				model.Write("a.java", "", "a.class", "");
				// checkTime returns true when the target is missing or older than the source, and
				// false once the target is newer.
				Assert.True(GxBaseBuilder.checkTime("a.java", "none.class"));
				model.Touch("a.class", -1);
				Assert.True(GxBaseBuilder.checkTime("a.java", "a.class"));
				model.Touch("a.class", 1);
				Assert.False(GxBaseBuilder.checkTime("a.java", "a.class"));
			}
		}

		[Fact]
		public void NamesTurnIntoFileNamesAndBack()
		{
			// Backslashes become dots. FilenameToFullname turns both dashes and dots back into
			// backslashes, so the round trip holds, and a name without separators is unchanged.
			Assert.Equal("a.b.C", CSharpBuilderHelper.FullnameToFilename("a\\b\\C"));
			Assert.Equal("a\\b\\C", CSharpBuilderHelper.FilenameToFullname("a-b-C"));
			Assert.Equal("a\\b\\C", CSharpBuilderHelper.FilenameToFullname(CSharpBuilderHelper.FullnameToFilename("a\\b\\C")));
			Assert.Equal("C", CSharpBuilderHelper.FullnameToFilename("C"));
		}
	}
}
