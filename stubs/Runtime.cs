// Stand-in for the runtime that generated programs use, which is not part of this project: only
// what a full build's call factory names, so that the factory compiles here.
using System;
using System.Reflection;

namespace EldeRen.Application
{
	public interface IGxContext
	{
	}
}

namespace EldeRen.Utils
{
	public class ClassLoader
	{
		/// <summary>
		/// Creates className from assemblyName with constructorArgs and calls methodName with parms.
		/// </summary>
		public static void Execute(string assemblyName, string className, object[] constructorArgs, string methodName, object[] parms)
		{
			Type type = Assembly.Load(assemblyName).GetType(className, true);
			type.GetMethod(methodName).Invoke(Activator.CreateInstance(type, constructorArgs), parms);
		}
	}
}

namespace EldeRen.Builder
{
	/// <summary>
	/// The remote build server, which does not run here: it refuses every build.
	/// </summary>
	public class RemotableBuilder : MarshalByRefObject
	{
		public bool Build(string infoFileName, string target, string kind, int trace)
		{
			throw new NotSupportedException("No remote build server runs here.");
		}
	}
}

namespace EldeRen.Metadata
{
}

namespace EldeRen.Http.Client
{
}

namespace EldeRen.Http.Server
{
}

namespace EldeRen.Data.ADO
{
}

namespace EldeRen.XML
{
}
