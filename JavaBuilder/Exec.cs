/*
 * Command-line entry point: it checks the arguments, works out the build target and generator
 * number, and reads trace levels from the environment. It collects option pairs into a dictionary,
 * builds through AssemblyBuilder, and maps the result to exit code 0 or 1.
 */
using System;
using System.Collections.Specialized;
using System.IO;

namespace EldeRen.Builder
{
	class Exec
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			Console.WriteLine("EldeRen Java Make v1.0");
			// At least two arguments are needed, and "-f" (in any case) must come first; anything
			// else prints usage and exits with 1.
			if (args.Length < 2 || ! args[0].ToLower().Equals("-f"))
			{
				Console.WriteLine("Usage: JavaBuilder -f main_target [-cp Classpath]");
				return 1;
			}

			ListDictionary opts = new ListDictionary();

			string target = args[1];
			if (target.ToLower().EndsWith(".mak") || target.ToLower().EndsWith(".java"))
			{
				// Only the last extension is removed, so "main.java" becomes "main".
				target = target.Substring(0, target.LastIndexOf('.'));
			}
			// A working folder ending in "/web" selects generator 12, which the Java platform
			// builder treats as a web app; otherwise 11.
			short generatorNo = (short)(Directory.GetCurrentDirectory().ToLower().EndsWith(Path.DirectorySeparatorChar + "web") ? 12 : 11);
			short trace = 3;
			string traceStr = System.Environment.GetEnvironmentVariable("trace");
			if (traceStr != null)
				trace = Int16.Parse(traceStr);

			short consoleTrace = 1;
			string consoleTraceStr = System.Environment.GetEnvironmentVariable("consoleTrace");
			if (consoleTraceStr != null)
				consoleTrace = Int16.Parse(consoleTraceStr);

			// Options are read as name/value pairs from index 2, with names upper-cased, so "-cp"
			// is stored as "-CP". An unpaired trailing argument is ignored, and a repeated name
			// makes ListDictionary.Add throw outside any try block.
			for (int i = 2; i < args.Length - 1; i += 2)
			{
				opts.Add(args[i].ToUpperInvariant(), args[i + 1]);
			}
			if (opts.Contains("-CP"))
			{
				// A JAVAC value starting with "jvc" gets the "/cp:p" classpath form; any other
				// compiler gets "-classpath".
				if (opts.Contains("JAVAC") && opts["JAVAC"].ToString().ToLower().StartsWith("jvc"))
				{
					opts.Add("-classpath", "/cp:p " + opts["-CP"]);
				}
				else
				{
					opts.Add("-classpath", "-classpath " + opts["-CP"]);
				}
			}
			bool isReorg = false;
			if (target.ToLower().Equals("reorganization"))
			{
				isReorg = true;
			}
			AssemblyBuilder assemblyBuilder = null;			
			try
			{
				assemblyBuilder = new AssemblyBuilder (opts, generatorNo, consoleTrace, isReorg);
				assemblyBuilder.Monitor.Msg(3, "Target: " + target + " - Generator: " + generatorNo + " - Trace: " + trace, 1, -1);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			bool buildFlag = false;
			// If the constructor threw, nothing is built and the run reports failure with exit
			// code 1.
			if (assemblyBuilder != null)
			{
				try
				{
					if (target.ToLower().Equals("developermenu"))
					{
						buildFlag = assemblyBuilder.BuildAllJava("exe");
					}
					else
					{
						buildFlag = assemblyBuilder.Build(target, "exe");
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
				}
			}
			
			Console.WriteLine("Build "+ (buildFlag ? "succeeded." : "failed."));
			if (!buildFlag)
				return 1;

			return 0;
		}
	}
}
