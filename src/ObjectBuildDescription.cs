/*
 * Parses an object's state file, facts such as "obj_i(prc, 1)." one per line, into an object's
 * build description: name, references, type, id, main type and redundancy flag. load reads the
 * facts in two passes, first the shared ones and then each one through the subclass hook
 * stateLineLoad, before endStateLoad finishes. Subclasses map the name to the source, target,
 * short name and stub. The recursive readTerm and readArguments pair turns each line into nested
 * ArrayLists, each headed by its functor with "(" or by "[".
 */
using System;
using System.Collections;
using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// One object to build: its name, references and the names of its source and target, loaded
	/// from the object's state file.
	/// </summary>
	public abstract class ObjectBuildDescription
	{
		protected internal string name = "";
		protected internal bool isTarget;
		protected string callingStubName = "";
		/// <summary>
		/// Passed to buildTargetName unless a subclass changes it.
		/// </summary>
		protected string targetType = "library";
		protected ArrayList references = new ArrayList();
		/// <summary>
		/// Copied from the reference that loaded this description; AssemblyBuilder makes a target
		/// when any description it includes is forced.
		/// </summary>
		private bool force;
		private bool isRedundancyProc;
		/// <summary>
		/// A new upper-case GUID per instance, so two loads of one object get different values.
		/// </summary>
		private string objGuid = Guid.NewGuid().ToString().ToUpper();

		public abstract void LoadPlatformInfo(PlatformBuilder platformBuilder, ObjectReferenceType refType);

		protected abstract string buildSourceName(string name);

		protected abstract string buildTargetName(string name, string targetType);

		protected virtual string buildTargetRelativeName(string name)
		{
			return name;
		}

		protected virtual string buildStubName(string objType, string mainType, string name)
		{
			return "";
		}

		protected virtual void stateLineLoad(ArrayList pred, string objType, ObjectBuildDescription obd)
		{
		}

		protected virtual void endStateLoad(string path, string objType, string id, ObjectNamesStore objNames, MainInfoStore mains,
			string mainType, BuildType assemblyBuildType)
		{
		}

		public string FullName
		{
			get
			{
				return name;
			}
		}
		public string SourceName
		{
			get
			{
				return buildSourceName(name);
			}
		}
		public string AssemblyName
		{
			get
			{
				return buildTargetName(name, targetType);
			}
		}
		public string AssemblyShortName
		{
			get
			{
				return buildTargetRelativeName(name);
			}
		}
		public string TargetType
		{
			get
			{
				return targetType;
			}
		}
		public string CallingStubName
		{
			get
			{
				return callingStubName;
			}
		}
		public string ObjGuid
		{
			get
			{
				return objGuid;
			}
		}
		public bool IsRedundancyProc
		{
			get
			{
				return isRedundancyProc;
			}
		}
		public bool Force
		{
			set
			{
				force = value;
			}
			get
			{
				return force;
			}
		}
		public ArrayList References
		{
			get
			{
				return references;
			}
		}

		public void addReference(ObjectReference objRef)
		{
			references.Add(objRef);
		}

		public void addPostBuildReference(ArrayList list, ObjectReference objRef)
		{
			objRef.isPostBuild = true;
			list.Add(objRef);
		}

		public void addPostBuildReference(ObjectReference objRef)
		{
			addPostBuildReference(references, objRef);
		}

		public void addPostBuildReference(ObjectReference objRef, bool force)
		{
			objRef.Force = force;
			addPostBuildReference(objRef);
		}

		/// <summary>
		/// Sets the name and, when the state file exists, takes the type, id, main type,
		/// redundancy flag and references from its facts, then hands every fact to stateLineLoad.
		/// </summary>
		internal void load(string path, string name, ObjectNamesStore objNames, MainInfoStore mains, BuildType assemblyBuildType)
		{
			this.name = name;
			// A missing state file leaves only the name set, with no references and empty type.
			if (!File.Exists(path))
				return;
			ArrayList facts = readStateFile(path);
			string objType = "";
			string id = "";
			string mainType = "";
			foreach (ArrayList fact in facts)
			{
				switch ((string)fact[0])
				{
					case "obj_i(":
						objType = (string)fact[1];
						id = (string)fact[2];
						break;
					case "main_i(":
						mainType = (string)fact[1];
						break;
					case "redundancy_proc_i(":
						isRedundancyProc = (string)fact[1] == "y";
						break;
					case "ref_i(":
						// ref_i(type, name) or ref_i(type, name, arguments); e.g. ref_i(leaf,
						// aBar) gives a Leaf reference to aBar with null arguments, and an unknown
						// type name makes Enum.Parse throw.
						addReference(new ObjectReference((string)fact[2], fact.Count > 3 ? fact[3] : null,
							(ObjectReferenceType)Enum.Parse(typeof(ObjectReferenceType), (string)fact[1], true)));
						break;
				}
			}
			// Second pass, so each hook call already sees objType from the file's last obj_i fact,
			// even one written below the fact being handled.
			foreach (ArrayList fact in facts)
			{
				stateLineLoad(fact, objType, this);
			}
			endStateLoad(path, objType, id, objNames, mains, mainType, assemblyBuildType);
		}

		/// <summary>
		/// Reads one fact a line, e.g. "obj_i(prc, 'a b')." gives an ArrayList of "obj_i(", "prc"
		/// and "a b"; a list's item 0 is "["; blank lines are skipped.
		/// </summary>
		internal static ArrayList readStateFile(string path)
		{
			ArrayList facts = new ArrayList();
			string[] lines = File.ReadAllLines(path);
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line.Length == 0)
					continue;
				object fact = null;
				int pos = 0;
				try
				{
					// A line without a final "." leaves fact null and is reported as malformed
					// below.
					if (line.EndsWith("."))
						fact = readTerm(line, ref pos);
				}
				catch (Exception)
				{
					fact = null;
				}
				// pos must stop on the final ".", so text after a whole term, as in "a(b) c.", is
				// malformed.
				if (!(fact is ArrayList) || pos != line.Length - 1)
					throw new Exception(path + " line " + (i + 1) + ": malformed fact: " + line);
				facts.Add(fact);
			}
			return facts;
		}

		private static object readTerm(string text, ref int pos)
		{
			while (text[pos] == ' ')
				pos++;
			int start = pos;
			// A list becomes an ArrayList headed by "[".
			if (text[pos] == '[')
				return readArguments(text, ref pos, "[", ']');
			if (text[pos] == '\'')
			{
				// A quoted atom runs to the next quote, with no escapes: "'a b'" gives "a b"; with
				// no closing quote pos becomes 0 and Substring throws, caught by readStateFile.
				pos = text.IndexOf('\'', start + 1) + 1;
				return text.Substring(start + 1, pos - start - 2);
			}
			// A bare atom runs to the next delimiter; the fact's closing "." is not part of it.
			while (pos < text.Length - 1 && "()[],' ".IndexOf(text[pos]) < 0)
				pos++;
			// Nothing before a delimiter, e.g. at "," or ".", is a format error.
			if (pos == start)
				throw new FormatException();
			string atom = text.Substring(start, pos - start);
			// Only an atom directly followed by "(" is a compound, its head keeping the "(" as in
			// "obj_i("; "obj_i (" stops at the space and later fails the end check.
			if (text[pos] == '(')
				return readArguments(text, ref pos, atom + "(", ')');
			return atom;
		}

		private static ArrayList readArguments(string text, ref int pos, string head, char close)
		{
			ArrayList term = new ArrayList();
			term.Add(head);
			// pos is on the opening bracket when called.
			pos++;
			while (text[pos] == ' ')
				pos++;
			// "[]" or "f()" gives just the head.
			if (text[pos] == close)
			{
				pos++;
				return term;
			}
			while (true)
			{
				term.Add(readTerm(text, ref pos));
				while (text[pos] == ' ')
					pos++;
				// After each argument comes the closer or a comma; running past the line end
				// throws, which readStateFile reports as malformed.
				char next = text[pos++];
				if (next == close)
					return term;
				if (next != ',')
					throw new FormatException();
			}
		}
	}
}
