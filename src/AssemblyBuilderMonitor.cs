using System;

namespace EldeRen.Builder
{
	/// <summary>
	/// Prints build messages, indented, up to the console trace level.
	/// </summary>
	public class AssemblyBuilderMonitor
	{
		private short consoleTrace;
		private int indent;

		public AssemblyBuilderMonitor(short consoleTrace)
		{
			this.consoleTrace = consoleTrace;
		}

		public void Msg(int level, string text, int indentBefore, int indentAfter)
		{
			indent += indentBefore;
			if (level <= consoleTrace)
				Console.WriteLine(new string(' ', indent) + text);
			indent += indentAfter;
		}
	}
}
