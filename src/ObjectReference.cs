/*
 * Holds the referenced name, its arguments, its type, a force flag and whether it waits until
 * after the main build. AssemblyBuilder collects the waiting ones while including sources and
 * loads and builds them once the target is done.
 */
namespace EldeRen.Builder
{
	/// <summary>
	/// A reference from one object to another; Arguments is a copy's destination folder.
	/// </summary>
	public class ObjectReference
	{
		private string reference;
		private object arguments;
		private ObjectReferenceType type;
		private bool force;
		/// <summary>
		/// Set by ObjectBuildDescription.addPostBuildReference; AssemblyBuilder.include then queues
		/// the reference instead of following it.
		/// </summary>
		internal bool isPostBuild;

		public ObjectReference(string reference, ObjectReferenceType type)
			: this(reference, null, type)
		{
		}

		public ObjectReference(string reference, object arguments, ObjectReferenceType type)
			: this(reference, arguments, type, false)
		{
		}

		public ObjectReference(string reference, object arguments, ObjectReferenceType type, bool force)
		{
			this.reference = reference;
			this.arguments = arguments;
			this.type = type;
			this.force = force;
		}
		public string Reference
		{
			get
			{
				return reference;
			}
		}
		public object Arguments
		{
			get
			{
				return arguments;
			}
		}
		public ObjectReferenceType Type
		{
			get
			{
				return type;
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
	}
}
