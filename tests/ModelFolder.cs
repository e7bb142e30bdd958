using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldeRen.Builder.Tests
{
	/// <summary>
	/// A model folder of the test's own, the current folder while the test runs.
	/// </summary>
	public class ModelFolder : IDisposable
	{
		public static string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
		private string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private string previous = Directory.GetCurrentDirectory();
		public string Output = "";

		public ModelFolder(string name)
		{
			Directory.CreateDirectory(Path.Combine(root, name));
			Directory.SetCurrentDirectory(Path.Combine(root, name));
		}

		/// <summary>
		/// Writes each file with the text that follows it.
		/// </summary>
		public void Write(params string[] filesAndTexts)
		{
			for (int i = 0; i < filesAndTexts.Length; i += 2)
			{
				string folder = Path.GetDirectoryName(filesAndTexts[i]);
				if (folder != "")
					Directory.CreateDirectory(folder);
				File.WriteAllText(filesAndTexts[i], filesAndTexts[i + 1]);
			}
		}

		public void Touch(string file, int minutes)
		{
			File.SetLastWriteTime(file, DateTime.Now.AddMinutes(minutes));
		}

		/// <summary>
		/// Runs the JavaBuilder program and returns its exit code; Output holds what it printed.
		/// </summary>
		public int Exec(params string[] args)
		{
			MethodInfo main = Assembly.Load("JavaBuilder").EntryPoint;
			return capture(() => (int)main.Invoke(null, new object[] { args }));
		}

		/// <summary>
		/// Builds target as a library caller does, with mcs as the C# compiler.
		/// </summary>
		public bool Build(short generatorNo, string target, string kind, params string[] options)
		{
			ListDictionary opts = new ListDictionary();
			opts["CSC"] = "mcs";
			for (int i = 0; i < options.Length; i += 2)
			{
				opts[options[i]] = options[i + 1];
			}
			return capture(() => new AssemblyBuilder(opts, generatorNo, 2, false).Build(target, kind));
		}

		private T capture<T>(Func<T> run)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				return run();
			}
			finally
			{
				Console.SetOut(console);
				Output = output.ToString();
			}
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SYNCHRONIZEALL", null);
			Directory.SetCurrentDirectory(previous);
			Directory.Delete(root, true);
		}
	}
}
