/*
 * Base for C# build descriptions: holds the called-info table, parameter list, platform builder
 * and reference type, plus a list of from/to file pairs that copyFiles copies.
 */
using System.Collections;
using System.IO;

using EldeRen.Utils;

namespace EldeRen.Builder
{
	public abstract class CSharpObjectBuildDescriptionBase : ObjectBuildDescription
	{
		private ArrayList filesToCopy = new ArrayList();
		protected Hashtable objCalledInfoStore;
		protected ArrayList parms;
		protected CSharpPlatformBuilder platformBuilder;
		public abstract bool Make(CalledObjectCollection sourcesToInclude, string appNameSpace, BuildType assemblyBuildType, string infoFileName);
		protected ObjectReferenceType type;

		public CSharpObjectBuildDescriptionBase()
		{
		}

		/// <summary>
		/// This overload gives the description its own new, empty called-info table.
		/// </summary>
		public CSharpObjectBuildDescriptionBase(CSharpPlatformBuilder platformBuilder, ObjectReferenceType type)
			: this(new Hashtable(), platformBuilder, type)
		{
		}

		/// <summary>
		/// Replaces the called-info table with a new empty one, and requires a
		/// CSharpPlatformBuilder, since the cast throws for a builder of any other type.
		/// </summary>
		public override void LoadPlatformInfo(PlatformBuilder platformBuilder, ObjectReferenceType refType)
		{
			 objCalledInfoStore = new Hashtable();
			 this.platformBuilder = (CSharpPlatformBuilder)platformBuilder;
			 type = refType;
		}
		
		public CSharpObjectBuildDescriptionBase(Hashtable objCalledInfoStore, CSharpPlatformBuilder platformBuilder, ObjectReferenceType type)
		{
			this.platformBuilder = platformBuilder;
			this.type = type;
			this.objCalledInfoStore = objCalledInfoStore;
			parms = new ArrayList();
		}

		/// <summary>
		/// Pairs whose source equals their destination are skipped; otherwise the parent folder is
		/// created if needed and existing targets are overwritten. Copy errors propagate, and when
		/// none occur the result is true.
		/// </summary>
		protected bool copyFiles()
		{
			ArrayList filesToCopy = getFilesToCopy();
			for (int i = 0; i < filesToCopy.Count; i++)
			{
				string fileFrom = ((string[])filesToCopy[i])[0];
				string fileTo = ((string[])filesToCopy[i])[1];

				if (fileFrom != fileTo)
				{
					string dir = Directory.GetParent(fileTo).FullName;
					if (!Directory.Exists(dir))
						Directory.CreateDirectory(dir);
					platformBuilder.monitor.Msg(2, "Copying: " + fileFrom + " to " + fileTo, 2, -2);
					File.Copy(fileFrom, fileTo, true);
				}
			}
			return true;
		}

		public void addFileToCopy(string fileFrom, string fileTo)
		{
			filesToCopy.Add(new string[] { fileFrom, fileTo });
		}

		public ArrayList getFilesToCopy()
		{
			return filesToCopy;
		}

	}
}
