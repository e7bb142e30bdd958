/*
 * Builds a web object with JavaBuilder and checks which supporting files are copied under the
 * output folders, and when. webApplication writes the object together with static scripts,
 * configuration, service, resource, help and metadata files. webSettings points the static and
 * servlet folders under out/. Later runs then check which destination copies are refreshed and
 * which are kept.
 */
using System.IO;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class JavaWebTests
	{
		private static ModelFolder webApplication()
		{
			ModelFolder model = new ModelFolder("web");
			model.Write("state12_1_aPage.ari", "obj_i(web, 1).\n", "aPage.java", "class aPage { }",
				"a.js", "a", "b.css", "b", "t.js", "t", "client.cfg", "cfg", "GXApplicationClasses.txt", "c", "svc/x.services", "s",
				"extra.txt", "e", "sub/TabImages.txt", "i", "TabResources/r/p.png", "p", "Help/h.html", "h", "gxmetadata/m.json", "m");
			return model;
		}

		/// <summary>
		/// These are name and value pairs. Every file in WEBSTATICFILES must exist, while missing
		/// WEBSTATICFILESTRY entries such as none.js are skipped. Index 5 holds the WEBSTATICFILES
		/// value.
		/// </summary>
		private static string[] webSettings = { "STATICPATH", "out/static", "DESTINATIONPATH", "out/WEB-INF/classes/",
			"WEBSTATICFILES", "a.js;b.css", "WEBSTATICFILESTRY", "t.js;none.js", "ADDITIONALFILES", "extra.txt", "HELPPATH", "help" };

		/// <summary>
		/// Builds aPage with the given settings appended after -f aPage.
		/// </summary>
		private static int execWeb(ModelFolder model, params string[] settings)
		{
			string[] args = new string[2 + settings.Length];
			args[0] = "-f";
			args[1] = "aPage";
			settings.CopyTo(args, 2);
			return model.Exec(args);
		}

		[Fact]
		public void WarnsWhenTheFoldersAreNotSet()
		{
			using (ModelFolder model = webApplication())
			{
				// Without output folders the build still exits 0 and compiles, printing one
				// warning per unset folder.
				Assert.Equal(0, model.Exec("-f", "aPage"));
				Assert.Contains("WARNING: You must set the 'Static content directory seen from client' property", model.Output);
				Assert.Contains("WARNING: You must set the 'Servlet directory' property", model.Output);
				Assert.True(File.Exists("aPage.class"));
			}
		}

		[Fact]
		public void CopiesWhatTheWebApplicationNeeds()
		{
			using (ModelFolder model = webApplication())
			{
				Assert.Equal(0, execWeb(model, webSettings));
				// The .services file from svc/ and TabImages.txt from sub/ land flat in the
				// classes folder. The TabResources tree and Help go under the static folder, the
				// latter as help.
				foreach (string file in new string[] { "static/a.js", "static/b.css", "static/t.js", "WEB-INF/classes/client.cfg",
					"WEB-INF/classes/GXApplicationClasses.txt", "WEB-INF/classes/x.services", "WEB-INF/classes/extra.txt",
					"WEB-INF/classes/TabImages.txt", "static/TabResources/r/p.png", "static/help/h.html", "gxmetadata/m.json" })
				{
					Assert.True(File.Exists("out/" + file), file);
				}
				Assert.True(File.Exists("TabImages.txt"));
				Assert.False(File.Exists("out/static/none.js"));
				string[] missing = (string[])webSettings.Clone();
				// Naming a missing file in WEBSTATICFILES, unlike in the try list, makes the build
				// exit 1.
				missing[5] = "a.js;missing.js";
				Assert.Equal(1, execWeb(model, missing));
			}
		}

		[Fact]
		public void SecondRunCopiesOnlyWhatChangedButTheForcedCopies()
		{
			using (ModelFolder model = webApplication())
			{
				execWeb(model, webSettings);
				// a.js and client.cfg get stale text and are dated one minute ahead. h.html gets
				// stale text without being re-dated.
				model.Write("out/static/a.js", "old", "out/WEB-INF/classes/client.cfg", "old", "out/static/help/h.html", "old");
				model.Touch("out/static/a.js", 1);
				model.Touch("out/WEB-INF/classes/client.cfg", 1);
				execWeb(model, webSettings);
				// The newer a.js is kept, but client.cfg and the help file are copied again
				// despite their newer dates.
				Assert.Equal("old", File.ReadAllText("out/static/a.js"));
				Assert.Equal("cfg", File.ReadAllText("out/WEB-INF/classes/client.cfg"));
				Assert.Equal("h", File.ReadAllText("out/static/help/h.html"));
				model.Write("out/WEB-INF/classes/client.cfg", "old");
				model.Touch("out/WEB-INF/classes/client.cfg", 1);
				// With SYNCHRONIZEALL set, client.cfg is no longer recopied, so its stale text
				// stays.
				System.Environment.SetEnvironmentVariable("SYNCHRONIZEALL", "y");
				execWeb(model, webSettings);
				Assert.Equal("old", File.ReadAllText("out/WEB-INF/classes/client.cfg"));
			}
		}

		[Fact]
		public void DistributedExecutionCopiesServerFiles()
		{
			using (ModelFolder model = new ModelFolder("model"))
			{
				model.Write("state11_1_aMain.ari", "obj_i(prc, 1).\n", "aMain.java", "class aMain { }",
					"aExtra.java", "class aExtra { }", "server.cfg", "s", "more.txt", "m");
				// With DISTRIBUTEDEXECUTION on, server.cfg, the compiled ADDITIONALCLASSES class
				// and the ADDITIONALFILES entries all end up in DESTINATIONPATH.
				Assert.Equal(0, model.Exec("-f", "aMain", "DISTRIBUTEDEXECUTION", "y", "STATICPATH", "st", "DESTINATIONPATH", "dest",
					"ADDITIONALCLASSES", "aExtra", "ADDITIONALFILES", "more.txt"));
				Assert.True(File.Exists("dest/server.cfg") && File.Exists("dest/aExtra.class") && File.Exists("dest/more.txt"));
			}
		}
	}
}
