using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace EldeRen.Builder
{
	/// <summary>
	/// What a target platform supplies to the build: its descriptions, how a target is made and
	/// where state files are; also the settings, folder copies and running a compiler.
	/// </summary>
	public abstract class PlatformBuilder
	{
		protected ListDictionary vars;
		protected internal BuildType buildType;

		public PlatformBuilder(ListDictionary vars)
		{
			this.vars = vars;
		}

		public abstract ObjectBuildDescription GetNewObjectBuildDescription(ObjectReferenceType type, object arguments);

		public abstract bool Make(ObjectBuildDescription target, CalledObjectCollection sourcesToInclude, string appNameSpace);

		/// <summary>
		/// The state file of an object, e.g. "state15_1_a.b.ari" for "a\b".
		/// </summary>
		internal virtual string buildInfoPath(string statePath, short generatorNo, short modelNo, string name)
		{
			return statePath + "state" + generatorNo.ToString() + "_" + modelNo.ToString() + "_" + name.Replace('\\', '.') + ".ari";
		}

		public virtual void StartBuild(ObjectBuildDescription obd, MainInfoStore mainInfo, bool isReorg)
		{
		}

		public virtual void EndBuild(ObjectBuildDescription obd)
		{
		}

		protected internal string getenv(string name, string dflt)
		{
			return getenv(vars, name, dflt);
		}

		/// <summary>
		/// A setting: the command line's option of that name, else the environment variable, else
		/// dflt.
		/// </summary>
		internal static string getenv(ListDictionary vars, string name, string dflt)
		{
			if (vars.Contains(name))
				return (string)vars[name];
			string value = Environment.GetEnvironmentVariable(name);
			return value != null ? value : dflt;
		}

		/// <summary>
		/// Queues a post-build copy of each file under Src that matches pattern to Dst, keeping its
		/// subfolder; the copies are forced unless copyOnlyChanged, and none are queued when
		/// rootPath is empty.
		/// </summary>
		public void CopyFolder(string Src, string Dst, ObjectBuildDescription obd, string pattern, string rootPath, bool copyOnlyChanged)
		{
			if (rootPath == "" || !Directory.Exists(Src))
				return;
			foreach (string file in Directory.GetFiles(Src, pattern, SearchOption.AllDirectories))
			{
				string folder = Path.GetDirectoryName(Path.GetRelativePath(Src, file));
				obd.addPostBuildReference(new ObjectReference(file, Path.Combine(Dst, folder), ObjectReferenceType.Copy), !copyOnlyChanged);
			}
		}

		/// <summary>
		/// Runs command, whose first word is the program and the rest its first arguments, shows
		/// its output and tells whether it exited with 0.
		/// </summary>
		protected internal bool runCompiler(string command, string arguments)
		{
			string[] words = command.Trim().Split(new char[] { ' ' }, 2);
			if (words.Length > 1)
				arguments = words[1] + " " + arguments;
			Console.WriteLine(words[0] + " " + arguments);
			ProcessStartInfo startInfo = new ProcessStartInfo(words[0], arguments);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			using (Process compiler = Process.Start(startInfo))
			{
				Task<string> errors = compiler.StandardError.ReadToEndAsync();
				Console.Write(compiler.StandardOutput.ReadToEnd());
				Console.Write(errors.Result);
				compiler.WaitForExit();
				return compiler.ExitCode == 0;
			}
		}
	}
}
